/*
 * Copies every MeterReading property into a new instance, which RenleLioClient.Insert and
 * InsertBatch serialize as the POST body.
 */
namespace RenleLio.PRIME.DataSync.DTO
{
    public class MeterReadingInsert : MeterReading
    {
        public MeterReadingInsert(MeterReading mr)
        {
            this.MeterId = mr.MeterId;
            this.ActiveEnergyExport = mr.ActiveEnergyExport;
            this.ActiveEnergyImport = mr.ActiveEnergyImport;
            this.ReactiveEnergyExport = mr.ReactiveEnergyExport;
            this.ReactiveEnergyImport = mr.ReactiveEnergyImport;
            this.ReadingDate = mr.ReadingDate;
            this.Period = mr.Period;
        }
    }
}
