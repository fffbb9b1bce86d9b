// Stand-in for the maker's local web server, which the build tool stand-in (stubs/Igor) starts for a run on a web
// platform (HTML5, OperaGX):
//   GMWebServer -root FOLDER -url http://ADDRESS:PORT/ [-page index.html]
// It serves the run's output folder (the game's page, the game file) at the address, answers each request with its
// file (the page for /, else 404) and prints one line a request ("GET /PATH STATUS"), until it is stopped (killed, as
// the build plugin's stop_program ends the processes named GMWebServer, or sent SIGTERM/SIGINT).
namespace GMWebServer;

using System.Net;
using System.Runtime.InteropServices;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = new Dictionary<string, string> { ["-page"] = "index.html" };
        for (int i = 0; i + 1 < args.Length; i += 2)
            options[args[i]] = args[i + 1];
        if (!options.TryGetValue("-root", out string root) || !options.TryGetValue("-url", out string url) || !Directory.Exists(root))
        {
            Console.WriteLine("Usage: GMWebServer -root FOLDER -url http://ADDRESS:PORT/ [-page PAGE]");
            return 1;
        }
        root = Path.GetFullPath(root);

        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        try
        {
            listener.Start();
        }
        catch (HttpListenerException e)
        {
            Console.WriteLine($"GMWebServer: cannot serve at {url}: {e.Message}");
            return 1;
        }
        Console.WriteLine($"GMWebServer: serving {root} at {url}");
        _ = Task.Run(() => Listen(listener, root, options["-page"]));

        using var stopped = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        stopped.Wait();
        Console.WriteLine("GMWebServer: stopped");
        return 0;

        void Stop(PosixSignalContext _context)
        {
            _context.Cancel = true;
            stopped.Set();
        }
    }

    private static async Task Listen(HttpListener _listener, string _root, string _page)
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(_root, path.Length == 0 ? _page : path));
            HttpListenerResponse response = context.Response;
            if (file.StartsWith(_root + Path.DirectorySeparatorChar) && File.Exists(file))
            {
                byte[] body = File.ReadAllBytes(file);
                response.ContentType = Path.GetExtension(file) switch
                {
                    ".html" => "text/html; charset=utf-8",
                    ".js" => "text/javascript",
                    ".json" => "application/json",
                    ".png" => "image/png",
                    _ => "application/octet-stream",
                };
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body);
            }
            else
                response.StatusCode = 404;
            Console.WriteLine($"{context.Request.HttpMethod} /{path} {response.StatusCode}");
            response.Close();
        }
    }
}
