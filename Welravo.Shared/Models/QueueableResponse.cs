using Newtonsoft.Json;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the details of any work that was submitted to be queued.
    /// </summary>
    public abstract class QueueableResponse
    {
        /// <summary>
        /// Unlike QueueableRequest, no id is generated here; it stays null until assigned.
        /// </summary>
        public string RequestId { get; set; }
        public string DeviceId { get; set; }
    }
}
