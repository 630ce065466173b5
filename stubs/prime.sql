-- PRIME stand-in data for the SQLite stand-in of the Oracle client library: today's readings
-- (local date) for two meters. SN-1002's '24:15' is a time text that doesn't parse.
DROP TABLE IF EXISTS METER_READINGS;
CREATE TABLE METER_READINGS (SERIAL_NO TEXT, READ_DATE TEXT, READ_TIME TEXT,
    KWH_EXP REAL, KVARH_EXP REAL, KWH_IMP REAL, KVARH_IMP REAL);
INSERT INTO METER_READINGS VALUES
    ('SN-1001', date('now', 'localtime'), '00:15', 1.25, 0.5, 2.75, 0.25),
    ('SN-1001', date('now', 'localtime'), '00:30', 1.5, 0.5, 3, 0.25),
    ('SN-1001', date('now', 'localtime'), '23:45', 2, 1, 4, 0.5),
    ('SN-1001', date('now', 'localtime', '-1 day'), '00:15', 9, 9, 9, 9),
    ('SN-1002', date('now', 'localtime'), '12:00', 0.75, 0.1, 1.2, 0.3),
    ('SN-1002', date('now', 'localtime'), '24:15', 5, 5, 5, 5);
