/*
 * Builds the worker command and its start subcommand. Start identifies the machine, resolves
 * account credentials and then hosts the heartbeat and request-processing services until the host
 * shuts down. If an API key or email is not passed, both are fetched from the account after an
 * OAuth login. The worker description and API key feed a named HTTP client used by both leader
 * clients, and the two background services run side by side.
 */
using System;
using System.CommandLine;
using System.CommandLine.Binding;
using System.CommandLine.Invocation;
using System.Net;
using System.Net.Http;
using Welravo.CLI.CommandHandlers.Account;
using Welravo.Shared.Clients;
using Welravo.Shared.Logic;
using Welravo.Shared.Models;
using Welravo.Shared.CLI;
using Welravo.Shared.Utilities;
using DeviceId;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Seven.Common.Models.Services;

namespace Welravo.CLI.CommandHandlers.Worker
{
    public class WorkerCommandsHandler
    {
        public static Command SetupWorkerCommands(string[] args, string leaderUrl)
        {
            var apiKeyOption = new Option<string>("--apiKey", "api key for your account.");
            var emailOption = new Option<string>("--email", "Email associated with your account.");
            // Only the app name is required, and the other options may be absent.
            var appNameOption = new Option<string>("--appName", "Name of the app for which you are starting the worker.") { IsRequired = true };
            var nicknameOption = new Option<string>("--nickname", "Nickname for the worker for easy reference.");
            var memoryInGBOption = new Option<int?>("--memoryInGB", "How much memory does this worker have access to.");

            var startCommand = new Command("start", "Start your worker, which will connect it to your cloud virtual cluster.")
            {
                apiKeyOption,
                emailOption,
                appNameOption,
                nicknameOption,
                memoryInGBOption
            };

            // SetHandler binds the options listed after the lambda to its parameters by position,
            // so the two lists must stay in the same order.
            startCommand.SetHandler(
                async (string? apiKey, string? email, string appName, string nickname, int? memoryInGBHint) =>
                    {
                        // The machine name, user name, OS version and MAC address are combined
                        // into the device id string stored on the worker info.
                        var deviceIdBuilder = new DeviceIdBuilder()
                            .AddMachineName()
                            .AddUserName(true)
                            .AddOsVersion()
                            .AddMacAddress(true, true);

                        // If either value is missing, both are replaced with the account's values,
                        // so a passed key is ignored when the email is left out.
                        if (string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(email))
                        {
                            Console.WriteLine("apiKey or email was not supplied, logging in via oauth.");

                            var services = AccountCommandsHandler.SetupAccountCommandsDI(leaderUrl);

                            var accountId = await services.GetAccountIdAsync();

                            var accountDetails = await services.GetRequiredService<AccountManagementClient>().GetAccountDetailsAsync(accountId);

                            apiKey = accountDetails.ApiKey;
                            email = accountDetails.Email;

                            Console.WriteLine("Found account details.");
                        }

                        // Every start generates a fresh instance id, and the account id is derived
                        // from the email. A memory hint of 16 is stored as "16", and no hint is
                        // stored as null.
                        var workerInfo = new WorkerInfo()
                        {
                            NickName = nickname,
                            InstanceId = Guid.NewGuid().ToString(),
                            AccountId = WelravoFunctions.ConvertEmailToAccountId(email),
                            MachineName = Environment.MachineName,
                            ProcessorCount = Environment.ProcessorCount,
                            MemoryInGB = memoryInGBHint == null ? null : memoryInGBHint.ToString(),
                            Platform = Environment.OSVersion.Platform.ToString(),
                            OSVersion = Environment.OSVersion.VersionString,
                            DeviceId = deviceIdBuilder.ToString(),
                            HostName = Dns.GetHostName(),
                            UserName = Environment.UserName,
                            UserDomainName = Environment.UserDomainName,
                            AppName = appName
                        };

                        Console.WriteLine($"machine name : {Environment.MachineName}, device id : {workerInfo.DeviceId}");

                        // These args are the ones left after Main removed the leader URL.
                        var hostBuilder = Host.CreateDefaultBuilder(args)
                            .ConfigureLogging(logging =>
                            {
                                logging.ClearProviders();
                                logging.AddConsole();
                            })
                           .ConfigureServices((hostContext, services) =>
                           {
                               // Both leader clients below create their HttpClient from this name,
                               // so every call they make passes through the API key handler.
                               services.AddHttpClient("WorkerHttpClient")
                                  .AddHttpMessageHandler(sp =>
                                  {
                                      return new APIKeyAuthenticatingHandler(workerInfo,
                                                 apiKey);
                                  });

                               // Registered as a singleton, so the hosted services and both
                               // clients share one worker description.
                               services.AddSingleton(workerInfo);

                               services.AddSingleton(sp =>
                               {
                                   return new WorkerHeartbeatClient(sp.GetRequiredService<IHttpClientFactory>().CreateClient("WorkerHttpClient"),
                                      leaderUrl, workerInfo, "1");
                               });

                               services.AddSingleton(sp =>
                               {
                                  return new RequestProcessorClient(sp.GetRequiredService<IHttpClientFactory>().CreateClient("WorkerHttpClient"),
                                     leaderUrl, workerInfo, "1", appName);
                               });


                               // Both services start with the host and run at the same time, and
                               // either one can end the process through its terminal error
                               // handling.
                               services.AddHostedService<Heartbeater>();
                               services.AddHostedService<RequestProcessor>();

                           });

                        // Blocks until the console lifetime ends, for example on Ctrl+C, which
                        // cancels both services' stopping tokens.
                        await hostBuilder.RunConsoleAsync();

                    },
                apiKeyOption, emailOption, appNameOption, nicknameOption, memoryInGBOption);

            var command = new Command("worker", "Control your worker.");
            command.AddCommand(startCommand);

            return command;

        }
    }
}
