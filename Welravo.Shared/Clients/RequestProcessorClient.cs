/*
 * Worker side of the request queue. The account and device come from WorkerInfo and the app from
 * the constructor. PickRequestsToProcessAsync fetches a batch of queued requests, and
 * PublishResponseAsync posts back the answer to one request by its id.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Welravo.Shared.Contracts;
using Welravo.Shared.Models;
using Welravo.Shared.Models.RequestQueue.API;

namespace Welravo.Shared.Clients
{
    public class RequestProcessorClient : CommandLineClient
    {
        private WorkerInfo _workerInfo;
        private string _appName;

        public RequestProcessorClient(HttpClient httpClient, string leaderUrl, WorkerInfo workerInfo, string version, string appName) : base(httpClient, leaderUrl, version)
        {
            _workerInfo = workerInfo;
            _appName = appName;
        }

        public Task<BatchOfQueueableAPIRequests> PickRequestsToProcessAsync()
        {
            return SendAsync<BatchOfQueueableAPIRequests>(HttpMethod.Post, $"/accounts/{_workerInfo.AccountId}/webapps/{_appName}/requests/pick",
                new PickRequest() { DeviceId = _workerInfo.DeviceId });
        }

        public Task PublishResponseAsync(string appName, string requestId, QueueableAPIResponse response)
        {
            // The leader matches an answer by account, app name and request id, so appName must be
            // the app the request was picked from.
            return SendAsync<object>(HttpMethod.Post, $"/accounts/{_workerInfo.AccountId}/webapps/{appName}/requests/{requestId}/response", response);
        }
    }
}
