/*
 * Records worker heartbeats per account and lists the workers counted as active. The leader's
 * heartbeat route feeds it, and its workers route reads it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welravo.Shared.Models;

namespace Welravo.Shared
{
    public interface IWorkerTracker
    {
        Task<WorkerHeartbeat> RecordHeartbeatAsync(string accountId, WorkerInfo workerInfo);

        Task<List<WorkerHeartbeat>> GetActiveWorkersAsync(string accountId);
    }
}
