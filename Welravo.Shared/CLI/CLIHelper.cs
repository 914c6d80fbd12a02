using System;
using System.Linq;
using System.Threading.Tasks;
using Welravo.Shared.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Welravo.Shared.CLI
{
    /// <summary>
    /// Shared CLI setup: the leader URL, login services and account id lookup.
    /// </summary>
    public static class CLIHelper
    {
        /// <summary>
        /// Settings shipped beside the binary.
        /// </summary>
        public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json")
            .Build();

        /// <summary>
        /// Reads and removes "--leaderUrl url" from anywhere in the arguments; without it the url is the LeaderUrl setting.
        /// </summary>
        public static string[] SetupLeaderUrl(string[] args, out string leaderUrl)
        {
            // Only the first exact-case match is handled.
            var index = Array.IndexOf(args, "--leaderUrl");
            // A trailing "--leaderUrl" with no value is left in args, and the LeaderUrl setting is
            // used.
            if (index < 0 || index == args.Length - 1)
            {
                leaderUrl = Configuration.GetValue<string>("LeaderUrl");
                return args;
            }

            leaderUrl = args[index + 1];
            // For example, ["worker","--leaderUrl","X","start"] becomes ["worker","start"].
            return args.Where((arg, position) => position != index && position != index + 1).ToArray();
        }

        /// <summary>
        /// Services with the "ManagementClient" http client, which sends the signed-in user's id token.
        /// </summary>
        public static IServiceCollection SetupLogin()
        {
            var services = new ServiceCollection();
            services.AddSingleton<DeviceCodeLogin>();
            // Handlers added with AddHttpMessageHandler are resolved for each handler pipeline, so
            // this one is registered transient.
            services.AddTransient<IdTokenAuthenticatingHandler>();
            services.AddHttpClient("ManagementClient").AddHttpMessageHandler<IdTokenAuthenticatingHandler>();
            return services;
        }

        public static async Task<string> GetEmailAsync(IServiceProvider serviceProvider)
        {
            // Every call asks DeviceCodeLogin for the id token again.
            var idToken = await serviceProvider.GetRequiredService<DeviceCodeLogin>().GetIdTokenAsync();
            return WelravoFunctions.GetEmailFromIdToken(idToken);
        }

        /// <summary>
        /// This is an extension method, so callers can write services.GetAccountIdAsync().
        /// </summary>
        public static async Task<string> GetAccountIdAsync(this IServiceProvider serviceProvider)
        {
            return WelravoFunctions.ConvertEmailToAccountId(await GetEmailAsync(serviceProvider));
        }
    }
}
