// Stands in for the Opera GX publishing portal (${gxc_server}) and its sign-in (OAuth, ${gxc_oauth_server}), which the
// build plugin (004) packages a game for operagx to: the browser is sent to authorize/ (response_type, client_id,
// redirect_uri, state, scope); nobody signs in here (the sign-in stand-in: not signed in), so the answer sends the
// browser back to redirect_uri with error=login_required and the request's state. token/ issues no token: no code was
// ever given out.
using System.Text;

namespace WebServices;

public static class GxcPortalService
{
    public static void Map(WebServer _server)
    {
        _server.Map("/gxc/oauth/authorize", Authorize);
        _server.Map("/gxc/oauth/token", Token);
    }

    private static WebResponse Authorize(WebRequest _request)
    {
        if (!_request.Query.TryGetValue("redirect_uri", out string redirect) || !Uri.TryCreate(redirect, UriKind.Absolute, out _))
            return new WebResponse(400, "text/plain", Encoding.UTF8.GetBytes("authorize needs a redirect_uri"));
        string state = _request.Query.TryGetValue("state", out string value) ? value : "";
        return new WebResponse(302, "text/plain", Encoding.UTF8.GetBytes("not signed in"))
        {
            Location = redirect + (redirect.Contains('?') ? "&" : "?") + "error=login_required&error_description=not-signed-in&state=" + Uri.EscapeDataString(state),
        };
    }

    private static WebResponse Token(WebRequest _request) =>
        new(400, "application/json", Encoding.UTF8.GetBytes("{\"error\":\"invalid_grant\",\"error_description\":\"no code or refresh token was issued\"}"));
}
