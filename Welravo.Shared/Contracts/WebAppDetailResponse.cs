/*
 * Outward JSON view of a stored web application. The constructor copies the port, path prefix,
 * protocol, owner, name, language, description, type, state and audit fields from a
 * WebApplicationDetail. Enum values are written by name through StringEnumConverter, and a null
 * LastUpdatedAt or UpdateReason is left out of the JSON.
 */
using Welravo.Shared.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Welravo.Shared.Contracts
{
    public class WebAppDetailResponse
    {
        [JsonProperty(PropertyName = "port")]
        public int Port { get; set; }

        [JsonProperty(PropertyName = "pathPrefix")]
        public string PathPrefix { get; set; }

        [JsonProperty(PropertyName = "protocol")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Protocol Protocol { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "applicationName")]
        public string ApplicationName { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Type and State are written as member names, so renaming an enum member changes what
        /// clients receive.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationType Type { get; set; }

        [JsonProperty(PropertyName = "state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationState State { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// When null, the key is absent from the JSON rather than written as null.
        /// </summary>
        [JsonProperty(PropertyName = "lastUpdatedAt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? LastUpdatedAt { get; set; }

        [JsonProperty(PropertyName = "UpdateReason", NullValueHandling = NullValueHandling.Ignore)]
        public string UpdateReason { get; set; }

        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json create an instance when reading this
        /// type back from JSON.
        /// </summary>
        public WebAppDetailResponse() { }

        /// <summary>
        /// Copies each property this class declares. The stored detail's AllowedMachines set is not
        /// exposed in the response.
        /// </summary>
        public WebAppDetailResponse(WebApplicationDetail detail)
        {
            this.ApplicationName = detail.ApplicationName;
            this.Language = detail.Language;
            this.Description = detail.Description;
            this.Type = detail.Type;
            this.State = detail.State;
            this.CreatedAt = detail.CreatedAt;
            this.PathPrefix = detail.PathPrefix;
            this.Protocol = detail.Protocol;
            this.AccountId = detail.AccountId;
            this.UpdateReason = detail.UpdateReason;
            this.LastUpdatedAt = detail.LastUpdatedAt;
            this.Port = detail.Port;
        }
    }
}
