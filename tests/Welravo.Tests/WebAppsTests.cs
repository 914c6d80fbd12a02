/*
 * Exercises the CLI's "webapps" and "webapps shorthand" commands against a fresh Leader in each
 * test, with no "account create" beforehand. Each test signs in a new user, so names like "shop"
 * and ports like 8000 repeat across tests without clashing. Handles come new from Handle() in
 * every test. Errors from the leader are checked by the status code in the printed error body.
 */
using Xunit;

namespace Welravo.Tests;

[Collection("stand-ins")]
public class WebAppsTests
{
    /// <summary>
    /// An "h" followed by the first 11 hex digits of a GUID, twelve characters that start with a
    /// letter.
    /// </summary>
    private static string Handle() => $"h{Guid.NewGuid():N}"[..12];

    [Fact]
    public void WebAppsCreate_PrintsTheApp_RefusesABadNameADuplicateAndAPortOutOfRange()
    {
        using var leader = new Leader();
        var created = leader.Welravo("webapps", "create", "--name", "shop", "--port", "8000", "--description", "A shop",
            "--lang", "python", "--path-prefix", "api", "--protocol", "https");
        // The app is recorded under the AccountId derived from the signed-in e-mail.
        Assert.Contains($"\"accountId\": \"{leader.AccountId}\"", created);
        Assert.Contains("\"pathPrefix\": \"api\"", created);
        Assert.Contains("\"protocol\": \"https\"", created);
        // '.' is not a letter, a digit, '-' or '_', so the name check refuses "my.shop".
        Assert.Contains("applicationName must be", leader.Welravo("webapps", "create", "--name", "my.shop", "--port", "8000"));
        // The same name with a different port is still a conflict, so apps are unique by name
        // within an account.
        Assert.Contains("\"statusCode\": 409", leader.Welravo("webapps", "create", "--name", "shop", "--port", "8001"));

        // Start is used instead of Welravo so the exit code can be read; 70000 is above 65535.
        using var outOfRange = leader.Start("webapps", "create", "--name", "shop2", "--port", "70000");
        Assert.Contains("Port number cannot be < 0 and greater than 65535", outOfRange.WaitForExit());
        Assert.Equal(1, outOfRange.Process.ExitCode);
    }

    [Fact]
    public void WebAppsGetAndList_ShowTheAccountsApps_AnUnknownAppIsNotFound()
    {
        using var leader = new Leader();
        leader.Welravo("webapps", "create", "--name", "first", "--port", "8000");
        leader.Welravo("webapps", "create", "--name", "second", "--port", "8001");

        Assert.Contains("\"port\": 8001", leader.Welravo("webapps", "get", "--name", "second"));
        // "third" was never created, so the leader answers 404.
        Assert.Contains("\"statusCode\": 404", leader.Welravo("webapps", "get", "--name", "third"));
        var list = leader.Welravo("webapps", "list");
        Assert.Contains("\"applicationName\": \"first\"", list);
        Assert.Contains("\"applicationName\": \"second\"", list);
    }

    [Fact]
    public void ShorthandCreate_ThenGetShowsIt_ADuplicateIsRefused()
    {
        using var leader = new Leader();
        var handle = Handle();
        leader.Welravo("webapps", "create", "--name", "shop", "--port", "8000");

        Assert.Contains($"\"handle\": \"{handle}\"", leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handle));
        Assert.Contains("\"appName\": \"shop\"", leader.Welravo("webapps", "shorthand", "get", "--name", "shop", "--handle", handle));
        // Creating the same handle for the same app a second time is a conflict.
        Assert.Contains("\"statusCode\": 409", leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handle));
    }

    [Fact]
    public void ShorthandListAndAccountShorthands_ShowTheAppsAndTheAccountsHandles()
    {
        using var leader = new Leader();
        string[] handles = [Handle(), Handle(), Handle()];
        leader.Welravo("webapps", "create", "--name", "shop", "--port", "8000");
        leader.Welravo("webapps", "create", "--name", "blog", "--port", "8001");
        leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handles[0]);
        leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handles[1]);
        leader.Welravo("webapps", "shorthand", "create", "--name", "blog", "--handle", handles[2]);

        // Listing by app shows only that app's handles, while "account shorthands" shows those of
        // every app in the account.
        var ofShop = leader.Welravo("webapps", "shorthand", "list", "--name", "shop");
        Assert.Contains(handles[0], ofShop);
        Assert.Contains(handles[1], ofShop);
        Assert.DoesNotContain(handles[2], ofShop);
        var ofAccount = leader.Welravo("account", "shorthands");
        Assert.All(handles, handle => Assert.Contains(handle, ofAccount));
    }

    [Fact]
    public void ShorthandDelete_RemovesTheHandle_AnUnknownHandleIsNotFound()
    {
        using var leader = new Leader();
        var handle = Handle();
        leader.Welravo("webapps", "create", "--name", "shop", "--port", "8000");
        leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handle);

        // Delete prints "OK"; afterwards both get and delete of the same handle answer 404.
        Assert.Contains("\"OK\"", leader.Welravo("webapps", "shorthand", "delete", "--name", "shop", "--handle", handle));
        Assert.Contains("\"statusCode\": 404", leader.Welravo("webapps", "shorthand", "get", "--name", "shop", "--handle", handle));
        Assert.Contains("\"statusCode\": 404", leader.Welravo("webapps", "shorthand", "delete", "--name", "shop", "--handle", handle));
    }
}
