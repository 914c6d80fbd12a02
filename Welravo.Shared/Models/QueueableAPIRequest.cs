using System.Collections.Generic;
using System.Net.Http;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the details of an API call that was submitted to be queued.
    /// </summary>
    public class QueueableAPIRequest : QueueableRequest
    {
        /// <summary>
        /// http method - get/post/put/delete
        /// </summary>
        public HttpMethod HttpMethod { get; set; }

        /// <summary>
        /// payload to be passed in
        /// </summary>
        public string RequestBody { get; set; }

        /// <summary>
        /// content type
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Path of the API
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Protocol - http/https
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// Headers needed to be passed in as part of the API call.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
    }
}
