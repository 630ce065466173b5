/*
 * One interval reading of a meter, carrying the JSON property names the API expects; the insert,
 * update and result types extend it, and GetJson renders it as indented JSON.
 */
using Newtonsoft.Json;
using System;

namespace RenleLio.PRIME.DataSync.DTO
{
    public class MeterReading
    {
        [JsonProperty("meterId")]
        public Guid MeterId { get; set; }
        [JsonProperty("period")]
        public int Period { get; set; }
        [JsonProperty("activeEnergyExport")]
        public decimal ActiveEnergyExport { get; set; }
        [JsonProperty("activeEnergyImport")]
        public decimal ActiveEnergyImport { get; set; }
        [JsonProperty("reactiveEnergyExport")]
        public decimal ReactiveEnergyExport { get; set; }
        [JsonProperty("reactiveEnergyImport")]
        public decimal ReactiveEnergyImport { get; set; }
        /// <summary>
        /// CurrentDateJob sets this from the row's day plus its time text, and derives Period from
        /// its hour.
        /// </summary>
        [JsonProperty("readingDate")]
        public DateTime ReadingDate { get; set; }

        public string GetJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}
