using System.Text.RegularExpressions;
using IdeHost;

namespace IdeHost.Tests;

/// <summary>
/// Starts the IDE once (its state is static, as in the program) on the shipped Plugins folder plus
/// a folder of test bundles: a tampered copy of MemoryInfo's metadata, and startup lists that
/// exercise the loaders' rules.
/// </summary>
public sealed class StartedIde : IDisposable
{
    public readonly StringWriter Output = new();
    /// <summary>What the start wrote.</summary>
    public readonly string StartOutput;
    public readonly Ide Ide;
    private readonly string m_testBundles = Directory.CreateTempSubdirectory("idehost-tests").FullName;
    /// <summary>The IDE's user folder (preferences, layouts), also its system folder (the log), and the projects the tests make.</summary>
    public readonly string UserFolder = Directory.CreateTempSubdirectory("idehost-user").FullName;
    private readonly TextWriter m_console = Console.Out;
    /// <summary>The maker's web services (the stand-in) the IDE is pointed at, serving StartPageContent.</summary>
    public WebServices.WebServer WebServices { get; private set; }
    public readonly string WebContent = Directory.CreateTempSubdirectory("idehost-web").FullName;
    private readonly int m_webPort = FreePort();

    public StartedIde()
    {
        var shipped = Path.Combine(AppContext.BaseDirectory, "Plugins");

        // Changed after signing: must be refused.
        var tampered = File.ReadAllText(Path.Combine(shipped, "MemoryInfo", "MemoryInfo.gmplugin"))
            .Replace("Shows the memory", "Shows no memory");
        Write("Tampered/MemoryInfo.gmplugin", tampered, sign: false);

        Write("OrderA.gmplugin", Hotkeys("OrderA", "order_a", "order_b"));
        Write("OrderB.gmplugin", Hotkeys("OrderB", "order_b", null));
        Write("OrderStartup.gmplugin", Startup("OrderStartup", "OrderA", "OrderB"));
        Write("Lonely.gmplugin", Hotkeys("Lonely", "lonely", "ghost"));
        Write("LonelyStartup.gmplugin", Startup("LonelyStartup", "Lonely"));
        // MemoryInfo's assembly under another plugin_name.
        var dll = Path.Combine(shipped, "MemoryInfo", "SolbeTec.Plugins.MemoryInfo.dll").Replace("\\", "/");
        Write("Mismatch.gmplugin", $$"""
            { "name": "Mismatch", "bundle_version": "1.0.0", "author": "tests", "plugins": [
              { "plugin_name": "NotMemoryInfo", "plugin_version": "1.0.0", "type": "system", "plugin_data": {},
                "required_assemblies": [ { "assembly_name": "SolbeTec.Plugins.MemoryInfo", "version": "1.0.0", "path": "{{dll}}" } ] } ] }
            """);
        Write("MismatchStartup.gmplugin", Startup("MismatchStartup", "Mismatch"));

        // A skin folder and visual action libraries, each shipped by a bundle beside it.
        Write("Skins/Light/layout.json", "{}", sign: false);
        Write("Skins/Skins.gmplugin", Bundle("Skins", "gui", """{ "skins": [ "Light" ] }"""));
        Write("Libs/common.json", """{ "name": "Lib", "sections": [ { "name": "Common", "actions": [ { "name": "Function" }, { "name": "Return" } ] } ] }""", sign: false);
        Write("Libs/shader.json", """{ "name": "ShaderLib", "mode": "SHADER", "sections": [ { "name": "Maths", "actions": [ { "name": "Mix" } ] } ] }""", sign: false);
        Write("Libs/Libs.gmplugin", Bundle("Libs", "gmlvisuallib", """{ "libs": [ "common.json", "shader.json" ] }"""));
        Write("BadSkin.gmplugin", Bundle("BadSkin", "gui", """{ "skins": [ "NoSuchSkin" ] }"""));
        Write("ContentStartup.gmplugin", Startup("ContentStartup", "Skins", "Libs"));
        Write("BadSkinStartup.gmplugin", Startup("BadSkinStartup", "BadSkin"));

        // The user's projects folder (its Templates folder the start page lists), the web services with their content.
        File.WriteAllText(Path.Combine(UserFolder, "local_settings.json"),
            new System.Text.Json.Nodes.JsonObject { ["machine.General Settings.Paths.IDE.MyProjectsFolder"] = Path.Combine(UserFolder, "Projects"),
                // The user has turned the code editor on (its preference; off by default).
                ["cloud.Code Editor 2.Enabled"] = true }.ToJsonString());
        StartPageContent.Write(WebContent);
        StartWebServices();

        Console.SetOut(Output);
        Ide = new Ide(Output) { UserFolder = UserFolder, SystemFolder = UserFolder, WebServices = WebServices.Root };
        AsTheProgram(() => Ide.Start(shipped, m_testBundles));
        StartOutput = Output.ToString();
    }

    private static string Hotkeys(string bundle, string plugin, string? dependsOn) => $$"""
        { "name": "{{bundle}}", "bundle_version": "1.0.0", "author": "tests", "plugins": [
          { "plugin_name": "{{plugin}}", "plugin_version": "1.0.0", "type": "hotkey", "plugin_data": { "files": [] },
            "dependencies": [ {{(dependsOn is null ? "" : $$"""{ "dependency_name": "{{dependsOn}}", "version": ">=1.0.0" }""")}} ] } ] }
        """;

