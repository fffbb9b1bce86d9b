// Part of the IDE start stand-in: the addresses of the maker's web services are macros the plugins expand
// (${gm_io_api}, ${marketplaceAPIURI}, ${accountsURI}, ...). Here they all point at the web services stand-in (stubs/WebServices) on this
// machine: IDEHOST_WEB_SERVICES, or http://127.0.0.1:8250.
using SolbeTec.Core.Utils;

namespace IdeHost;

public partial class Ide
{
    /// <summary>The web services stand-in's address.</summary>
    public string WebServices { get; init; } = Environment.GetEnvironmentVariable("IDEHOST_WEB_SERVICES") ?? "http://127.0.0.1:8250";

    private void SetWebServiceMacros()
    {
        var root = WebServices.TrimEnd('/');
        MacroExpansion.SetMacro("gm_io_api", root);
        MacroExpansion.SetMacro("accountsURI", root + "/account");
        MacroExpansion.SetMacro("marketplaceURI", root + "/marketplace");
        MacroExpansion.SetMacro("releaseNotesURI", root + "/release-notes");
        MacroExpansion.SetMacro("manualURI", root + "/manual");
        MacroExpansion.SetMacro("marketplaceAPIURI", root);
        MacroExpansion.SetMacro("carousel_url", root + "/api/2/startscreen");
        // The Opera GX publishing portal (the build plugin's package for operagx) and its sign-in (OAuth): the
        // browser comes back to the IDE's own listener on this machine, at a port free when the IDE starts.
        MacroExpansion.SetMacro("gxc_server", root + "/gxc/");
        MacroExpansion.SetMacro("gxc_oauth_server", root + "/gxc/oauth/");
        MacroExpansion.SetMacro("gxc_env_scopes", "openid offline");
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        MacroExpansion.SetMacro("oauth_redirect_url", $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/");
        listener.Stop();
    }
}
