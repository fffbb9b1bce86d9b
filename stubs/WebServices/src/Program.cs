// Stands in for the maker's web services (one program for all of them; see WebServer.cs):
//   WebServices PORT [CONTENT_FOLDER] [--registry=URL]   serves on http://127.0.0.1:PORT from the content folder
//                                      (default: the content folder beside the program) until it is stopped (Ctrl+C,
//                                      kill); --registry: the npm registry the package registry config names
namespace WebServices;

public static class Program
{
    /// <summary>The server with every service's routes.</summary>
    public static WebServer Create(int _port, string _contentFolder, string _registry = null)
    {
        var server = new WebServer(_port, _contentFolder);
        StartScreenService.Map(server);
        ProjectTemplatesService.Map(server);
        PackageRegistryConfig.Map(server, _registry);
        BugReportService.Map(server);
        GxcPortalService.Map(server);
        return server;
    }

    public static int Main(string[] args)
    {
        string registry = args.FirstOrDefault(a => a.StartsWith("--registry="))?["--registry=".Length..];
        args = args.Where(a => !a.StartsWith("--")).ToArray();
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: WebServices PORT [CONTENT_FOLDER] [--registry=URL]");
            return 1;
        }
        string content = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "content");
        using var server = Create(port, content, registry);
        server.Start();
        Console.WriteLine($"Web services on {server.Root} (content: {server.ContentFolder})");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
