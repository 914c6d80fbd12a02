using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Xunit;

namespace Welravo.Tests;

[Collection("stand-ins")]
public class AccountTests
{
    [Fact]
    public void AccountCreate_PrintsTheNewAccount_ASecondCreateIsAConflict()
    {
        using var leader = new Leader();
        var created = leader.Welravo("account", "create");
        // The device-flow prompt carries this leader's URL because the Leader constructor rewrote
        // the CLI copy's settings to point at it.
        Assert.Contains($"open {leader.Url}/oauth/device and enter the code", created);
        Assert.Contains($"\"email\": \"{leader.Email}\"", created);
        // 36 characters of hex digits and hyphens is the length of a hyphenated GUID.
        Assert.Matches("\"apiKey\": \"[0-9a-f-]{36}\"", created);
        // A second create for the same signed-in e-mail still prints output, and that output is
        // the error body with status 409.
        Assert.Contains("\"statusCode\": 409", leader.Welravo("account", "create"));
    }

    [Fact]
    public void SignIn_PollsFurtherApart_WhenTheSignInServiceSaysSlowDown()
    {
        using var leader = new Leader();
        // A local HttpListener on a free port sits between the CLI and the leader; SignInAt
        // rewrites only the CLI's "/oauth" URLs, so every other call still goes straight to the
        // leader.
        var port = Child.FreePort();
        using var signIn = new HttpListener();
        signIn.Prefixes.Add($"http://localhost:{port}/");
        signIn.Start();
        leader.SignInAt($"http://localhost:{port}");
        var tokenPolls = 0;
        // The relay loop runs in the background until the listener stops.
        _ = Task.Run(async () =>
        {
            // the first poll is told to slow down, the rest goes to the leader's sign-in stand-in
            using var http = new HttpClient();
            while (signIn.IsListening)
            {
                var context = await signIn.GetContextAsync();
                var form = new StreamContent(context.Request.InputStream);
                // The form body is forwarded as a stream under its original content type, so the
                // leader reads the same form the CLI sent.
                form.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                // Because && short-circuits, tokenPolls counts only "/oauth/token" requests, and
                // "== 0" is true just for the first of them, so exactly one poll is answered with
                // slow_down.
                var answer = context.Request.RawUrl == "/oauth/token" && tokenPolls++ == 0
                    ? "{\"error\": \"slow_down\"}"
                    : await (await http.PostAsync($"{leader.Url}{context.Request.RawUrl}", form)).Content.ReadAsStringAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        });

        Assert.Contains($"\"email\": \"{leader.Email}\"", leader.Welravo("account", "create"));
        // Two token polls: the one refused with slow_down and one relayed to the leader.
        Assert.Equal(2, tokenPolls);
    }

    [Fact]
    public void AccountGet_IsNotFoundBeforeCreate_ThenShowsTheAccount()
    {
        using var leader = new Leader();
        // Before "account create" the leader has no record for this e-mail and answers 404.
        Assert.Contains("\"statusCode\": 404", leader.Welravo("account", "get"));
        var apiKey = leader.CreateAccount();
        Assert.Contains($"\"apiKey\": \"{apiKey}\"", leader.Welravo("account", "get"));
    }

    [Fact]
    public void AccountShorthandsAndActiveWorkers_AreEmptyAtFirst()
    {
        using var leader = new Leader();
        leader.CreateAccount();
        // After trimming, each command's output ends with an empty JSON array.
        Assert.EndsWith("[]", leader.Welravo("account", "shorthands").Trim());
        Assert.EndsWith("[]", leader.Welravo("account", "getactiveworkers").Trim());
    }

    [Fact]
    public void DiskStore_KeepsAccountsAndWebApps_ReachedThroughLeaderUrl()
    {
        var folder = Directory.CreateTempSubdirectory("welravo-disk").FullName;
        using var signIn = new Leader();
        // The disk leader keeps records in two folders under the temp folder; the signIn leader is
        // used only for its sign-in and its CLI copy, and "--leaderUrl" sends that CLI's calls to
        // the disk leader, in either position on the command line.
        using var disk = new Leader("--Store", "Disk", "--Disk:Accounts", $"{folder}/accounts", "--Disk:WebApps", $"{folder}/webapps");

        Assert.Contains($"\"email\": \"{signIn.Email}\"", signIn.Welravo("--leaderUrl", disk.Url, "account", "create"));
        // The account file is named by the AccountId that ConvertEmailToAccountId derives from the
        // e-mail.
        Assert.True(File.Exists($"{folder}/accounts/{signIn.AccountId}.json"));
        Assert.Contains("already exists", signIn.Welravo("account", "create", "--leaderUrl", disk.Url));
        Assert.Contains($"\"email\": \"{signIn.Email}\"", signIn.Welravo("account", "get", "--leaderUrl", disk.Url));
        // Without "--leaderUrl" the CLI talks to its own leader, which never stored this account.
        Assert.Contains("\"statusCode\": 404", signIn.Welravo("account", "get"));

        Assert.Contains("\"port\": 9000", signIn.Welravo("webapps", "create", "--name", "disk-app", "--port", "9000", "--leaderUrl", disk.Url));
        Assert.True(File.Exists($"{folder}/webapps/{signIn.AccountId}.disk-app.json"));
        disk.Welravo("account", "create");
        // The disk leader's own user creates an app with the same name, and its file sits beside
        // the first one under a different account id.
        Assert.Contains("\"port\": 9001", disk.Welravo("webapps", "create", "--name", "disk-app", "--port", "9001"));
        var listed = signIn.Welravo("webapps", "list", "--leaderUrl", disk.Url);
        Assert.Contains("\"port\": 9000", listed);
        // The listing holds only the signed-in account's app, so apps with the same name stay
        // apart per account.
        Assert.DoesNotContain("\"port\": 9001", listed);
        Assert.Contains("\"applicationName\": \"disk-app\"", signIn.Welravo("webapps", "get", "--name", "disk-app", "--leaderUrl", disk.Url));
        Assert.Contains("does not exist", signIn.Welravo("webapps", "get", "--name", "no-app", "--leaderUrl", disk.Url));
        Directory.Delete(folder, true);
    }
}
