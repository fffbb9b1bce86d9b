// Stands in for the maker's web services: the HTTP server on 127.0.0.1 that the services (one class each, in this
// folder) add their routes to. A route answers a path (GET or POST); what no route answers gets 404. The files of the
// content folder are served under /content/.
using System.Net;
using System.Text;
using System.Text.Json;

namespace WebServices;

/// <summary>A request as a route sees it: its query, its form body, and the addresses of this server.</summary>
public record WebRequest(string Method, string Path, IReadOnlyDictionary<string, string> Query, IReadOnlyDictionary<string, string> Form, string Root, string ContentFolder)
{
    /// <summary>The request's body as sent (e.g. a file PUT, a JSON POST).</summary>
    public byte[] Body { get; init; } = Array.Empty<byte>();

    /// <summary>The address a file of the content folder is served at.</summary>
    public string ContentUrl(string _relativePath) => Root + "/content/" + string.Join("/", _relativePath.Split('/', '\\').Select(Uri.EscapeDataString));
}

/// <summary>An answer: a status, a content type and the bytes.</summary>
public record WebResponse(int Status, string ContentType, byte[] Body)
{
    /// <summary>Where a redirect (302) sends the client.</summary>
    public string Location { get; init; }

    public static WebResponse Json(object _value) => new(200, "application/json", JsonSerializer.SerializeToUtf8Bytes(_value));
    public static WebResponse File(string _path) => new(200, _path.EndsWith(".png") ? "image/png" : "application/octet-stream", System.IO.File.ReadAllBytes(_path));
    public static WebResponse Bytes(byte[] _data) => new(200, "application/octet-stream", _data);
    public static WebResponse NotFound(string _what) => new(404, "text/plain", Encoding.UTF8.GetBytes(_what + " not found"));
}

public sealed class WebServer : IDisposable
{
    private readonly HttpListener m_listener = new();
    private readonly Dictionary<string, Func<WebRequest, WebResponse>> m_routes = new();

    public int Port { get; }
    public string ContentFolder { get; }
    public string Root => $"http://127.0.0.1:{Port}";

    public WebServer(int _port, string _contentFolder)
    {
        Port = _port;
        ContentFolder = Path.GetFullPath(_contentFolder);
        m_listener.Prefixes.Add(Root + "/");
        Map("/content", ServeContent);
    }

    /// <summary>Answers the path (and the paths below it, unless a longer route takes them).</summary>
    public void Map(string _path, Func<WebRequest, WebResponse> _route) => m_routes[_path.TrimEnd('/')] = _route;

    public void Start()
    {
        m_listener.Start();
        _ = Task.Run(Listen);
    }

    private async Task Listen()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await m_listener.GetContextAsync();
            }
            catch (Exception) when (!m_listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext _context)
    {
        WebResponse response;
        try
        {
            var request = _context.Request;
            string path = Uri.UnescapeDataString(request.Url!.AbsolutePath).TrimEnd('/');
            var route = m_routes.Keys.Where(r => path == r || path.StartsWith(r + "/")).OrderByDescending(r => r.Length).FirstOrDefault();
            var bytes = new MemoryStream();
            request.InputStream.CopyTo(bytes);
            string body = request.ContentEncoding.GetString(bytes.ToArray());
            response = route == null
                ? WebResponse.NotFound(path)
                : m_routes[route](new WebRequest(request.HttpMethod, path.Substring(route.Length).TrimStart('/'), ParseForm(request.Url.Query), ParseForm(body), Root, ContentFolder) { Body = bytes.ToArray() });
        }
        catch (Exception e)
        {
            response = new WebResponse(500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
        }
        Console.WriteLine($"{_context.Request.HttpMethod} {_context.Request.Url!.PathAndQuery} -> {response.Status}");
        _context.Response.StatusCode = response.Status;
        _context.Response.ContentType = response.ContentType;
        if (response.Location != null)
            _context.Response.RedirectLocation = response.Location;
        _context.Response.ContentLength64 = response.Body.Length;
        _context.Response.OutputStream.Write(response.Body);
        _context.Response.Close();
    }

    /// <summary>The names and values of a query or form body (a=1&amp;b=x).</summary>
    private static Dictionary<string, string> ParseForm(string _text)
    {
        var result = new Dictionary<string, string>();
        foreach (var part in (_text ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var pair = part.Split('=', 2);
            result[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
        }
        return result;
    }

    /// <summary>A file of the content folder (none outside it).</summary>
    private WebResponse ServeContent(WebRequest _request)
    {
        string file = Path.GetFullPath(Path.Combine(ContentFolder, _request.Path));
        return file.StartsWith(ContentFolder + Path.DirectorySeparatorChar) && System.IO.File.Exists(file)
            ? WebResponse.File(file)
            : WebResponse.NotFound(_request.Path);
    }

    public void Dispose()
    {
        if (m_listener.IsListening)
            m_listener.Stop();
        m_listener.Close();
    }
}
