// Stands in for the maker's web services (one program for all of them; see WebServer.cs):
//   WebServices PORT [CONTENT_FOLDER]   serves on http://127.0.0.1:PORT from the content folder (default: the
//                                      content folder beside the program) until it is stopped (Ctrl+C, kill)
namespace WebServices;

public static class Program
{
    /// <summary>The server with every service's routes.</summary>
    public static WebServer Create(int _port, string _contentFolder)
    {
        var server = new WebServer(_port, _contentFolder);
        StartScreenService.Map(server);
        ProjectTemplatesService.Map(server);
        BugReportService.Map(server);
        return server;
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: WebServices PORT [CONTENT_FOLDER]");
            return 1;
        }
        string content = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "content");
        using var server = Create(port, content);
        server.Start();
        Console.WriteLine($"Web services on {server.Root} (content: {server.ContentFolder})");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
