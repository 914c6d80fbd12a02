/*
 * Stored account document holding an email, API key and tier, with an id derived from the email.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seven.Common.Models.DB;
using System;
using System.Text;

namespace Welravo.Shared.DB
{
    public class Account : BaseCosmosDBDocument
    {

        /// <summary>
        /// Has no setter, so the id is always the Base64 of the email's UTF-8 bytes; for example,
        /// "a@b" becomes "YUBi". A null Email makes GetBytes throw.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id => Convert.ToBase64String(Encoding.UTF8.GetBytes(Email));

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty(PropertyName = "accountTier")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountTier AccountTier { get; set; }
    }
}
