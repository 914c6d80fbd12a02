/*
 * Builds the "webapps" command tree: create, get and list for web apps, plus a nested "shorthand"
 * group with create, get, delete and list. Each subcommand handler builds a fresh service provider
 * through SetupWebappCommandsDI and gets the account id from CLIHelper using that provider. It
 * then resolves WebAppsCommandsHandler and calls one instance method with the parsed option
 * values. Those methods each forward one WebAppsManagementClient call through
 * WelravoFunctions.HandleCommandLineAsync. Option objects are created once and shared by several
 * subcommands, so editing one affects every command that lists it.
 */
using Welravo.Shared.CLI;
using Welravo.Shared.Clients;
using Welravo.Shared.Contracts;
using Welravo.Shared.DB;
using Welravo.Shared.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.CommandLine;

namespace Welravo.CLI.CommandHandlers.WebApps;

public class WebAppsCommandsHandler
{
    /// <summary>
    /// Assigned only in the constructor; all instance methods use it.
    /// </summary>
    private WebAppsManagementClient _webAppsManagementClient;

    public WebAppsCommandsHandler(WebAppsManagementClient webAppsManagementClient)
    {
        _webAppsManagementClient = webAppsManagementClient;
    }

    public async Task CreateWebAppAsync(WebAppCreationRequest creationRequest)
    {
        await WelravoFunctions.HandleCommandLineAsync<WebAppDetailResponse>(async () =>
        {
            // The account id and application name are read from the request and passed as separate
            // arguments, and the whole request is passed as well.
            return await _webAppsManagementClient.CreateWebAppAsync(creationRequest.AccountId, creationRequest.ApplicationName, creationRequest);
        });
    }

    public async Task GetWebAppAsync(string accountId, string applicationName)
    {
        await WelravoFunctions.HandleCommandLineAsync<WebAppDetailResponse>(async () =>
        {
            return await _webAppsManagementClient.GetWebAppAsync(accountId, applicationName);
        });
    }

    public async Task ListWebAppsAsync(string accountId)
    {
        await WelravoFunctions.HandleCommandLineAsync<List<WebAppDetailResponse>>(async () =>
        {
            return await _webAppsManagementClient.GetWebAppsAsync(accountId);
        });
    }

