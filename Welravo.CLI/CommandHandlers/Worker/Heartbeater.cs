/*
 * Runs a hosted background loop that sends this worker's heartbeat to the leader every five
 * seconds until the host's stopping token is cancelled. A failure with status 500 or above is
 * logged, and the next pass tries again. Any other status, or any other exception, prints a
 * message and ends the whole process with exit code 1.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welravo.Shared.Clients;
using Welravo.Shared.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Seven.Common.Models.Services;

namespace Welravo.CLI.CommandHandlers.Worker;

public class Heartbeater : BackgroundService
{
    private ILogger<Heartbeater> _logger;
    private WorkerHeartbeatClient _heartbeatClient;
    private WorkerInfo _workerInfo;
    /// <summary>
    /// Set after the first successful heartbeat, so "Worker connected!" is printed once per process
    /// rather than on every beat.
    /// </summary>
    private bool _firstMessageDelivered;


    public Heartbeater(ILogger<Heartbeater> logger,
                       WorkerHeartbeatClient heartbeatClient,
                       WorkerInfo workerInfo)
    {
        _logger = logger;
        _heartbeatClient = heartbeatClient;
        _workerInfo = workerInfo;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var workerId = Environment.MachineName;
            try
            {
                _logger.LogInformation($"Sending heartbeat from : {workerId} and id {_workerInfo.DeviceId}");
                var workerDetails = await _heartbeatClient.RecordHeartbeatAsync();

                _logger.LogInformation($"Successfully recorded hearbeat : {JsonConvert.SerializeObject(workerDetails)}");

                if (!_firstMessageDelivered)
                {
                    Console.WriteLine("Worker connected!");
                    _firstMessageDelivered = true;
                }
            }
            catch (ServiceException e)
            {
                // Statuses 500 and up count as transient, so the loop carries on. Anything 499 or
                // below, for example a 401 or 404, stops the worker.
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
                // Overload resolution sends every non-ServiceException failure, such as a network
                // error, to the Exception overload, so it is always terminal.
                HandleTerminalError(workerId, e);
            }

            await Task.Delay(TimeSpan.FromSeconds(5));
        }

    }

    private void HandleTerminalError(string workerId, Exception e)
    {
        Console.Write("\n" +
        $"Failed to send hearbeat from machine : {workerId} with message : {e.Message}\n" +
        $"Shutting down heartbeater\n");

        // Exits the whole process, not only this service, so the request processor in the same
        // host stops too.
        Environment.Exit(1);
    }

    private void HandleTerminalError(string workerId, ServiceException e)
    {
        Console.Write("\n" +
        $"Failed to send hearbeat from machine : {workerId}\n" +
        $"{e}\n" +
        $"Shutting down heartbeater\n");

        Environment.Exit(1);
    }

    /// <summary>
    /// Only logs, so ExecuteAsync reaches its delay and retries at the usual five-second pace.
    /// </summary>
    private void HandleNonTerminalError(string workerId, ServiceException e)
    {
        _logger.LogInformation("\n" +
        $"Failed to send hearbeat from machine : {workerId}\n" +
        $"\n{e}\n" +
        $"Continuing heartbeater to try again because error is non-terminal.\n");

    }
}
