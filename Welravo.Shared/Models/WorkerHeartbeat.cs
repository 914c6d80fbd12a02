using System;

namespace Welravo.Shared.Models
{
    /// <summary>
    /// Models the heartbeat of a worker 
    /// </summary>
    public class WorkerHeartbeat
    {
        public WorkerInfo WorkerInfo { get; set; }
        /// <summary>
        /// Has no default, so an unset value reads as DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset LastHeartbeatAt { get; set; }
    }
}
