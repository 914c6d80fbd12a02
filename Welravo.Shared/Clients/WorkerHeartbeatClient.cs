/*
 * Posts the WorkerInfo given at construction as its account's heartbeat. Each call serializes the
 * object again, so changes made to it go out with the next beat.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Welravo.Shared.Models;

namespace Welravo.Shared.Clients
{
    public class WorkerHeartbeatClient : CommandLineClient
    {
        private WorkerInfo _workerInfo;

        public WorkerHeartbeatClient(HttpClient httpClient, string leaderUrl, WorkerInfo workerInfo, string version) : base(httpClient, leaderUrl, version)
        {
            _workerInfo = workerInfo;
        }

        public Task<WorkerHeartbeat> RecordHeartbeatAsync()
        {
            return SendAsync<WorkerHeartbeat>(HttpMethod.Post, $"/accounts/{_workerInfo.AccountId}/workers/heartbeat", _workerInfo);
        }
    }
}
