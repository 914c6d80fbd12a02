using Newtonsoft.Json;
using System;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Status update when executing a lengthy workflow.
    /// </summary>
    public abstract class LongRunningOperationStatusUpdate
    {
        /// <summary>
        /// Id of the request.
        /// </summary>
        [JsonProperty(PropertyName = "requestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// Which machine did this notification come from?
        /// </summary>
        [JsonProperty(PropertyName = "machineName")]
        public string MachineName { get; set; }

        /// <summary>
        /// Timestamp of the status update.
        /// </summary>
        [JsonProperty(PropertyName = "updateTime")]
        public DateTimeOffset UpdateTime { get; set; }
    }
}
