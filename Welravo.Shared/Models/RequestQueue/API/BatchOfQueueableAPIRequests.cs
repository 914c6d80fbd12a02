/*
 * Carries a batch of queued API requests, with the trace and device ids they belong to, for JSON
 * transfer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;


namespace Welravo.Shared.Models.RequestQueue.API
{
    public class BatchOfQueueableAPIRequests
    {
        [JsonProperty(PropertyName = "traceId")]
        public string TraceId { get; set; }

        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Computed from the list and has no setter, so it always equals RequestsToProcess.Count;
        /// three queued requests serialize as 3.
        /// </summary>
        [JsonProperty(PropertyName = "countOfRequestsToProcess")]
        public int CountOfRequestsToProcess
        {
            get
            {
                return RequestsToProcess.Count;
            }
        }

        [JsonProperty(PropertyName = "requestsToProcess")]
        public List<QueueableAPIRequest> RequestsToProcess { get; set; } = new List<QueueableAPIRequest>();

    }
}
