/*
 * Web application document: the ApplicationDetail fields plus the port, path prefix and protocol
 * used to reach the app.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seven.Common.Models.DB;

namespace Welravo.Shared.DB
{
    public class WebApplicationDetail : ApplicationDetail
    {
        [JsonProperty(PropertyName = "port")]
        public int Port { get; set; }

        [JsonProperty(PropertyName = "pathPrefix")]
        public string PathPrefix { get; set; }

        /// <summary>
        /// Stored as the enum member name.
        /// </summary>
        [JsonProperty(PropertyName = "protocol")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Protocol Protocol { get; set; }
    }
}
