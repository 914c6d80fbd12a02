// Starts what the tests need, as a user would: the Cosmos DB stand-in (once), leader stand-ins that each
// sign in a new user of their own, and the welravo CLI and its workers as child processes.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Welravo.Shared.Utilities;
using Xunit;

namespace Welravo.Tests;

[CollectionDefinition("stand-ins")]
public class StandInsCollection : ICollectionFixture<CosmosDBStandIn>
{
}

public sealed class CosmosDBStandIn : IDisposable
{
    private readonly Child _server;

    public CosmosDBStandIn()
    {
        // A server already listening on 8081 is reused and _server stays null, so Dispose stops
        // only a server this fixture started.
        if (!Child.IsListening(8081))
        {
            _server = Child.Start("node", Path.Combine(Child.Root, "stubs/cosmosdb/node_modules/.bin/cosmosdb-server"), "-p", "8081", "--host", "127.0.0.1", "--no-ssl");
            _server.WaitUntilListening(8081);
        }
    }

    public void Dispose() => _server?.Dispose();
}

public sealed class Leader : IDisposable
{
    private readonly Child _leader;
    private readonly string _cli;

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so every Leader signs in a different
    /// e-mail.
    /// </summary>
    public string Email { get; } = $"user-{Guid.NewGuid():N}@example.com";
    public string AccountId => WelravoFunctions.ConvertEmailToAccountId(Email);
    public string Url { get; }

    public Leader(params string[] settings)
    {
        var port = Child.FreePort();
        Url = $"http://localhost:{port}";
        // The caller's settings are spread after the fixed ones, so arguments such as "--Store
        // Disk" reach the leader's configuration.
        _leader = Child.Start("dotnet", [Path.Combine(Child.BuildOf("stubs/Leader"), "Leader.dll"), "--Urls", Url, "--SignIn:Email", Email, .. settings]);
        _leader.WaitUntilListening(port);

        // a copy of the CLI whose settings point at this leader
        _cli = Directory.CreateTempSubdirectory("welravo-cli").FullName;
        var build = Child.BuildOf("Welravo.CLI");
        foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(_cli, Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // Every occurrence of the default address is replaced, including the "/oauth" URLs;
        // SignInAt later matches "{Url}/oauth", so it only works on settings this constructor has
        // already rewritten.
        ReplaceInSettings("http://localhost:5080", Url);
    }

    /// <summary>Points this leader's copy of the CLI at another sign-in service.</summary>
    public void SignInAt(string url) => ReplaceInSettings($"{Url}/oauth", $"{url}/oauth");

    public Child Start(params string[] args) => Child.Start("dotnet", [Path.Combine(_cli, "welravo.dll"), .. args]);

    public string Welravo(params string[] args)
    {
        using var cli = Start(args);
        return cli.WaitForExit();
    }

    /// <summary>
    /// Yields the first captured key, or an empty string when the output has no apiKey line.
    /// </summary>
    public string CreateAccount() => Regex.Match(Welravo("account", "create"), "\"apiKey\": \"(.+)\"").Groups[1].Value;

    private void ReplaceInSettings(string oldValue, string newValue)
    {
        var appsettings = Path.Combine(_cli, "appsettings.json");
        // A plain text replace, so a value is matched wherever it appears in the file, whatever
        // the JSON structure.
        File.WriteAllText(appsettings, File.ReadAllText(appsettings).Replace(oldValue, newValue));
    }

    public void Dispose()
    {
        _leader.Dispose();
        // The leader is stopped before its CLI copy is deleted.
        Directory.Delete(_cli, true);
    }
}

public sealed class Child : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
    private readonly StringBuilder _output = new();

    public static string Root { get; } = FindRoot(AppContext.BaseDirectory);
    public Process Process { get; } = new();
    /// <summary>
    /// Output events arrive on other threads, so reads and appends share the lock on _output.
    /// </summary>
    public string Output { get { lock (_output) return _output.ToString(); } }

    public static Child Start(string fileName, params string[] args)
    {
        var child = new Child();
        // Arguments go in as a list and are quoted one by one; the working directory is the temp
        // folder, so the child does not run from the repository.
        child.Process.StartInfo = new ProcessStartInfo(fileName, args)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetTempPath()
        };
        // Each redirected line from standard output and standard error lands in the same buffer in
        // arrival order.
        child.Process.OutputDataReceived += (_, line) => child.Append(line.Data);
        child.Process.ErrorDataReceived += (_, line) => child.Append(line.Data);
        child.Process.Start();
        child.Process.BeginOutputReadLine();
        child.Process.BeginErrorReadLine();
        return child;
    }

    /// <summary>The build folder of a project, in this test build's configuration.</summary>
    public static string BuildOf(string projectFolder)
    {
        // For a base directory such as ".../bin/Debug/net10.0/", trimming the last '/' and taking
        // the parent yields "Debug".
        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name;
        return Path.Combine(Root, projectFolder, "bin", configuration, "net10.0");
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system pick a free port, which is released again when the
        // listener is disposed.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public static bool IsListening(int port)
    {
        using var client = new TcpClient();
        try
        {
            // A completed connection means something is listening; a refused one throws
            // SocketException and gives false.
            client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void WaitUntilListening(int port) => WaitFor(() => IsListening(port), $"port {port}");

    public void WaitForOutput(string text) => WaitFor(() => Output.Contains(text), text);

    public string WaitForExit()
    {
        // Waits at most 60 seconds, then fails with whatever the process has printed so far.
        if (!Process.WaitForExit(Patience))
        {
            throw new TimeoutException($"{Process.StartInfo.FileName} did not end:\n{Output}");
        }
        // The parameterless wait also waits for the redirected streams to finish, so Output holds
        // every line.
        Process.WaitForExit();
        return Output;
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            // Kill(true) also ends the process's children, such as a leader's own processes.
            Process.Kill(true);
        }
        Process.Dispose();
    }

    private void WaitFor(Func<bool> condition, string what)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!condition())
        {
            // A process that has exited can no longer meet the condition, so the wait stops early
            // and reports its output.
            if (Process.HasExited || stopwatch.Elapsed > Patience)
            {
                throw new TimeoutException($"Waited in vain for {what}:\n{Output}");
            }
            Thread.Sleep(100);
        }
    }

    private void Append(string line)
    {
        lock (_output)
        {
            _output.AppendLine(line);
        }
    }

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "Welravo.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
}
