/*
 * Adds credentials to each request passing through this HTTP message handler: the API key under
 * the "apiKey" authorization scheme, and the worker's device and instance ids as custom headers.
 * It then passes the request on to the inner handler.
 */
using Welravo.Shared.Models;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Welravo.Shared.Logic
{
    public class APIKeyAuthenticatingHandler : DelegatingHandler
    {
        public WorkerInfo _workerInfo;
        public string _apiKey;
        public APIKeyAuthenticatingHandler(WorkerInfo workerInfo, string apiKey)
        {
            _workerInfo = workerInfo;
            _apiKey = apiKey;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Replaces any Authorization value already set on the request.
            request.Headers.Authorization = new AuthenticationHeaderValue("apiKey", _apiKey);
            request.Headers.Add("welravo-worker-device-id", _workerInfo.DeviceId);
            request.Headers.Add("welravo-worker-instance-id", _workerInfo.InstanceId);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
