// Stand-in for the Welravo leader service, which cannot be had here. It hosts Welravo.Shared's own
// managers and stores and serves the HTTP contract of shared/DESIGN.md: the management and worker routes
// under /v1 and the public route /webapps/{handle}/{**path}. Two more routes stand in for the sign-in
// service (OAuth device authorization flow): every device code is approved at once as the user SignIn:Email.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using Seven.Common.Models.Services;
using Welravo.Shared;
using Welravo.Shared.Contracts;
using Welravo.Shared.Contracts.Shorthand;
using Welravo.Shared.DB;
using Welravo.Shared.Logic;
using Welravo.Shared.Logic.Apps;
using Welravo.Shared.Models;
using Welravo.Shared.Models.RequestQueue.API;
using Welravo.Shared.Utilities;

// LINQ queries against the Cosmos DB stand-in need this in the process that runs the SDK.
Environment.SetEnvironmentVariable("AZURE_COSMOS_OPTIMISTIC_DIRECT_EXECUTION_ENABLED", "true");

var app = WebApplication.CreateBuilder(new WebApplicationOptions() { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var config = app.Configuration;

var cosmosClient = new CosmosClient(config["Cosmos:Endpoint"], config["Cosmos:Key"], new CosmosClientOptions()
{
    ConnectionMode = ConnectionMode.Gateway,
    LimitToEndpoint = true,
    CustomHandlers = { new PointReadHandler() }
});
var databaseName = config["Cosmos:Database"];
Database database = await cosmosClient.CreateDatabaseIfNotExistsAsync(databaseName);
foreach (var container in new[] { "accounts", "webapps", "shorthands" })
{
    await database.CreateContainerIfNotExistsAsync(container, "/partitionKey");
}

IAccountStore accountStore = new CosmosDBAccountStore(cosmosClient, databaseName, "accounts", app.Logger);
IAppsStore<WebApplicationDetail> webAppsStore = new CosmosDBWebAppsStore(cosmosClient, databaseName, "webapps", app.Logger);
if (config["Store"] == "Disk")
{
    accountStore = new DiskBasedAccountStore(Directory.CreateDirectory(config["Disk:Accounts"]).FullName);
    webAppsStore = new DiskBasedApplicationStore<WebApplicationDetail>(Directory.CreateDirectory(config["Disk:WebApps"]).FullName);
}

IAccountManager accountManager = new AccountManager(accountStore);
IWebAppsManager webAppsManager = new WebAppsManager(webAppsStore);
IAppShorthandManager shorthandManager = new AppShorthandManager(new CosmosDBAppShorthandStore(cosmosClient, databaseName, "shorthands", app.Logger));
IWorkerTracker workerTracker = new InMemoryWorkerTracker(config);

// requests queued for each account's app, the callers waiting for their responses, and the device codes handed out
var queues = new ConcurrentDictionary<string, ConcurrentQueue<QueueableAPIRequest>>();
var callers = new ConcurrentDictionary<string, TaskCompletionSource<QueueableAPIResponse>>();
var deviceCodes = new ConcurrentDictionary<string, string>();
var hopByHopHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Connection", "Content-Length", "Keep-Alive", "Transfer-Encoding" };

app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (Exception ex)
    {
        var statusCode = ex switch
        {
            UnauthorizedAccessException => 401,
            ArgumentException => 400,
            CosmosException cosmosException => (int)cosmosException.StatusCode,
            FileNotFoundException => 404,
            _ => 500
        };
        await WriteErrorAsync(context, statusCode, ex.Message);
    }
});

#region Sign-in service stand-in
// The scope in the form is ignored, and the advertised expires_in of 600 seconds is never
// enforced, so a code stays valid until it is redeemed. A real device authorization server rejects
// a code once it has expired.
app.MapPost("/oauth/device/code", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    var deviceCode = Guid.NewGuid().ToString("N");
    deviceCodes[deviceCode] = form["client_id"];
    return Results.Json(new
    {
        device_code = deviceCode,
        user_code = deviceCode.Substring(0, 8).ToUpperInvariant(),
        verification_url = $"{context.Request.Scheme}://{context.Request.Host}/oauth/device",
        interval = 1,
        expires_in = 600
    });
});

// This page only shows text: no user code is entered or checked, whereas a real verification page
// has the user enter user_code and approve.
app.MapGet("/oauth/device", () => $"Every device code is approved as {config["SignIn:Email"]}.");

app.MapPost("/oauth/token", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    // A code is redeemed on the first poll, so the client never sees authorization_pending or
    // slow_down here. A real server keeps returning those until the user approves. A second poll
    // with the same code gets invalid_grant.
    if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:device_code" ||
        !deviceCodes.TryRemove(form["device_code"].ToString(), out var clientId) || clientId != form["client_id"])
    {
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    }

    // The token has no signing credentials and carries only the email claim besides issuer,
    // audience and expiry. An OpenID Connect provider signs its id tokens and adds claims such as
    // sub and iat.
    var idToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
        issuer: $"{context.Request.Scheme}://{context.Request.Host}", audience: clientId,
        claims: new[] { new Claim("email", config["SignIn:Email"]) }, expires: DateTime.UtcNow.AddHours(1)));
    return Results.Json(new { access_token = idToken, id_token = idToken, token_type = "Bearer", expires_in = 3600 });
});
#endregion

