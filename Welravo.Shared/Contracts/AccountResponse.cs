/*
 * Shapes a stored account for API output. The constructor copies each Account field, including the
 * API key, into a JSON-annotated object that writes the tier as its enum name and leaves out null
 * update fields.
 */
using Welravo.Shared.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Welravo.Shared.Contracts
{
    public class AccountResponse
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "apiKey")]
        public string ApiKey { get; set; }

        /// <summary>
        /// StringEnumConverter writes the tier as its enum member name, not its number, so renaming
        /// a member changes the JSON clients see.
        /// </summary>
        [JsonProperty(PropertyName = "accountTier")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountTier AccountTier { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty(PropertyName = "lastUpdatedAt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? LastUpdatedAt { get; set; }

        [JsonProperty(PropertyName = "UpdateReason", NullValueHandling = NullValueHandling.Ignore)]
        public string UpdateReason { get; set; }

        public AccountResponse() { }

        /// <summary>
        /// Copies fields one by one, so a field added to Account shows up in responses only once it
        /// is copied here.
        /// </summary>
        public AccountResponse(Account account)
        {
            Id = account.Id;
            Email = account.Email;
            ApiKey = account.ApiKey;
            AccountTier = account.AccountTier;
            CreatedAt = account.CreatedAt;
            LastUpdatedAt = account.LastUpdatedAt;
            UpdateReason = account.UpdateReason;
        }
    }
}
