using Newtonsoft.Json;
using System;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the details of any work that was submitted to be queued.
    /// </summary>
    public abstract class QueueableRequest
    {
        /// <summary>
        /// Unique instance of the request.
        /// </summary>
        public string RequestId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Account that queued this artifact
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// App that queued this artifact
        /// </summary>
        public string AppName { get; set; }
    }
}
