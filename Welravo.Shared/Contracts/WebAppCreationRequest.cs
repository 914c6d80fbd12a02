/*
 * Client request to create a web application. Its Validate step checks the application name and
 * passes each optional text field that is present to a length check before the request is used.
 */
using Welravo.Shared.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seven.Common.Utilities;

namespace Welravo.Shared.Contracts
{
    public class WebAppCreationRequest
    {
        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "applicationName")]
        public string ApplicationName { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Validate does not examine Port or Protocol.
        /// </summary>
        [JsonProperty(PropertyName = "port")]
        public int Port { get; set; }

        [JsonProperty(PropertyName = "pathPrefix")]
        public string PathPrefix { get; set; }

        [JsonProperty(PropertyName = "protocol")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Protocol Protocol { get; set; }

        /// <summary>
        /// ApplicationName is always checked. Description, PathPrefix and Language are checked only
        /// when non-null, each against its own limit of 100, 100 and 20, so a null value never
        /// reaches CheckLength.
        /// </summary>
        public void Validate()
        {
            SevenFunctions.ValidateUrlFriendlyName(ApplicationName, "applicationName");
            if (Description != null)
            {
                SevenFunctions.CheckLength(Description, 100, "description");
            }
            if (PathPrefix != null)
            {
                SevenFunctions.CheckLength(PathPrefix, 100, "pathPrefix");
            }
            if (Language != null)
            {
                SevenFunctions.CheckLength(Language, 20, "language");
            }
        }
    }
}
