// The IDE's start stand-in (headless).
//   IdeHost [PLUGINS_DIR...]  loads the plugin bundles found in the folders (default: the Plugins
//                             folder beside the program), then runs commands typed on standard input
//   IdeHost sign FILE...      signs .gmplugin files
namespace IdeHost;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "sign")
        {
            foreach (var file in args.Skip(1))
            {
                BundleSigning.SignFile(file);
                Console.WriteLine($"Signed {file}");
            }
            return 0;
        }

        var pluginsDirectories = args.Length > 0 ? args : new[] { Path.Combine(AppContext.BaseDirectory, "Plugins") };
        var ide = new Ide(Console.Out);
        ide.Start(pluginsDirectories);
        ide.Run(Console.In);
        return 0;
    }
}
