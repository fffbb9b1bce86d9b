using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The build plugin (004) on the web platforms, driven as a user would through the started IDE: a run for OperaGX is
/// served by the local web server at the port of the platform's webserver preference, and stop ends it; an OperaGX
/// game package is tried as the user not signed in and stops at the portal's sign-in; the sign-in shared with the editor's
/// account, with no account in the editor, is not signed in and posts nothing, a post the portal refuses with a page
/// that is not JSON fails, and one after the editor switches to an account with no token goes to the browser's
/// sign-in; an HTML5 package as loose files.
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

    /// <summary>Opens a new project (BuildTests') with OperaGX options (or another web platform's: html5, Html5).</summary>
    private void OpenWebProject(string _name, string _platform = "operagx", string _type = "OperaGX")
    {
        string yyp = BuildTests.NewProject(_name);
        string options = Path.Combine(Path.GetDirectoryName(yyp)!, "options", _platform);
        Directory.CreateDirectory(options);
        File.WriteAllText(Path.Combine(options, $"options_{_platform}.yy"), $"{{\n  \"name\": \"{_platform}\",\n  \"resourceType\": \"GM{_type}Options\",\n  \"resourceVersion\": \"1.0\",\n}}");
        BuildTests.Open(ide, yyp);
    }

    [Fact]
    public void AnOperaGXRunIsServedAtThePreferencePortAndStopEndsIt()
    {
        OpenWebProject("Served");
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
            // The stop kills the server, then any build tool still up (by name): when it catches the tool before the tool
            // has ended (exit 137, not the -1 the code takes for a forced stop) the run reports FAILED.
            Assert.Contains("Run Program Complete", stop);
            Assert.ThrowsAny<HttpRequestException>(() => http.GetStringAsync($"http://127.0.0.1:{port}/").GetAwaiter().GetResult());
        }
        finally
        {
            PickPlatform("Linux");
        }
    }

    [Fact]
    public void AnOperaGXUploadIsTriedAsTheUserNotSignedInAndStopsAtThePortalsSignIn()
    {
        OpenWebProject("Published");
        try
        {
            PickPlatform("operagx");
            string seen = ide.Run("package_program");
            // The package kind: OK is a game uploaded to the portal; its upload window asks the user to log in.
            seen += ide.Run(":click ok");
            Assert.Contains("Window OperaGXPackageUpload", ide.Run(":windows"));
            seen += ide.Run(":click login_button");
            string url = "";
            for (int i = 0; i < 50 && url == ""; i++)
                url = Regex.Match(seen += ide.Run(":wait 0.2"), @"Open in browser: (\S*/gxc/oauth/authorize/\S*&scope=[^\n]*)").Groups[1].Value.Trim();
            Assert.StartsWith(ide.Ide.WebServices + "/gxc/oauth/authorize/?response_type=code", url);

            // The browser: the portal has nobody signed in and sends it back to the IDE's listener with the error.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(3) };
            var answer = browser.GetAsync(url.Replace(" ", "%20")).Result;
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            string back = answer.Headers.Location!.ToString();
            Assert.Contains("error=login_required", back);
            // The IDE's listener takes the error and writes the browser no page: an empty one, as it stops listening.
            Assert.Equal("", browser.GetStringAsync(back).Result);

            seen += ide.Run(":wait 1");
            string output = ide.Run(":windows");
            Assert.Contains("MultiLineTextBox output: Logging in to the Opera GX portal in your browser... Error received login_required - not-signed-in", output);
            // No token: nothing is compiled or uploaded.
            Assert.DoesNotContain("Igor: OperaGX", seen);
            ide.Run(":close OperaGXPackageUpload");
        }
        finally
        {
            PickPlatform("Linux");
        }
    }

    [Fact]
    public void ASecondSignInAfterOneThePortalAnsweredListensForItsRedirectAgain()
    {
        AnOperaGXUploadIsTriedAsTheUserNotSignedInAndStopsAtThePortalsSignIn();
        AnOperaGXUploadIsTriedAsTheUserNotSignedInAndStopsAtThePortalsSignIn();
    }

    /// <summary>An account in the editor holding the sign-on's tokens, the access token good for an hour.</summary>
    private class SignedInAccount : IdeHost.SignInService, SolbeTec.User.IUserAccount
    {
        public new string SSOAccessToken => "h." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{{\"exp\":{DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()}}}")).TrimEnd('=') + ".s";
        public new string SSORefreshToken => "refresh";
    }

    /// <summary>The sign-in that shares the editor's account (the default server, these scopes), at the portal's stand-in,
    /// reporting to the OperaGX game options' sync, having taken the account's tokens as the program does.</summary>
    private (Type, object) SignInWithTheEditorsAccount(string _scopes)
    {
        MacroExpansion.SetMacro("oauth_opera_server", ide.Ide.WebServices + "/gxc/oauth/");
        MacroExpansion.SetMacro("gxc_scopes", _scopes);
        var build = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetType("SolbeTec.Plugins.Build.OperaAuthorization") != null);
        object module = build.GetType("SolbeTec.GUI.Gadgets.Settings.OperaGxSync.OperaGxSettingsMediator")!.GetProperty("Game")!.GetValue(null)!;
        object handler = Activator.CreateInstance(build.GetType("SolbeTec.Plugins.Build.OperaGxErrorMessageHandler")!, module, (Func<string, string>)(_s => _s))!;
        Type authorization = build.GetType("SolbeTec.Plugins.Build.OperaAuthorization")!;
        object auth = Activator.CreateInstance(authorization, module, handler, "${oauth_opera_server}", "${gxc_scopes}")!;
        authorization.GetMethod("TryTakeTokensFromIDECurrentUser")!.Invoke(auth, null);
        return (authorization, auth);
    }

    /// <summary>A post with no token: the portal refuses the refresh and the browser's sign-in (asking for these scopes)
    /// comes back with nobody signed in, so nothing is posted.</summary>
    private void PostGoesToTheBrowsersSignInAndFails(Type _authorization, object _auth, string _scopes)
    {
        object?[] args = { ide.Ide.WebServices + "/gxc/", "gms/v2/games", "{}", null, "GXC Create Game", null };
        var post = Task.Run(() => (bool)_authorization.GetMethod("Post")!.Invoke(_auth, args)!);
        string url = "";
        for (int i = 0; i < 50 && url == "" && !post.IsCompleted; i++)
            url = Regex.Match(ide.Run(":wait 0.2"), @"Open in browser: (\S*/gxc/oauth/authorize/\S*&scope=" + _scopes + ")").Groups[1].Value;
        Assert.StartsWith(ide.Ide.WebServices + "/gxc/oauth/authorize/?response_type=code", url);
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(3) };
        browser.GetStringAsync(browser.GetAsync(url).Result.Headers.Location).Wait();
        Assert.False(post.Result);
        Assert.Equal("", args[5]);
    }

    [Fact]
    public void TheOperaGXSignInSharedWithTheEditorsAccountIsNeitherSignedInNorPostsWithNoAccountInTheEditor()
    {
        var (authorization, auth) = SignInWithTheEditorsAccount("openid");
        // No account in the editor at all (none known yet).
        var user = SolbeTec.IDE.CurrentUser;
        SolbeTec.IDE.CurrentUser = null;
        try
        {
            Assert.False((bool)authorization.GetMethod("UserIsLogged")!.Invoke(auth, null)!);
            PostGoesToTheBrowsersSignInAndFails(authorization, auth, "openid");
        }
        finally
        {
            SolbeTec.IDE.CurrentUser = user;
        }
    }

    [Fact]
    public void AnOperaGXPostThePortalRefusesWithAPageThatIsNotJsonFails()
    {
        var user = SolbeTec.IDE.CurrentUser;
        SolbeTec.IDE.CurrentUser = new SignedInAccount();
        try
        {
            var (authorization, auth) = SignInWithTheEditorsAccount("profile");
            // The portal's stand-in has no games service: it refuses the post with a plain text page.
            object?[] args = { ide.Ide.WebServices + "/gxc/", "gms/v2/games", "{}", null, "GXC Create Game", null };
            Assert.False((bool)authorization.GetMethod("Post")!.Invoke(auth, args)!);
            Assert.Equal("/gxc/gms/v2/games not found", args[5]);
        }
        finally
        {
            SolbeTec.IDE.CurrentUser = user;
        }
    }

    [Fact]
    public void AnOperaGXPostAfterTheEditorSwitchesToAnAccountWithNoTokenGoesToTheBrowsersSignIn()
    {
        var user = SolbeTec.IDE.CurrentUser;
        SolbeTec.IDE.CurrentUser = new SignedInAccount();
        var (authorization, auth) = SignInWithTheEditorsAccount("profile");
        // The editor switches to the account with no token while the first one's token is still good.
        SolbeTec.IDE.CurrentUser = user;
        SolbeTec.IDE.OnUserChanged.Throw();
        PostGoesToTheBrowsersSignInAndFails(authorization, auth, "profile");
    }

    [Fact]
    public void AnHTML5DeviceAddedWithItsPortIsSavedAndServesTheRunAndTheMacAndOperaGXEditorsOpen()
    {
        OpenWebProject("Browsed", "html5", "Html5");
        int port = FreePort();
        try
        {
            foreach (var (platform, editor) in new[] { ("Mac", "mac_device_editor"), ("operagx", "operagx_device_editor"), ("HTML5", "html5_device_editor") })
            {
                PickPlatform(platform);
                string popup = ide.Run(":click target_select_button") + ide.Run(":windows");
                ide.Run($":click #{Regex.Match(popup, @"#(\d+) Button my_button").Groups[1].Value}");
                Assert.Contains($"StackPanel {editor}", ide.Run(":windows"));
                // OperaGX's add opens the pairing dialog with the picture a device scans.
                if (platform == "operagx")
                    Assert.Contains("Image mqtt_icon", ide.Run(":click add") + ide.Run(":windows"));
                if (platform != "HTML5")
                    ide.Run(":close DeviceEditor");
            }
            ide.Run(":click add");
            ide.Run(":type displayname MyBrowser");
            ide.Run($":type server_port {port}");
            ide.Run(":click save");
            string devices = File.ReadAllText(Path.Combine(ide.UserFolder, "devices.json"));
            Assert.Contains("\"displayname\": \"MyBrowser\"", devices);
            Assert.Contains($"\"server_port\": \"{port}\"", devices);
            ide.Run(":close DeviceEditor");

            string popup2 = ide.Run(":click target_select_button") + ide.Run(":windows");
            ide.Run($":select #{Regex.Match(popup2, @"#(\d+) ListBox : [^\n]*TargetSelection_Device_Default").Groups[1].Value} MyBrowser");
            ide.Run(":click target_select_button");
            string run = ide.Run("run_program") + ide.Run(":wait \"GMWebServer: serving\" 60");
            Assert.Contains($"at http://127.0.0.1:{port}/", run);
            ide.Run("stop_program");
            ide.Run(":wait \"Run Program Complete\" 30");
        }
        finally
        {
            PickPlatform("Linux");
        }
    }

    [Fact]
    public void AnHTML5PackageAsLooseFilesIsWrittenIntoTheFolderPicked()
    {
        // Its main options too (the package's build event reads them).
        string yyp = BuildTests.NewProject("Loose");
        foreach (var (name, type) in new[] { ("html5", "Html5"), ("main", "Main") })
        {
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(yyp)!, "options", name));
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(yyp)!, "options", name, $"options_{name}.yy"), $"{{\n  \"name\": \"{name}\",\n  \"resourceType\": \"GM{type}Options\",\n  \"resourceVersion\": \"1.0\",\n}}");
        }
        BuildTests.Open(ide, yyp);
        string folder = Path.Combine(Directory.CreateTempSubdirectory("loose").FullName, "game");
        try
        {
            PickPlatform("HTML5");
            ide.Run("package_program");
            // The package kind: OK is loose files, in the folder then picked.
            ide.Run(":click ok");
            string seen = ide.Run($":answer {folder}") + ide.Run(":wait \"Package Program Complete\" 60");
            Assert.Contains("SUCCESS: Package Program Complete", seen);
            Assert.True(File.Exists(Path.Combine(folder, "index.html")));
            Assert.True(File.Exists(Path.Combine(folder, "Loose.win")));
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