    private static string Bundle(string bundle, string type, string data) => $$"""
        { "name": "{{bundle}}", "bundle_version": "1.0.0", "author": "tests", "plugins": [
          { "plugin_name": "{{bundle}}", "plugin_version": "1.0.0", "type": "{{type}}", "plugin_data": {{data}} } ] }
        """;

    private static string Startup(string bundle, params string[] names) => $$"""
        { "name": "{{bundle}}", "bundle_version": "1.0.0", "author": "tests", "plugins": [
          { "plugin_name": "{{bundle}}", "plugin_version": "1.0.0", "type": "startup",
            "plugin_data": [ {{string.Join(", ", names.Select(n => $"\"{n}\""))}} ] } ] }
        """;

    private void Write(string relativePath, string json, bool sign = true)
    {
        var path = Path.Combine(m_testBundles, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, json);
        if (sign)
            BundleSigning.SignFile(path);
    }

    public void StartWebServices()
    {
        WebServices = global::WebServices.Program.Create(m_webPort, WebContent);
        WebServices.Start();
    }

    public void StopWebServices() => WebServices.Dispose();

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public string Run(string line)
    {
        Output.GetStringBuilder().Clear();
        AsTheProgram(() => Ide.RunLine(line));
        // The language server's stderr lines reach the output panel from its own process at any time, not from the line.
        return Regex.Replace(Output.ToString(), @"^SERVER :: .*\r?\n?", "", RegexOptions.Multiline);
    }

    /// <summary>
    /// Runs the IDE's work with no synchronization context, as the program runs it: what the work leaves going (an async
    /// handler waiting for the language server, a download) is not the test's own, which xunit would wait for at its end.
    /// </summary>
    private static void AsTheProgram(Action _work)
    {
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try { _work(); }
        finally { SynchronizationContext.SetSynchronizationContext(context); }
    }

    public void Dispose()
    {
        Console.SetOut(m_console);
        WebServices.Dispose();
        Directory.Delete(WebContent, true);
        Directory.Delete(m_testBundles, true);
        Directory.Delete(UserFolder, true);
    }
}

[CollectionDefinition("started IDE", DisableParallelization = true)]
public class StartedIdeCollection : ICollectionFixture<StartedIde> { }

[Collection("started IDE")]
public class IdeStartTests(StartedIde ide)
{
    private readonly string m_startOutput = ide.StartOutput;

    [Fact]
    public void StartLoadsTheShippedBundlesAndMemoryInfoShowsTheMemoryInUse()
    {
        foreach (var bundle in new[] { "StartupPluginLoader", "SystemAndResourceEditorPluginLoader", "LanguagePluginLoader", "HotkeyPluginLoader", "LayoutPluginLoader", "GMLVisualLibPluginLoader", "Startup", "MemoryInfo", "WorkspaceChainHotkeys" })
            Assert.Contains($"Loaded bundle {bundle} 1.0.0", m_startOutput);

        var output = ide.Run("run_memory_info");

        var total = Regex.Match(output, @"Total memory in use: ([\d,]+) bytes");
        var resident = Regex.Match(output, @"Private memory size: ([\d,]+) bytes");
        Assert.True(total.Success && resident.Success, output);
        Assert.True(long.Parse(total.Groups[1].Value.Replace(",", "")) > 0);
        Assert.True(long.Parse(resident.Groups[1].Value.Replace(",", "")) > 0);
    }

    [Fact]
    public void TamperedMetadataIsRefused()
    {
        Assert.Matches(@"Error: .*Tampered.MemoryInfo\.gmplugin' was invalid - Bundle has a bad signature", m_startOutput);
        Assert.DoesNotContain(CorePlugins.CorePlugins.Bundles, b => b.MetadataPath.Contains("Tampered"));
    }

    [Fact]
    public void UnknownCommandIsReported()
    {
        Assert.Equal("Unknown command: no_such_command", ide.Run("no_such_command \"an arg\"").Trim());
    }

    [Fact]
    public void StartupLoadsDependenciesFirst()
    {
        var b = m_startOutput.IndexOf("Loaded bundle OrderB ");
        var a = m_startOutput.IndexOf("Loaded bundle OrderA ");
        Assert.True(b >= 0 && a > b, m_startOutput);
        Assert.Contains("Loaded bundle OrderStartup ", m_startOutput);
    }

    [Fact]
    public void SkinsAndActionLibrariesReachTheShellAndTheVisualEditors()
    {
        Assert.Matches(@"(?m)^Light: .*Skins.Light\s*$", ide.Run(":skins"));
        // The libraries are handed to the DnD manager once the IDE has loaded (after the one the visual editor ships).
        Assert.Equal("NORMAL GML: GML.Common.Execute Code, GML.Common.Assign Variable, GML.Common.Function Call, GML.Common.If Variable, GML.Common.Else, GML.Common.Return\n" +
            "NORMAL Lib: Lib.Common.Function, Lib.Common.Return\nSHADER ShaderLib: ShaderLib.Maths.Mix",
            ide.Run(":libraries").Trim().ReplaceLineEndings("\n"));
    }

    [Theory]
    [InlineData("BadSkin", "Plugin layout data file does not exist")]
    [InlineData("Lonely", "Could not find a plugin to satisfy the dependency ghost for plugin lonely")]
    [InlineData("Mismatch", "No IPlugin attributes were found for the name NotMemoryInfo")]
    public void StartupRefusesABundleItsLoaderCannotLoad(string bundle, string error)
    {
        Assert.Contains($"Error: {error}", m_startOutput);
        Assert.DoesNotContain($"Loaded bundle {bundle} ", m_startOutput);
        Assert.DoesNotContain($"Loaded bundle {bundle}Startup ", m_startOutput);
    }
}
