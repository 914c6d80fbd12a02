/*
 * Entry point that removes an optional leader URL from the arguments and registers the account,
 * web app and worker command groups against that URL. It also adds a version command, then
 * dispatches to whichever command the remaining arguments select.
 */
using System;
using System.CommandLine;
using System.Net.Http;
using System.Threading.Tasks;
using Welravo.CLI.CommandHandlers.Account;
using Welravo.CLI.CommandHandlers.WebApps;
using Welravo.CLI.CommandHandlers.Worker;
using Welravo.Shared.CLI;
using Welravo.Shared.Clients;
using Welravo.Shared.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Welravo.CLI
{
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // if called with leader url, then read it
            // and remove the url from the call.
            args = CLIHelper.SetupLeaderUrl(args, out var leaderUrl);

            var rootCommand = new RootCommand("Control your welravo account, apps and workers.");

            rootCommand.AddCommand(AccountCommandsHandler.SetupAccountCommands(leaderUrl));
            rootCommand.AddCommand(WebAppsCommandsHandler.SetupWebAppsCommands(leaderUrl));
            // The worker group also gets the trimmed args so its host can be built from them.
            rootCommand.AddCommand(WorkerCommandsHandler.SetupWorkerCommands(args, leaderUrl));

            // utility commands
            var version = new Command("version", "CLI binary version");

            version.SetHandler(() =>
            {
                // AddJsonFile is not marked optional here, so a missing appsettings.json makes
                // Build throw.
                var config = new ConfigurationBuilder()
                    .AddJsonFile("appsettings.json")
                    .Build();

                var release = config.GetValue<string>("Version");

                Console.WriteLine("Version : " + release);
            });

            rootCommand.AddCommand(version);


            // The selected command's result becomes the process exit code.
            return await rootCommand.InvokeAsync(args);
        }
    }
}
