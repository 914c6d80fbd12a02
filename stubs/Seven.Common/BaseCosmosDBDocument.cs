// Stand-in for the maker's Seven.Common library (no registry serves it): only the members Welravo calls.
using System;
using Newtonsoft.Json;

namespace Seven.Common.Models.DB
{
    /// <summary>
    /// Fields every document stored in Cosmos DB has; containers are partitioned on /partitionKey.
    /// </summary>
    public class BaseCosmosDBDocument
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "partitionKey")]
        public string PartitionKey { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public DateTimeOffset? LastUpdatedAt { get; set; }

        public string UpdateReason { get; set; }
    }
}
