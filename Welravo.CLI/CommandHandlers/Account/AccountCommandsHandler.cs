/*
 * Builds the "account" command with get, create, getactiveworkers and shorthands subcommands, and
 * runs each one against AccountManagementClient. Every subcommand handler builds its own service
 * provider through SetupAccountCommandsDI. It then uses CLIHelper with that provider to obtain the
 * account id or email, resolves AccountCommandsHandler and calls the matching instance method.
 * Each instance method passes a single client call as a lambda to
 * WelravoFunctions.HandleCommandLineAsync, so the call runs inside that helper.
 */
using Welravo.Shared.CLI;
using Welravo.Shared.Clients;
using Welravo.Shared.Contracts;
using Welravo.Shared.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.CommandLine;

namespace Welravo.CLI.CommandHandlers.Account;

public class AccountCommandsHandler
{
    /// <summary>
    /// Assigned only by the constructor from the container; every instance method reads it.
    /// </summary>
    private AccountManagementClient _accountManagementClient;

    public AccountCommandsHandler(AccountManagementClient accountManagementClient)
    {
        _accountManagementClient = accountManagementClient;
    }

    public async Task CreateAccountAsync(string email)
    {
        // The type argument fixes the result type the lambda returns; the request object carries
        // only the email gathered by the create subcommand.
        await WelravoFunctions.HandleCommandLineAsync<AccountResponse>(async () =>
        {
            return await _accountManagementClient.CreateAccountAsync(new CreateAccountRequest() { Email=email});
        });
    }

    public async Task GetAccountDetailsAsync(string accountId)
    {
        await WelravoFunctions.HandleCommandLineAsync<AccountResponse>(async () =>
        {
            return await _accountManagementClient.GetAccountDetailsAsync(accountId);
        });
    }

    public async Task GetActiveWorkersForAccountAsync(string accountId)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            return await _accountManagementClient.GetActiveWorkersForAccountAsync(accountId);
        });
    }

    public async Task ListAppShorthandsForAccountAsync(string accountId)
    {
        await WelravoFunctions.HandleCommandLineAsync(async () =>
        {
            return await _accountManagementClient.GetAppShorthandsForAccountAsync(accountId);
        });
    }

    #region "Setup"
    /// <summary>
    /// Starts from the service collection returned by CLIHelper.SetupLogin and adds the client and
    /// this handler as singletons. The client and handler are shared within one built provider, but
    /// each call to this method builds a separate provider.
    /// </summary>
    public static ServiceProvider SetupAccountCommandsDI(string leaderUrl)
    {
        var services = CLIHelper.SetupLogin();
        services.AddSingleton<AccountManagementClient>(ctx =>
        {
            // The factory resolves IHttpClientFactory from the same container and asks it for the
            // client named ManagementClient, which is passed to the client with leaderUrl.
            return new AccountManagementClient(ctx.GetRequiredService<IHttpClientFactory>().CreateClient("ManagementClient"), leaderUrl, "1");
        });
        services.AddSingleton<AccountCommandsHandler>();
        return services.BuildServiceProvider();
    }

    public static Command SetupAccountCommands(string leaderUrl)
    {
        #region "Account get"
        var getAccountCommand = new Command("get", "Get your account properties");
        getAccountCommand.SetHandler(async () =>
        {
            // A new provider is built on every invocation, and it must exist before the account id
            // lookup because CLIHelper.GetAccountIdAsync takes it as its argument.
            var serviceProvider = SetupAccountCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var accountCommandsHandler = serviceProvider.GetRequiredService<AccountCommandsHandler>();
            await accountCommandsHandler.GetAccountDetailsAsync(accountId);
        });
        #endregion

        #region "account create"
        var createAccountCommand = new Command("create", "Create your account");

        createAccountCommand.SetHandler(async () =>
        {
            var serviceProvider = SetupAccountCommandsDI(leaderUrl);
            // Create is the only subcommand that gathers an email instead of an account id; that
            // email is all the request carries.
            var email = await CLIHelper.GetEmailAsync(serviceProvider);
            var accountCommandsHandler = serviceProvider.GetRequiredService<AccountCommandsHandler>();
            await accountCommandsHandler.CreateAccountAsync(email);
        });
        #endregion

        #region "account get active workers"
        var getActiveWorkersCommand = new Command("getactiveworkers", "Get details about your active workers.");
        getActiveWorkersCommand.SetHandler(async () =>
        {
            var serviceProvider = SetupAccountCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var accountCommandsHandler = serviceProvider.GetRequiredService<AccountCommandsHandler>();
            await accountCommandsHandler.GetActiveWorkersForAccountAsync(accountId);
        });
        #endregion

        #region "Get all shorthands - webapps, resources"
        var getAllShorthandsCommand = new Command("shorthands", "Get all shorthands created in your account.");
        getAllShorthandsCommand.SetHandler(async () =>
        {
            var serviceProvider = SetupAccountCommandsDI(leaderUrl);
            var accountId = await CLIHelper.GetAccountIdAsync(serviceProvider);
            var accountCommandsHandler = serviceProvider.GetRequiredService<AccountCommandsHandler>();
            await accountCommandsHandler.ListAppShorthandsForAccountAsync(accountId);
        });

        #endregion

        // The collection initializer adds the four subcommands as children, giving command lines
        // such as account get, account create, account getactiveworkers and account shorthands.
        var accountCommand = new Command("account", "Control your account")
        {
            getAccountCommand,
            createAccountCommand,
            getActiveWorkersCommand,
            getAllShorthandsCommand
        };

        return accountCommand;
    }
    #endregion
}
