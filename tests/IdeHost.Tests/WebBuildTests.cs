using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The build plugin (004) on the web platforms, driven as a user would through the started IDE: a run for OperaGX is
/// served by the local web server at the port of the platform's webserver preference, and stop ends it.
/// </summary>
[Collection("started IDE")]
public class WebBuildTests(StartedIde ide)
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void AnOperaGXRunIsServedAtThePreferencePortAndStopEndsIt()
    {
        string yyp = BuildTests.NewProject("Served");
        string options = Path.Combine(Path.GetDirectoryName(yyp)!, "options", "operagx");
        Directory.CreateDirectory(options);
        File.WriteAllText(Path.Combine(options, "options_operagx.yy"), "{\n  \"name\": \"operagx\",\n  \"resourceType\": \"GMOperaGXOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        MacroExpansion.SetMacro("runtime_location", Path.Combine(AppContext.BaseDirectory, "Runtime"));
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
        Assert.Contains("Opened project", ide.Run($":open \"{yyp}\""));

        int port = FreePort();
        PreferencesManager.Set("machine.Platform Settings.operagx.default_webserver_port", port);
        try
        {
            PickPlatform("operagx");

            string run = ide.Run("run_program") + ide.Run(":wait \"GMWebServer: serving\" 60");
            Assert.Contains("Igor: OperaGX Run - project Served", run);
            Assert.Contains("GMWebServer: serving /", run);
            Assert.Contains($"at http://127.0.0.1:{port}/", run);

            using var http = new HttpClient();
            Assert.Contains("<title>Served</title>", http.GetStringAsync($"http://127.0.0.1:{port}/").Result);
            Assert.Contains("\"platform\": \"OperaGX\"", http.GetStringAsync($"http://127.0.0.1:{port}/Served.win").Result);

            string stop = ide.Run("stop_program");
            if (!stop.Contains("Run Program Complete"))
                stop += ide.Run(":wait \"Run Program Complete\" 30");
            Assert.Contains("SUCCESS: Run Program Complete", stop);
            Assert.ThrowsAny<HttpRequestException>(() => http.GetStringAsync($"http://127.0.0.1:{port}/").GetAwaiter().GetResult());
        }
        finally
        {
            PickPlatform("Linux");
        }
    }

    /// <summary>Picks the platform in the target selector (its popup opened and closed by its button).</summary>
    private void PickPlatform(string _platform)
    {
        string popup = ide.Run(":click target_select_button") + ide.Run(":windows");
        string platforms = Regex.Match(popup, @"#(\d+) ListBox : [^\n]*TargetSelection_Platform_operagx").Groups[1].Value;
        ide.Run($":select #{platforms} {_platform}");
        ide.Run(":click target_select_button");
    }
}
