using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IdeHost.Tests;

/// <summary>
/// What the package manager's jobs need around the IDE: a local npm registry (the Verdaccio that tests/Gmpm.Tests
/// installs) on 127.0.0.1 with no uplinks, the web-services stand-in on 127.0.0.1 serving the registry config that
/// names it, and packages published to it with gmpm (019, beside the IDE's program): @acme/lib, @acme/tools (which
/// depends on @acme/lib), @acme/hello (a plugin package: a signed bundle), @acme/news (its updates notified) and
/// @acme/dinos (a prefab library).
/// Each IDE is the program itself (stubs/IdeHost's build), started as a process for a user of its own.
/// </summary>
public sealed class PackageRegistry : IDisposable
{
    public string Url { get; }
    public string ConfigUrl { get; }
    /// <summary>The web-services stand-in's address, the IDE's web services.</summary>
    public string ServicesRoot { get; }
    public string Dir { get; } = Directory.CreateTempSubdirectory("idehost-packages").FullName;
    public static readonly string RepoRoot = FindRepoRoot();
    /// <summary>The build configuration the tests run in (the folder above net10.0).</summary>
    private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)))!;
    public static readonly string HostDir = Path.Combine(RepoRoot, "stubs", "IdeHost", "bin", Configuration, "net10.0");
    private readonly Process m_registry;
    private readonly Process m_services;

    public PackageRegistry()
    {
        var registry = Path.Combine(RepoRoot, "tests", "Gmpm.Tests", "registry");
        var verdaccio = Path.Combine(registry, "node_modules", "verdaccio", "bin", "verdaccio");
        if (!File.Exists(verdaccio))
            Process.Start("bash", Path.Combine(registry, "..", "install.sh"))!.WaitForExit();

        var port = FreePort();
        Url = $"http://127.0.0.1:{port}/";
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
        m_registry = Start("node", Dir, null, verdaccio, "--config", Path.Combine(Dir, "config.yaml"), "--listen", $"127.0.0.1:{port}");
        using (var http = new HttpClient())
        {
            for (var until = DateTime.UtcNow.AddSeconds(60); !Ping(http, Url + "-/ping"); Thread.Sleep(250))
                if (DateTime.UtcNow > until || m_registry.HasExited)
                    throw new InvalidOperationException("Verdaccio did not start on " + Url);
        }

        var services = new StringBuilder();
        var servicesPort = FreePort();
        m_services = Start("dotnet", Dir, services, Path.Combine(RepoRoot, "stubs", "WebServices", "bin", Configuration, "net10.0", "WebServices.dll"),
            servicesPort.ToString(), "--registry=" + Url);
        for (var until = DateTime.UtcNow.AddSeconds(30); !services.ToString().Contains("Web services on "); Thread.Sleep(100))
            if (DateTime.UtcNow > until || m_services.HasExited)
                throw new InvalidOperationException("The web services did not start: " + services);
        ServicesRoot = $"http://127.0.0.1:{servicesPort}";
        ConfigUrl = ServicesRoot + "/packages/config.json";

        Publish("lib", """{ "name": "@acme/lib", "version": "1.0.0", "description": "A library", "gm": { "destination": "acme/lib" } }""", ("lib.gml", "lib"));
        Publish("tools", """{ "name": "@acme/tools", "version": "1.0.0", "description": "Tools", "dependencies": { "@acme/lib": "^1.0.0" }, "gm": { "destination": "acme/tools" } }""", ("tools.gml", "tools"));
        var bundle = Path.Combine(Dir, "packages", "hello", "Hello.gmplugin");
        Directory.CreateDirectory(Path.GetDirectoryName(bundle)!);
        File.WriteAllText(bundle, """
            { "name": "HelloPlugin", "bundle_version": "1.0.0", "bundle_description": "A plugin package", "author": "acme", "plugins": [
              { "plugin_name": "hello_keys", "plugin_version": "1.0.0", "type": "hotkey", "plugin_data": { "files": [] } } ] }
            """);
        BundleSigning.SignFile(bundle);
        Publish("hello", """{ "name": "@acme/hello", "version": "1.0.0", "description": "A plugin", "gm": { "destination": "plugins/hello" } }""");

        Publish("news", News("1.0.0"), ("news.gml", "1.0.0"));

        // A prefab library (com.dinos-1.0.0, made and exported as a prefab package by ProjectTool) holding obj_rex, in a package.
        var library = Path.Combine(Dir, "libraries", "com.dinos-1.0.0", "com.dinos-1.0.0.yyp");
        ProjectTool("PROJECT", "NEW", "NAME=com.dinos-1.0.0", "DESTINATION=" + library);
        var rex = Path.Combine(Path.GetDirectoryName(library)!, "objects", "obj_rex", "obj_rex.yy");
        Directory.CreateDirectory(Path.GetDirectoryName(rex)!);
        File.WriteAllText(rex, """{ "$GMObject": "", "%Name": "obj_rex", "name": "obj_rex", "eventList": [], "parent": { "name": "com.dinos-1.0.0", "path": "com.dinos-1.0.0.yyp" }, "parentObjectId": null, "spriteId": null, "resourceType": "GMObject", "resourceVersion": "2.0" }""");
        File.WriteAllText(library, File.ReadAllText(library).Replace("\"resources\": [],", "\"resources\": [ {\"id\":{\"name\":\"obj_rex\",\"path\":\"objects/obj_rex/obj_rex.yy\",},}, ],"));
        Directory.CreateDirectory(Path.Combine(Dir, "packages", "dinos"));
        ProjectTool("EXPORT", "SOURCE=" + library, "DESTINATION=" + Path.Combine(Dir, "packages", "dinos", "com.dinos-1.0.0.yymps"),
            "PACKAGETYPE=Prefab", "PACKAGEID=com.dinos", "PACKAGENAME=Dinos", "PACKAGEVERSION=1.0.0");
        Publish("dinos", """{ "name": "@acme/dinos", "version": "1.0.0", "keywords": [ "com.dinos" ], "files": [ "com.dinos-1.0.0.yymps" ], "gm": { "destination": "prefabs/dinos" } }""");
    }

    /// <summary>@acme/news at the version: a package whose updates are notified.</summary>
    public static string News(string _version) =>
        $$"""{ "name": "@acme/news", "version": "{{_version}}", "gm": { "destination": "acme/news", "notifyOfUpdates": true } }""";

    /// <summary>Runs ProjectTool (013's command-line tool, beside the IDE's program).</summary>
    public void ProjectTool(params string[] args)
    {
        var output = new StringBuilder();
        var tool = Start("dotnet", Dir, output, args.Prepend(Path.Combine(HostDir, "ProjectTool.dll")).ToArray());
        tool.WaitForExit();
        if (tool.ExitCode != 0)
            throw new InvalidOperationException("ProjectTool failed: " + output);
    }

    /// <summary>Publishes the package (its package.json and files) with gmpm, as its author.</summary>
    public void Publish(string folder, string packageJson, params (string Name, string Text)[] files)
    {
        var dir = Path.Combine(Dir, "packages", folder);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "package.json"), packageJson);
        foreach (var (name, text) in files)
            File.WriteAllText(Path.Combine(dir, name), text);
        var output = new StringBuilder();
        var gmpm = Start("dotnet", dir, output, Path.Combine(HostDir, "gmpm.dll"), "-p", Path.Combine(dir, "package.json"), "--reg=" + Url, "--username=author", "--password=secret1");
        gmpm.WaitForExit();
        if (gmpm.ExitCode != 0)
            throw new InvalidOperationException("Publishing " + folder + " failed: " + output);
    }

    /// <summary>Takes the version of the package published from the folder off the registry with gmpm, as its author.</summary>
    public void Unpublish(string folder, string version)
    {
        var dir = Path.Combine(Dir, "packages", folder);
        var output = new StringBuilder();
        var gmpm = Start("dotnet", dir, output, Path.Combine(HostDir, "gmpm.dll"), "-up", Path.Combine(dir, "package.json"), "--reg=" + Url, "--uv=" + version, "-f");
        gmpm.WaitForExit();
        if (gmpm.ExitCode != 0)
            throw new InvalidOperationException("Unpublishing " + folder + " failed: " + output);
    }

    /// <summary>A new user of the IDE (a home folder) whose preferences point the package manager at the registry config.</summary>
    public string NewUser()
    {
        var home = Directory.CreateTempSubdirectory("idehost-user").FullName;
        var ideFolder = Path.Combine(home, ".local", "share", "SolbeTec", "IDE");
        Directory.CreateDirectory(ideFolder);
        File.WriteAllText(Path.Combine(ideFolder, "local_settings.json"), $$"""{ "machine.PackageMan.RegistryConfigUrl": "{{ConfigUrl}}" }""");
        return home;
    }

    /// <summary>Starts the IDE for the user (working in the folder, default the user's).</summary>
    public IdeProcess StartIde(string home, string? workingDirectory = null) =>
        new IdeProcess(Start("dotnet", workingDirectory ?? home, null, [Path.Combine(HostDir, "IdeHost.dll")], home, input: true));

    private Process Start(string program, string workingDirectory, StringBuilder? output, params string[] args) =>
        Start(program, workingDirectory, output, args, null);

    private Process Start(string program, string workingDirectory, StringBuilder? output, string[] args, string? home, bool input = false)
    {
        var psi = new ProcessStartInfo(program) { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = input };
        foreach (var a in args)
            psi.ArgumentList.Add(a);
        // npm's own settings and cache stay in the test's folders: the author's login (the publishing token) in
        // one, each IDE user's in their home.
        psi.Environment.Remove("XDG_DATA_HOME");
        psi.Environment["NPM_CONFIG_CACHE"] = Path.Combine(Dir, "npm-cache");
        psi.Environment["NPM_CONFIG_UPDATE_NOTIFIER"] = "false";
        psi.Environment["NPM_CONFIG_USERCONFIG"] = Path.Combine(home ?? Dir, "npmrc");
        File.AppendAllText(psi.Environment["NPM_CONFIG_USERCONFIG"]!, "");
        if (home != null)
        {
            psi.Environment["HOME"] = home;
            // The maker's web services (the IDE's ${gm_io_api}...) are the stand-in started here.
            psi.Environment["IDEHOST_WEB_SERVICES"] = ServicesRoot;
        }
        var process = Process.Start(psi)!;
        if (input)
            return process;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output ?? new StringBuilder()) output?.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output ?? new StringBuilder()) output?.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private static bool Ping(HttpClient http, string url)
    {
        try { return http.GetAsync(url).Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    private static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    private static string FindRepoRoot()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "SolbeTec.sln")))
                return d.FullName;
        throw new DirectoryNotFoundException("SolbeTec.sln not found above " + AppContext.BaseDirectory);
    }

    public void Dispose()
    {
        foreach (var process in new[] { m_services, m_registry })
        {
            try { process.Kill(true); process.WaitForExit(); } catch (InvalidOperationException) { }
        }
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// An IDE program running, typed to as its user types: each line is followed by an unknown command whose report
/// tells that the line has been run.
/// </summary>
public sealed class IdeProcess : IDisposable
{
    private readonly Process m_process;
    private readonly StringBuilder m_output = new();
    private int m_marks;

    public IdeProcess(Process _process)
    {
        m_process = _process;
        m_process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (m_output) m_output.AppendLine(e.Data); };
        m_process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (m_output) m_output.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();
    }

    /// <summary>Everything the IDE wrote so far.</summary>
    public string Output { get { lock (m_output) return m_output.ToString(); } }

    /// <summary>Types the line and returns what the IDE wrote until it had run it.</summary>
    public string Run(string _line)
    {
        var from = Output.Length;
        var mark = $"__ran_{++m_marks}";
        m_process.StandardInput.WriteLine(_line);
        m_process.StandardInput.WriteLine(mark);
        for (var until = DateTime.UtcNow.AddSeconds(60); !Output.Contains("Unknown command: " + mark); Thread.Sleep(50))
            if (DateTime.UtcNow > until || m_process.HasExited)
                throw new InvalidOperationException($"The IDE did not run '{_line}':\n{Output[from..]}");
        var text = Output[from..];
        return text[..text.IndexOf("Unknown command: " + mark)];
    }

    /// <summary>Waits (as the user does, the IDE running) until what the line shows meets the condition; returns it.</summary>
    public string WaitFor(string _line, Func<string, bool> _condition, int _seconds = 90)
    {
        for (var until = DateTime.UtcNow.AddSeconds(_seconds); ; Run(":wait 0.5"))
        {
            var shown = Run(_line);
            if (_condition(shown))
                return shown;
            if (DateTime.UtcNow > until)
                throw new TimeoutException($"Waited in vain after '{_line}':\n{shown}\n--- the IDE wrote:\n{Output}");
        }
    }

    /// <summary>Leaves the IDE; returns all it wrote.</summary>
    public string Quit()
    {
        m_process.StandardInput.WriteLine(":quit");
        m_process.WaitForExit(60000);
        return Output;
    }

    public void Dispose()
    {
        try { if (!m_process.HasExited) m_process.Kill(true); } catch (InvalidOperationException) { }
        m_process.Dispose();
    }
}
