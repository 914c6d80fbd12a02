/*
 * Polls the leader every two seconds for queued API requests for this worker. Each request is
 * replayed as an HTTP call against a service on localhost, and the answer is published back under
 * the worker's app name. Each picked request runs on its own task that is not awaited, so several
 * can be in flight while polling continues. Polling errors follow the heartbeat rule: status 500
 * or above is logged and retried, and anything else exits the process with code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welravo.Shared.Clients;
using Welravo.Shared.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Seven.Common.Models.Services;

namespace Welravo.CLI.CommandHandlers.Worker;

public class RequestProcessor : BackgroundService
{
    private ILogger<RequestProcessor> _logger;
    private RequestProcessorClient _requestProcessingClient;
    /// <summary>
    /// Created once in the constructor and shared by every request task running at the same time.
    /// </summary>
    private HttpClient _httpClient;
    private WorkerInfo _workerInfo;


    public RequestProcessor(ILogger<RequestProcessor> logger,
                       RequestProcessorClient requestProcessingClient,
                       WorkerInfo workerInfo)
    {
        _logger = logger;
        _requestProcessingClient = requestProcessingClient;
        _workerInfo = workerInfo;
        _httpClient = new HttpClient();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var workerId = Environment.MachineName;
            try
            {
                _logger.LogInformation($"Fetching requests to process from master: {workerId} and id {_workerInfo.DeviceId}");
                var response = await _requestProcessingClient.PickRequestsToProcessAsync();

                // The continuation runs only when a task faults. A failure inside
                // ProcessRequestAsync, including a failed publish, is then logged with its request
                // id, and it neither goes unseen nor stops the polling loop.
                foreach (var request in response.RequestsToProcess)
                {
                    // kick off a execution without awaitng it in the main loop.
                    ProcessRequestAsync(request).ContinueWith(task => _logger.LogError(task.Exception, $"Failed to process request : {request.RequestId}"),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (ServiceException e)
            {
                if (e.ErrorResponse.StatusCode > 499)
                {
                    HandleNonTerminalError(workerId, e);
                }
                else
                {
                    HandleTerminalError(workerId, e);
                }
            }
            catch (Exception e)
            {
                HandleTerminalError(workerId, e);
            }

            await Task.Delay(TimeSpan.FromSeconds(2));
        }
    }

    private async Task ProcessRequestAsync(QueueableAPIRequest requestToProcess)
    {
        _logger.LogInformation($"Recieved request to process : {requestToProcess.RequestId}");

        var response = new QueueableAPIResponse();
        response.RequestId = requestToProcess.RequestId;
        try
        {
            var outgoingRequest = new HttpRequestMessage(
            requestToProcess.HttpMethod, $"{requestToProcess.Protocol}://localhost:{requestToProcess.Port}/{requestToProcess.Path}");

            // Without a body there is no content object, so headers that can only live on content
            // are dropped in the loop below.
            if (requestToProcess.RequestBody != null)
            {
                outgoingRequest.Content = new StringContent(requestToProcess.RequestBody,
                    Encoding.UTF8, requestToProcess.ContentType);
            }

            foreach (var header in requestToProcess.Headers)
            {
                // Content-level headers such as Content-Type are rejected by the request header
                // collection, so they are added to the content instead.
                if (!outgoingRequest.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    outgoingRequest.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            var clientResponse = await _httpClient.SendAsync(outgoingRequest);

            _logger.LogInformation($"Recieved response from downstream client : {requestToProcess.RequestId}");

            var responseHeaders = new Dictionary<string, string>();
            // Only the first value of each header is kept, so a header that repeats, such as
            // several Set-Cookie lines, collapses to one entry.
            foreach (var header in clientResponse.Headers)
            {
                responseHeaders.Add(header.Key, header.Value.First());
            }

            var contentHeaders = new Dictionary<string, string>();
            foreach (var header in clientResponse.Content.Headers)
            {
                contentHeaders.Add(header.Key, header.Value.First());
            }

            response.ResponseBody = await clientResponse.Content.ReadAsStringAsync();
            response.StatusCode = (int)clientResponse.StatusCode;
            response.Headers = responseHeaders;
            response.ContentHeaders = contentHeaders;
        }
        catch (Exception e)
        {
            // Any failure while building, sending or reading becomes a 503 response, so the leader
            // still gets an answer for this request id.
            response.StatusCode = 503;
            response.ResponseBody = $"Downstream service not available due to error : {e.Message}";
        }

        // Runs on both the success path and the 503 path. If it throws, the task faults and the
        // continuation in ExecuteAsync logs it.
        await _requestProcessingClient.PublishResponseAsync(_workerInfo.AppName, requestToProcess.RequestId, response);

        _logger.LogInformation($"Success : {requestToProcess.RequestId}");


    }

    private void HandleTerminalError(string workerId, Exception e)
    {
        Console.Write("\n" +
        $"Failed to pick request from request processor from machine : {workerId} with message : {e.Message}\n" +
        $"Shutting down request processor\n");

        Environment.Exit(1);
    }

    private void HandleTerminalError(string workerId, ServiceException e)
    {
        Console.Write("\n" +
        $"Failed to pick request from request processor from machine : {workerId}\n" +
        $"\n{e}\n" +
        $"\nShutting down request processor\n");

        Environment.Exit(1);
    }

    /// <summary>
    /// Logs and returns, so the polling loop waits two seconds and asks again.
    /// </summary>
    private void HandleNonTerminalError(string workerId, ServiceException e)
    {
        _logger.LogInformation("\n" +
        $"Failed to pick request from request processor from machine : {workerId}\n" +
        $"{e}\n" +
        $"Continuing request processor to try again because error is non-terminal.\n");
    }


}