#region Management routes: the signed-in user must own the account
var accounts = app.MapGroup("/v1/accounts");

accounts.MapPost("", async (HttpContext context) =>
{
    var request = await ReadAsync<CreateAccountRequest>(context.Request);
    Authorize(context, request.Id);
    return Json(new AccountResponse(await accountManager.CreateAccountAsync(request, context.TraceIdentifier)));
});

accounts.MapGet("/{accountId}", async (HttpContext context, string accountId) =>
{
    Authorize(context, accountId);
    return Json(new AccountResponse(await accountManager.GetAccountByIdAsync(accountId, context.TraceIdentifier)));
});

accounts.MapGet("/{accountId}/workers", async (HttpContext context, string accountId) =>
{
    Authorize(context, accountId);
    return Json(await workerTracker.GetActiveWorkersAsync(accountId));
});

accounts.MapGet("/{accountId}/shorthands", async (HttpContext context, string accountId) =>
{
    Authorize(context, accountId);
    return Json(await shorthandManager.GetAppShorthandsForAccountAsync(accountId, context.TraceIdentifier));
});

accounts.MapGet("/{accountId}/webapps", async (HttpContext context, string accountId) =>
{
    Authorize(context, accountId);
    var webApps = await webAppsManager.GetWebAppsAsync(accountId, context.TraceIdentifier);
    return Json(webApps.Select(webApp => new WebAppDetailResponse(webApp)));
});

accounts.MapPost("/{accountId}/webapps/{appName}", async (HttpContext context, string accountId, string appName) =>
{
    Authorize(context, accountId);
    var request = await ReadAsync<WebAppCreationRequest>(context.Request);
    request.AccountId = accountId;
    request.ApplicationName = appName;
    request.Validate();
    return Json(new WebAppDetailResponse(await webAppsManager.CreateWebAppAsync(request, context.TraceIdentifier)));
});

accounts.MapGet("/{accountId}/webapps/{appName}", async (HttpContext context, string accountId, string appName) =>
{
    Authorize(context, accountId);
    return Json(new WebAppDetailResponse(await webAppsManager.GetWebAppAsync(accountId, appName, context.TraceIdentifier)));
});

accounts.MapGet("/{accountId}/webapps/{appName}/shorthands", async (HttpContext context, string accountId, string appName) =>
{
    Authorize(context, accountId);
    return Json(await shorthandManager.GetAppShorthandsForAppAsync(accountId, appName, context.TraceIdentifier));
});

accounts.MapPost("/{accountId}/webapps/{appName}/shorthands/{handle}", async (HttpContext context, string accountId, string appName, string handle) =>
{
    Authorize(context, accountId);
    await webAppsManager.GetWebAppAsync(accountId, appName, context.TraceIdentifier);
    return Json(await shorthandManager.CreateAppShorthandAsync(handle, accountId, appName, context.TraceIdentifier));
});

accounts.MapGet("/{accountId}/webapps/{appName}/shorthands/{handle}", async (HttpContext context, string accountId, string appName, string handle) =>
{
    Authorize(context, accountId);
    return Json(await GetOwnShorthandAsync(context, accountId, appName, handle));
});

accounts.MapDelete("/{accountId}/webapps/{appName}/shorthands/{handle}", async (HttpContext context, string accountId, string appName, string handle) =>
{
    Authorize(context, accountId);
    await GetOwnShorthandAsync(context, accountId, appName, handle);
    await shorthandManager.DeleteAppShorthandAsync(handle, context.TraceIdentifier);
    return Results.NoContent();
});
#endregion

#region Worker routes: the worker must send the account's api key
accounts.MapPost("/{accountId}/workers/heartbeat", async (HttpContext context, string accountId) =>
{
    await AuthorizeWorkerAsync(context, accountId);
    return Json(await workerTracker.RecordHeartbeatAsync(accountId, await ReadAsync<WorkerInfo>(context.Request)));
});

accounts.MapPost("/{accountId}/webapps/{appName}/requests/pick", async (HttpContext context, string accountId, string appName) =>
{
    await AuthorizeWorkerAsync(context, accountId);
    var pickRequest = await ReadAsync<PickRequest>(context.Request);
    var batch = new BatchOfQueueableAPIRequests() { TraceId = context.TraceIdentifier, DeviceId = pickRequest.DeviceId };
    var queue = QueueOf(accountId, appName);
    while (queue.TryDequeue(out var request))
    {
        batch.RequestsToProcess.Add(request);
    }
    return Json(batch);
});

accounts.MapPost("/{accountId}/webapps/{appName}/requests/{requestId}/response", async (HttpContext context, string accountId, string appName, string requestId) =>
{
    await AuthorizeWorkerAsync(context, accountId);
    var response = await ReadAsync<QueueableAPIResponse>(context.Request);
    if (callers.TryRemove($"{accountId}/{appName}/{requestId}", out var caller))
    {
        caller.TrySetResult(response);
    }
    return Results.NoContent();
});
#endregion

