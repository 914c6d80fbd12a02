using System.Collections.Generic;
using System.Net.Http;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the details of an API call that was submitted to be queued.
    /// </summary>
    public class QueueableAPIResponse : QueueableResponse
    {
        /// <summary>
        /// Status code of request, used by backend to determine how to interpret the body
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Actual response from the API call.
        /// </summary>
        public string ResponseBody { get; set; }

        /// <summary>
        /// Headers needed to be passed in as part of the API call.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Content Headers returned by API call.
        /// </summary>
        public Dictionary<string, string> ContentHeaders { get; set; }
    }
}
