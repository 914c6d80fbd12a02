/*
 * Outward JSON view of a stored shorthand handle. It is built by copying the handle, app name,
 * owning account and audit fields from an ApplicationShorthand, and it leaves a null LastUpdatedAt
 * or UpdateReason out of the output.
 */
using Welravo.Shared.DB.Applications;
using Newtonsoft.Json;
using System;

namespace Welravo.Shared.Contracts.Shorthand
{
    public class ApplicationShorthandResponse
    {
        [JsonProperty(PropertyName = "handle")]
        public string Handle { get; set; }

        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty(PropertyName = "lastUpdatedAt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? LastUpdatedAt { get; set; }

        [JsonProperty(PropertyName = "UpdateReason", NullValueHandling = NullValueHandling.Ignore)]
        public string UpdateReason { get; set; }

        public ApplicationShorthandResponse() { }

        /// <summary>
        /// Copies the stored document's fields but not its id or partition key; AppShorthandManager
        /// sets both of those equal to Handle when it creates a shorthand.
        /// </summary>
        public ApplicationShorthandResponse(ApplicationShorthand shorthand)
        {
            this.Handle = shorthand.Handle;
            this.AppName = shorthand.AppName;
            this.AccountId = shorthand.AccountId;
            this.LastUpdatedAt = shorthand.LastUpdatedAt;
            this.CreatedAt = shorthand.CreatedAt;
            this.UpdateReason = shorthand.UpdateReason;
        }
    }
}