#region Public traffic, standing in for https://{handle}.webapps.example
app.Map("/webapps/{handle}/{**path}", async (HttpContext context, string handle, string path) =>
{
    var shorthand = await shorthandManager.GetAppShorthandAsync(handle, context.TraceIdentifier);
    var webApp = await webAppsManager.GetWebAppAsync(shorthand.AccountId, shorthand.AppName, context.TraceIdentifier);
    var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    var request = new QueueableAPIRequest()
    {
        AccountId = shorthand.AccountId,
        AppName = shorthand.AppName,
        HttpMethod = new HttpMethod(context.Request.Method),
        RequestBody = body.Length == 0 ? null : body,
        ContentType = context.Request.ContentType?.Split(';')[0],
        // the worker sets the content type itself, from ContentType, and the host from the app's port
        Headers = context.Request.Headers.Where(header => header.Key != "Content-Type" && header.Key != "Host").ToDictionary(header => header.Key, header => header.Value.ToString()),
        Path = string.Join("/", new[] { webApp.PathPrefix?.Trim('/'), path }.Where(part => !string.IsNullOrEmpty(part))) + context.Request.QueryString,
        Port = webApp.Port,
        Protocol = webApp.Protocol.ToString()
    };

    var key = $"{request.AccountId}/{request.AppName}/{request.RequestId}";
    var caller = callers[key] = new TaskCompletionSource<QueueableAPIResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
    QueueOf(request.AccountId, request.AppName).Enqueue(request);
    if (await Task.WhenAny(caller.Task, Task.Delay(TimeSpan.FromSeconds(30))) != caller.Task)
    {
        callers.TryRemove(key, out _);
        await WriteErrorAsync(context, 504, $"No worker of web app {request.AppName} answered within 30 seconds.");
        return;
    }

    var response = await caller.Task;
    context.Response.StatusCode = response.StatusCode;
    foreach (var header in (response.Headers ?? new()).Concat(response.ContentHeaders ?? new()).Where(header => !hopByHopHeaders.Contains(header.Key)))
    {
        context.Response.Headers[header.Key] = header.Value;
    }
    await context.Response.WriteAsync(response.ResponseBody ?? "");
});
#endregion

app.Run();

static async Task<T> ReadAsync<T>(HttpRequest request)
{
    return JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync());
}

static IResult Json(object value)
{
    return Results.Content(JsonConvert.SerializeObject(value), "application/json");
}

static Task WriteErrorAsync(HttpContext context, int statusCode, string message)
{
    context.Response.StatusCode = statusCode;
    context.Response.ContentType = "application/json";
    return context.Response.WriteAsync(JsonConvert.SerializeObject(new ErrorResponse() { StatusCode = statusCode, Message = message }));
}

static void Authorize(HttpContext context, string accountId)
{
    string email = null;
    try
    {
        email = WelravoFunctions.GetEmailFromIdToken(context.Request.Headers.Authorization.ToString().Substring("Bearer ".Length));
    }
    catch (Exception)
    {
    }

    if (email == null || WelravoFunctions.ConvertEmailToAccountId(email) != accountId)
    {
        throw new UnauthorizedAccessException("Sign in as the owner of this account.");
    }
}

ConcurrentQueue<QueueableAPIRequest> QueueOf(string accountId, string appName)
{
    return queues.GetOrAdd($"{accountId}/{appName}", _ => new ConcurrentQueue<QueueableAPIRequest>());
}

async Task AuthorizeWorkerAsync(HttpContext context, string accountId)
{
    var account = await accountManager.GetAccountByIdAsync(accountId, context.TraceIdentifier);
    if (context.Request.Headers.Authorization.ToString() != $"apiKey {account.ApiKey}")
    {
        throw new UnauthorizedAccessException("The api key is not the account's.");
    }
}

async Task<ApplicationShorthandResponse> GetOwnShorthandAsync(HttpContext context, string accountId, string appName, string handle)
{
    var shorthand = await shorthandManager.GetAppShorthandAsync(handle, context.TraceIdentifier);
    if (shorthand.AccountId != accountId || shorthand.AppName != appName)
    {
        throw new FileNotFoundException($"Web app {appName} has no handle {handle}.");
    }
    return shorthand;
}

/// <summary>
/// The Cosmos DB stand-in answers a point read of a missing document with 500 unless this header is set (then 404).
/// </summary>
class PointReadHandler : RequestHandler
{
    public override Task<ResponseMessage> SendAsync(RequestMessage request, CancellationToken cancellationToken)
    {
        if (request.Method == HttpMethod.Get && Regex.IsMatch(request.RequestUri.OriginalString, "/docs/[^/]+$"))
        {
            request.Headers.Set("x-ms-documentdb-query-enablecrosspartition", "True");
        }
        return base.SendAsync(request, cancellationToken);
    }
}
