// Stands in for the maker's web services (one server for all of them, on 127.0.0.1): maps each service's routes.
//   WebServices [--port=N] [--registry=URL]
//   --port      the port to listen on (default 5180; 0 picks a free one); prints "Listening on URL" when up
//   --registry  the npm registry the package manager's registry config names (PackageRegistryConfig)
namespace WebServices;

public static class Program
{
    public static void Main(string[] args)
    {
        var options = args.Where(a => a.StartsWith("--") && a.Contains('='))
            .ToDictionary(a => a[2..a.IndexOf('=')], a => a[(a.IndexOf('=') + 1)..]);
        var port = options.TryGetValue("port", out var p) ? int.Parse(p) : 5180;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        PackageRegistryConfig.Map(app, options);

        app.Start();
        Console.WriteLine("Listening on " + app.Urls.First());
        app.WaitForShutdown();
    }
}
