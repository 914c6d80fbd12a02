/*
 * Worker heartbeat: the WorkerInfo fields plus the worker's core count, memory in gigabytes and
 * platform.
 */
using Welravo.Shared.Models;

namespace Welravo.Shared.Contracts
{
    public class WorkerHeartbeatRequest : WorkerInfo
    {
        public int WorkerCores { get; set; }
        public int WorkerMemoryInGB { get; set; }
        public string WorkerPlatform { get; set; }
    }
}