    /// <summary>
    /// Takes the account id first and the application name second, unlike the other shorthand
    /// methods below.
    /// </summary>
    public async Task ListShorthandsForWebAppAsync(string accountId, string applicationName)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            return await _webAppsManagementClient.GetWebAppShorthandsAsync(accountId, applicationName);
        });
    }

    /// <summary>
    /// Argument order matters: the handle comes first, then the account id, then the application
    /// name, and all three are forwarded to the client in that same order.
    /// </summary>
    public async Task GetShorthandForWebAppAsync(string handle, string accountId, string applicationName)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            return await _webAppsManagementClient.GetWebAppShorthandAsync(handle, accountId, applicationName);
        });
    }

    public async Task CreateShorthandForWebAppAsync(string handle, string accountId, string applicationName)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            return await _webAppsManagementClient.CreateWebAppShorthandAsync(handle, accountId, applicationName);
        });
    }

    public async Task DeleteShorthandForWebAppAsync(string handle, string accountId, string applicationName)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            await _webAppsManagementClient.DeleteWebAppShorthandAsync(handle, accountId, applicationName);
            // The delete call's result, if any, is not used; the lambda returns "OK" as its result
            // instead.
            return "OK";
        });
    }

    #region "Setup"
    /// <summary>
    /// Same shape as the account setup: SetupLogin's collection plus the client and this handler as
    /// singletons. Because it is private, only the command handlers built in this class call it.
    /// </summary>
    static ServiceProvider SetupWebappCommandsDI(string leaderUrl)
    {
        var services = CLIHelper.SetupLogin();
        services.AddSingleton<WebAppsManagementClient>(ctx =>
        {
            return new WebAppsManagementClient(ctx.GetRequiredService<IHttpClientFactory>().CreateClient("ManagementClient"), leaderUrl, "1");
        });
        services.AddSingleton<WebAppsCommandsHandler>();
        return services.BuildServiceProvider();
    }

    public static Command SetupWebAppsCommands(string leaderUrl)
    {
        #region "webapp create"
        // This single option instance is attached to create, get and every shorthand subcommand,
        // so --name is required in all of them.
        var webAppNameOption = new Option<string>(name: "--name", description: "Name of the web app.") { IsRequired = true };

        var webAppDescriptionOption = new Option<string>(name: "--description", description: "Description of the web app.");

        var webAppLanguageOption = new Option<string>(name: "--lang", description: "Programming language in which the web app is written.");

        var webAppPathPrefixOption = new Option<string>(name: "--path-prefix", description: "Prefix you want all paths of your app to have.");

        var webAppPortOption = new Option<int>(name: "--port", description:"Port at which your app is running on your machines.", 
            parseArgument: result =>
            {
                // The custom parser reads only the first token of the option.
                var port = int.Parse(result.Tokens[0].Value);
                // The range is 0 to 65535 inclusive. For example, --port 8080 returns 8080, while
                // --port 65536 or --port -1 sets ErrorMessage, which reports a parse error for the
                // option, and returns default.
                if (port < 0 || port > 65535)
                {
                    result.ErrorMessage = "Port number cannot be < 0 and greater than 65535";
                    return default;
                }

                return port;
            }) { IsRequired = true };

        // Protocol.http is used when --protocol is omitted.
        var webAppProtocolOption = new Option<Protocol>(name: "--protocol", getDefaultValue: () => Protocol.http, "Is your app running locally as an http or https app.") { IsRequired = true };

        var createWebAppCommand = new Command("create", "Create a new web app")
        {
            webAppNameOption, webAppDescriptionOption, webAppLanguageOption, webAppPathPrefixOption, webAppPortOption, webAppProtocolOption
        };        
        
        // The lambda parameters bind positionally to the options listed after it, in that order.
        // Reordering either list would silently swap same-typed values, for example sending the
        // description into lang.
        createWebAppCommand.SetHandler(async (string appName, 
            string description,
            string lang,
            string pathprefix,
            int port,
            Protocol protocol) =>
            {
                // The provider is built per invocation, before the account lookup, because
                // CLIHelper.GetAccountIdAsync takes it as an argument.
                var serviceProvider = SetupWebappCommandsDI(leaderUrl);
                var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);

                var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
                // Combines the parsed options with the looked-up account id; Description, Language
                // and PathPrefix are null when their options are omitted.
                var webAppCreationRequest = new WebAppCreationRequest()
                {
                    AccountId = accountId,
                    ApplicationName = appName,
                    Description = description,
                    Language = lang,
                    PathPrefix = pathprefix,
                    Port = port,
                    Protocol = protocol
                };
                await webappCommandsHandler.CreateWebAppAsync(webAppCreationRequest);
            }, webAppNameOption, webAppDescriptionOption, webAppLanguageOption, webAppPathPrefixOption, webAppPortOption, webAppProtocolOption);
        #endregion

        #region "webapp get"
        var getWebAppCommand = new Command("get", "Get details of an existing web app")
        {
            webAppNameOption,
        };

        getWebAppCommand.SetHandler(async appName =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.GetWebAppAsync(accountId, appName);
        }, webAppNameOption);
        #endregion

        #region "webapps list"
        var listWebAppCommand = new Command("list", "Get list of all web apps created");

        listWebAppCommand.SetHandler(async () =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.ListWebAppsAsync(accountId);
        });
        #endregion

        #region "webapp shorthands"
        // Shared by the create, get and delete shorthand subcommands; list does not attach it and
        // needs only --name.
        Option<string> handleOption = new Option<string>(name: "--handle", 
            description:"Handle for the web app which will be part of the url of your app as https://{handle}.webapps.example") { IsRequired = true };

        #region "create shorthand"
        var webappShorthandCreateCommand = new Command("create", "Create a shorthand for your web app")
        {
            webAppNameOption,handleOption
        };

        // appName and handle bind to webAppNameOption and handleOption in that order, then are
        // passed to the handler as handle, account id, app name.
        webappShorthandCreateCommand.SetHandler(async (appName, handle) =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.CreateShorthandForWebAppAsync(handle, accountId, appName);
        },webAppNameOption, handleOption);
        #endregion

        #region "get shorthand"
        var webappShorthandGetCommand = new Command("get", "get details of a shorthand for your web app")
        {
            webAppNameOption,handleOption
        };

        webappShorthandGetCommand.SetHandler(async (appName, handle) =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.GetShorthandForWebAppAsync(handle, accountId, appName);
        }, webAppNameOption, handleOption);
        #endregion


        #region "delete shorthand"
        var webappShorthandDeleteCommand = new Command("delete", "Delete a shorthand for your web app")
        {
            webAppNameOption, handleOption
        };

        webappShorthandDeleteCommand.SetHandler(async (appName, handle) =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.DeleteShorthandForWebAppAsync(handle, accountId, appName);
        }, webAppNameOption, handleOption);        
        #endregion

        #region "list shorthands"
        var webappShorthandListCommand = new Command("list", "List the shorthands of your web app")
        {
            webAppNameOption
        };

        // Only --name is bound here, and the handler receives the account id before the app name.
        webappShorthandListCommand.SetHandler(async appName =>
        {
            var serviceProvider = SetupWebappCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var webappCommandsHandler = serviceProvider.GetRequiredService<WebAppsCommandsHandler>();
            await webappCommandsHandler.ListShorthandsForWebAppAsync(accountId, appName);
        }, webAppNameOption);
        #endregion

        #region "webapp shorthand combine"

        // Groups the four shorthand subcommands so they are invoked as, for example, webapps
        // shorthand create --name app --handle h.
        var webappShorthandCommand = new Command("shorthand", "Control shorthands for your web app.");

        webappShorthandCommand.AddCommand(webappShorthandCreateCommand);
        webappShorthandCommand.AddCommand(webappShorthandDeleteCommand);
        webappShorthandCommand.AddCommand(webappShorthandGetCommand);
        webappShorthandCommand.AddCommand(webappShorthandListCommand);
        #endregion

        #endregion

        // Top-level command: create, get and list act on web apps directly, while shorthand holds
        // the nested group built above.
        var webappCommand = new Command("webapps", "Control your web apps");


        webappCommand.AddCommand(createWebAppCommand);
        webappCommand.AddCommand(getWebAppCommand);
        webappCommand.AddCommand(listWebAppCommand);
        webappCommand.AddCommand(webappShorthandCommand);

        return webappCommand;
    }
    #endregion
}
