/*
 * Stored application document shared by application kinds. It holds the owner account, name,
 * language, description, type and state enums written by name, and a set of allowed machines.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seven.Common.Models.DB;

namespace Welravo.Shared.DB
{
    public class ApplicationDetail : BaseCosmosDBDocument
    { 
        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "applicationName")]
        public string ApplicationName { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationType Type { get; set; }

        [JsonProperty(PropertyName = "state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationState State { get; set; }

        /// <summary>
        /// Starts as an empty set, so callers can add to it without a null check; the set keeps
        /// each machine only once.
        /// </summary>
        public HashSet<string> AllowedMachines { get; set; } = new HashSet<string>();
    }
}
