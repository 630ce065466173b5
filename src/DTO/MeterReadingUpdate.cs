/*
 * Body for RenleLioClient.Update and UpdateBatch: the reading values copied from a MeterReading,
 * plus the Id of the stored record.
 */
using Newtonsoft.Json;
using System;

namespace RenleLio.PRIME.DataSync.DTO
{
    public class MeterReadingUpdate : MeterReading
    {
        public MeterReadingUpdate(Guid id, MeterReading mr) {
            this.Id = id;
            this.MeterId = mr.MeterId;
            this.ActiveEnergyExport = mr.ActiveEnergyExport;
            this.ActiveEnergyImport = mr.ActiveEnergyImport;
            this.ReactiveEnergyExport = mr.ReactiveEnergyExport;
            this.ReactiveEnergyImport = mr.ReactiveEnergyImport;
            this.ReadingDate = mr.ReadingDate;
            this.Period = mr.Period;

        }
        /// <summary>
        /// Serialized as "id" alongside the inherited fields.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }
}
