/*
 * Shape of the paged answer that RenleLioClient.GetData deserializes: a list of stored readings
 * plus a total count, where each item adds the record id and audit fields to the reading values.
 */
using Newtonsoft.Json;
using System;

namespace RenleLio.PRIME.DataSync.DTO
{
    public class MeterReadingResult
    {
        public MeterReadingResult() {
            Items = new List<MeterReadingResultItem>();
        }

        [JsonProperty("items")]
        public List<MeterReadingResultItem> Items { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }

    public class MeterReadingResultItem : MeterReading
    {
        [JsonProperty("id")]
        public Guid Id { get; set;}
        [JsonProperty("creationTime")]
        public DateTime CreationTime{ get; set; }
        [JsonProperty("creatorId")]
        public Guid CreatorId { get;set; }
        /// <summary>
        /// Nullable, like the other modification and deletion fields, so a record that was never
        /// changed or deleted deserializes with null here.
        /// </summary>
        [JsonProperty("lastModificationTime")]
        public DateTime? LastModificationTime { get; set; }
        [JsonProperty("lastModifierId")]
        public Guid? LastModifierId { get; set; }
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set;}
        [JsonProperty("deleterId")]
        public Guid? DeleterId { get; set; }
        [JsonProperty("deletionTime")]
        public DateTime? DeletionTime { get; set; }
    }
}
