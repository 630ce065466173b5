/*
 * Quartz job that reads today's readings for each configured meter from an Oracle database.
 * Execute first builds a RenleLioClient per API configuration, then opens one connection. For each
 * serial-number-to-Guid mapping it hands a fresh command to GetReadings, which runs the configured
 * query and turns each row into a MeterReading. Each meter's list is printed to the console as
 * JSON.
 */
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using RenleLio.PRIME.DataSync.Config;
using RenleLio.PRIME.DataSync.DTO;
using Quartz;
using System;
using Microsoft.Extensions.Options;
using System.Linq;

namespace RenleLio.PRIME.DataSync.Jobs;

public class CurrentDateJob : IJob
{
    private List<APIConfiguration> renlelioAPIConfigs;
    private PRIMEConfiguration primeCfg;
    private DataMappingConfiguration mappingCfg;
    private List<RenleLioClient> renlelioClients = new List<RenleLioClient>();

    public CurrentDateJob(IOptions<PRIMEConfiguration> primeConfig, IOptions<DataMappingConfiguration> mappingConfig, 
                                        IOptions<List<APIConfiguration>> apiConfig) { 
        primeCfg = primeConfig.Value;
        mappingCfg = mappingConfig.Value;
        renlelioAPIConfigs = apiConfig.Value;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        //Prepare RenleLio Clients
        foreach (APIConfiguration apiCfg in renlelioAPIConfigs)
            renlelioClients.Add(new RenleLioClient(apiCfg.Connection));

        string conString = $"User Id={primeCfg.UserId};Password={primeCfg.Password};Data Source={primeCfg.Server}/{primeCfg.Database};";
        using OracleConnection con = new OracleConnection(conString);
        con.Open();
        // Local midnight of the current day; only its year, month and day reach the query.
        DateTime today = DateTime.Now.Date;

        foreach (var mp in mappingCfg)
        {
            string serialNo = mp.Key;
            using OracleCommand cmd = con.CreateCommand();
            cmd.BindByName = true;
            var primeData = await GetReadings(cmd, serialNo, mp.Value, today);
            Console.WriteLine(JsonConvert.SerializeObject(primeData));
            await cmd.DisposeAsync();
        }
        await con.CloseAsync();
        await con.DisposeAsync();
    }

    private async Task<List<MeterReading>> GetReadings(OracleCommand cmd, string serialNo, Guid meterId, DateTime queryDate)
    {
        Dictionary<string, MeterReading> data = new Dictionary<string, MeterReading>();
        // Query placeholders are {0} serial number, {1} year, {2} month and {3} day, with no zero
        // padding, so 5 March gives "3" and "5".
        cmd.CommandText = String.Format(primeCfg.Query, serialNo, queryDate.Year.ToString(), queryDate.Month.ToString(), queryDate.Day.ToString());
        using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var date = reader.GetDateTime(0);
            Console.WriteLine(date.ToString("s"));
            var timePart = reader.GetString(1);
            decimal kWhR = reader.GetDecimal(2);
            decimal kVarhR = reader.GetDecimal(3);
            decimal kWhD = reader.GetDecimal(4);
            decimal kVarhD = reader.GetDecimal(5);
            DateTime dt;
            // Joins the day with the time text, so "13:45" becomes 13:45:00 on that date; rows
            // that do not parse are skipped.
            if (!DateTime.TryParse(date.ToString("yyyy-MM-dd") + " " + timePart + ":00", out dt))
                continue;
            // Period is hour plus one, so 13:45 gives period 14. The R columns fill the Export
            // fields and the D columns fill the Import fields.
            var reading = new MeterReading
            {
                MeterId = meterId,
                ReadingDate = dt,
                Period = dt.Hour + 1,
                ActiveEnergyExport = kWhR,
                ActiveEnergyImport = kWhD,
                ReactiveEnergyExport = kVarhR,
                ReactiveEnergyImport = kVarhD
            };
            // Keyed by the raw time text, so a second row with the same text makes Add throw and
            // ends the run.
            data.Add(timePart, reading);
        }
        return data.Values.ToList();
    }
}
