// Stand-in for the maker's build tool ("Igor") that the IDE's build plugin (004) starts as ${igor_path}. Written
// from the plugin's calls (Common.WriteToBuildFile, TestConnection, DetectDevices, LaunchSimulator):
//   Igor [-mqtt=DEVICES] -j=N [-ac=/cins] -options=BUILD.BFF -q|-v -- PLATFORM Run|Package...|Clean|Stop
//   Igor -password=P -username=U -hostname=H -- Test Test
//   Igor -of=FILE -d=HOSTMAC -uf=USERDIR -rp=RUNTIME -- ios|tvos DetectDevices|DetectSimulators
//   Igor -d=DEVICE -uf=USERDIR -rp=RUNTIME -- ios|tvos LaunchSimulator
// Exit code 0 on success, 1 on failure.
namespace Igor;

public static class Program
{
    public static int Main(string[] args)
    {
        var switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var command = new List<string>();
        bool afterDashes = false;
        foreach (string arg in args)
        {
            if (afterDashes)
                command.Add(arg);
            else if (arg == "--")
                afterDashes = true;
            else if (arg.StartsWith('-'))
            {
                int equals = arg.IndexOf('=');
                switches[equals < 0 ? arg.Substring(1) : arg.Substring(1, equals - 1)] = equals < 0 ? "" : arg.Substring(equals + 1);
            }
        }
        if (command.Count < 2)
        {
            Console.WriteLine("Usage: Igor [switches] -- PLATFORM COMMAND");
            return 1;
        }

        string platform = command[0];
        string verb = command[1];
        switch (verb)
        {
            case "Test":
                return Devices.TestConnection(switches);
            case "DetectDevices":
                return Devices.Detect(switches, platform, "devices");
            case "DetectSimulators":
                return Devices.Detect(switches, platform, "simulators");
            case "LaunchSimulator":
                return Devices.LaunchSimulator(switches, platform);
        }
        if (!switches.TryGetValue("options", out string optionsFile))
        {
            Console.WriteLine($"Igor: '{platform} {verb}' needs -options=FILE");
            return 1;
        }

        var job = BuildJob.Read(optionsFile, platform, verb, switches.ContainsKey("v"), switches.ContainsKey("ac") && switches["ac"] == "/cins");
        if (verb == "Run")
            return job.Run();
        if (verb.StartsWith("Package"))
            return job.Package();
        if (verb == "Clean")
            return job.Clean();
        if (verb == "Stop")
            return job.Stop();
        Console.WriteLine($"Igor: unknown command '{platform} {verb}'");
        return 1;
    }
}
