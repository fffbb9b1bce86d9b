/*
 * Starts one npm registry server for the Gmpm test class and stops it at the end. It finds the
 * tests folder by walking up from the build output and runs install.sh when the server script is
 * missing. It then picks a free loopback port, writes a config into a temp folder and starts node.
 * Finally it polls the ping endpoint until the server answers. npm's settings go through
 * process-wide environment variables, which is why test parallelization is off for the whole
 * assembly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gmpm.Tests;

/// <summary>
/// A Verdaccio registry (registry/, installed by install.sh) on 127.0.0.1 on a free port, with no
/// uplinks, its storage and users in a temp folder; npm's user config and cache are pointed there too.
/// Users are created by gmpm's own login (PUT -/user/org.couchdb.user:NAME).
/// </summary>
public sealed class RegistryFixture : IDisposable
{
    public string Url { get; }
    public string Dir { get; } = Directory.CreateTempSubdirectory("gmpm-reg").FullName;
    readonly Process server;

    public RegistryFixture()
    {
        string registry = Path.Combine(FindTestsDir(), "registry");
        string bin = Path.Combine(registry, "node_modules", "verdaccio", "bin", "verdaccio");
        if (!File.Exists(bin))
            Process.Start("bash", Path.Combine(registry, "..", "install.sh"))!.WaitForExit();

        // Port 0 lets the OS pick a free port; the listener closes right away so the server can
        // bind that port.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        Url = $"http://127.0.0.1:{port}/";

        // Anyone may read, only logged-in users may publish or unpublish, and with no uplinks the
        // only packages are those published here.
        File.WriteAllText(Path.Combine(Dir, "config.yaml"), """
            storage: ./storage
            auth:
              htpasswd:
                file: ./htpasswd
                max_users: 100
            uplinks: {}
            packages:
              '**':
                access: $all
                publish: $authenticated
                unpublish: $authenticated
            log: { type: stdout, format: pretty, level: warn }
            """);
        // An empty user config, so npm reads none of the settings of the user running the tests.
        File.WriteAllText(Path.Combine(Dir, "npmrc"), "");
        Environment.SetEnvironmentVariable("NPM_CONFIG_USERCONFIG", Path.Combine(Dir, "npmrc"));
        Environment.SetEnvironmentVariable("NPM_CONFIG_CACHE", Path.Combine(Dir, "npm-cache"));
        Environment.SetEnvironmentVariable("NPM_CONFIG_UPDATE_NOTIFIER", "false");

        // Output and error are redirected and read continuously by no-op handlers, so the server
        // never blocks on a full pipe and its log stays out of the test output.
        var psi = new ProcessStartInfo("node") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { bin, "--config", Path.Combine(Dir, "config.yaml"), "--listen", $"127.0.0.1:{port}" })
            psi.ArgumentList.Add(a);
        server = Process.Start(psi)!;
        server.OutputDataReceived += (_, _) => { };
        server.ErrorDataReceived += (_, _) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();

        using var http = new HttpClient();
        // Polls every 250 ms for up to 60 seconds, failing at once if node has exited.
        for (var until = DateTime.UtcNow.AddSeconds(60); !Ping(http); Thread.Sleep(250))
            if (DateTime.UtcNow > until || server.HasExited)
                throw new InvalidOperationException("Verdaccio did not start on " + Url);
    }

    bool Ping(HttpClient http)
    {
        // .Result wraps a refused connection in an AggregateException, which counts as not ready
        // yet.
        try { return http.GetAsync(Url + "-/ping").Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    static string FindTestsDir()
    {
        // Checks each folder from the build output up to the root for tests/Gmpm.Tests/install.sh.
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "tests", "Gmpm.Tests", "install.sh")))
                return Path.Combine(d.FullName, "tests", "Gmpm.Tests");
        throw new DirectoryNotFoundException("tests/Gmpm.Tests not found above " + AppContext.BaseDirectory);
    }

    public void Dispose()
    {
        // Kill(true) ends node and its child processes; an InvalidOperationException here is
        // ignored.
        try { server.Kill(true); server.WaitForExit(); } catch (InvalidOperationException) { }
        // Files that can't be deleted are left behind.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
