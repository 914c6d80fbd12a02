/*
 * Stored document that maps a short handle to an application name and its owning account.
 */
using Newtonsoft.Json;
using Seven.Common.Models.DB;

namespace Welravo.Shared.DB.Applications
{
    public class ApplicationShorthand : BaseCosmosDBDocument
    {
        /// <summary>
        /// AppShorthandManager uses the handle as both the id and the partition key.
        /// </summary>
        [JsonProperty(PropertyName = "handle")]
        public string Handle { get; set; }

        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }
    }
}
