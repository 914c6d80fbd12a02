/*
 * Runs a worker process between the leader and a local HttpListener app, sends HTTP requests to
 * the leader's "/webapps/{handle}" route and checks that they reach the app and that its answers
 * come back. It also checks that the worker exits with code 1 on a wrong api key or past the
 * worker limit. ServeAsync answers every request with 201, an X-Local-Authorization header echoing
 * the request's Authorization, and a body made of method, raw URL, content type and body, so the
 * test sees exactly what arrived.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Xunit;

namespace Welravo.Tests;

[Collection("stand-ins")]
public class WorkerTests
{
    [Fact]
    public async Task WorkerStart_ServesTheLocalAppThroughTheLeader()
    {
        using var leader = new Leader();
        leader.CreateAccount();
        var port = Child.FreePort();
        var handle = $"h{Guid.NewGuid():N}"[..12];
        // With path prefix "/api/", a request to "/webapps/{handle}/items?page=2" reaches the app
        // as "/api/items?page=2".
        leader.Welravo("webapps", "create", "--name", "shop", "--port", port.ToString(), "--path-prefix", "/api/");
        leader.Welravo("webapps", "shorthand", "create", "--name", "shop", "--handle", handle);

        using var localApp = new HttpListener();
        localApp.Prefixes.Add($"http://localhost:{port}/");
        localApp.Start();
        // The serving loop runs in the background until the listener stops.
        _ = ServeAsync(localApp);

        using var worker = leader.Start("worker", "start", "--appName", "shop");
        worker.WaitForOutput("Worker connected!");
        Assert.Contains("\"appName\": \"shop\"", leader.Welravo("account", "getactiveworkers"));

        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "local-token");
        var got = await http.GetAsync($"{leader.Url}/webapps/{handle}/items?page=2");
        Assert.Equal(HttpStatusCode.Created, got.StatusCode);
        // The caller's Authorization header is passed on to the local app.
        Assert.Equal("Bearer local-token", got.Headers.GetValues("X-Local-Authorization").Single());
        // A GET has no content type and an empty body, so the echoed line ends in two spaces.
        Assert.Equal("GET /api/items?page=2  ", await got.Content.ReadAsStringAsync());

        var posted = await http.PostAsync($"{leader.Url}/webapps/{handle}/items", new StringContent("{\"name\":\"tea\"}", Encoding.UTF8, "application/json"));
        Assert.Equal("POST /api/items application/json; charset=utf-8 {\"name\":\"tea\"}", await posted.Content.ReadAsStringAsync());

        var unreadable = new StringContent("tea");
        unreadable.Headers.Remove("Content-Type");
        unreadable.Headers.TryAddWithoutValidation("Content-Type", "tea");
        var notSent = await http.PostAsync($"{leader.Url}/webapps/{handle}/items", unreadable);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, notSent.StatusCode);
        // A content type of "tea" cannot be parsed; the leader answers 503 and its body quotes the
        // value.
        Assert.Contains("'tea'", await notSent.Content.ReadAsStringAsync());

        localApp.Stop();
        var unavailable = await http.GetAsync($"{leader.Url}/webapps/{handle}/items");
        // Once the local app stops, the leader answers 503 with "Downstream service not
        // available".
        Assert.Equal(HttpStatusCode.ServiceUnavailable, unavailable.StatusCode);
        Assert.StartsWith("Downstream service not available", await unavailable.Content.ReadAsStringAsync());
    }

    [Fact]
    public void WorkerStart_EndsWithItsFailure_OnAWrongApiKey_AndPastTheWorkerLimit()
    {
        // The leader is started with a limit of one active worker per account.
        using var leader = new Leader("--Limits:WorkersPerAccount", "1");
        var apiKey = leader.CreateAccount();

        using var wrongKey = leader.Start("worker", "start", "--appName", "shop", "--apiKey", "not-the-key", "--email", leader.Email);
        Assert.Contains("The api key is not the account's.", wrongKey.WaitForExit());
        Assert.Equal(1, wrongKey.Process.ExitCode);

        using var first = leader.Start("worker", "start", "--appName", "shop", "--apiKey", apiKey, "--email", leader.Email);
        first.WaitForOutput("Worker connected!");
        using var second = leader.Start("worker", "start", "--appName", "shop", "--apiKey", apiKey, "--email", leader.Email);
        // The first worker is still connected, so the second one is over the limit and ends with
        // the leader's message.
        Assert.Contains("Reached limit of active workers connected to account. Limit is 1", second.WaitForExit());
        Assert.Equal(1, second.Process.ExitCode);
    }

    private static async Task ServeAsync(HttpListener localApp)
    {
        while (localApp.IsListening)
        {
            var context = await localApp.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var answer = Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.RawUrl} {context.Request.ContentType} {body}");
            context.Response.StatusCode = 201;
            // Each response closes its connection instead of keeping it open for later requests.
            context.Response.KeepAlive = false;
            context.Response.AddHeader("X-Local-Authorization", context.Request.Headers["Authorization"] ?? "none");
            await context.Response.OutputStream.WriteAsync(answer);
            context.Response.Close();
        }
    }
}
