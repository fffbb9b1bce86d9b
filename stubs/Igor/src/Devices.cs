// Stand-in for the maker's build tool: its device jobs, as the build plugin (004) calls them. This machine is the
// only device it reaches.
//   -- Test Test               (-hostname -username -password) prints what "echo hello world" prints on the host;
//                              the plugin's TestConnection looks for "hello world" in the output
//   -- ios|tvos DetectDevices  (-of=FILE -d=HOSTMAC) writes {"devices": [...]} to FILE; DetectSimulators writes
//                              {"simulators": [...]}
//   -- ios|tvos LaunchSimulator
namespace Igor;

using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SolbeTec.Core.Utils.FileAPI;

internal static class Devices
{
    public static int TestConnection(Dictionary<string, string> _switches)
    {
        string host = _switches.GetValueOrDefault("hostname", "");
        string user = _switches.GetValueOrDefault("username", "");
        if (!IsThisMachine(host))
        {
            Console.WriteLine($"Connection to {host} failed: only this machine can be reached");
            return 1;
        }
        // The password is not checked: the tool does not log in, it only runs as the user it was started by.
        if (user != Environment.UserName)
        {
            Console.WriteLine($"Connection to {user}@{host} failed: access denied");
            return 1;
        }
        var start = OperatingSystem.IsWindows() ? new ProcessStartInfo("cmd", "/c echo hello world") : new ProcessStartInfo("/bin/sh", "-c \"echo hello world\"");
        start.UseShellExecute = false;
        using Process echo = Process.Start(start);
        echo.WaitForExit();
        return echo.ExitCode;
    }

    private static bool IsThisMachine(string _host)
    {
        var own = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).ToHashSet();
        try
        {
            return Dns.GetHostAddresses(_host).Any(a => IPAddress.IsLoopback(a) || own.Contains(a));
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>No Apple device or simulator is attached to this machine: the list written is empty.</summary>
    public static int Detect(Dictionary<string, string> _switches, string _platform, string _key)
    {
        string file = _switches.GetValueOrDefault("of", "");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
        File.WriteAllText(file, JsonHelper.SerializeObject(new Dictionary<string, object> { [_key] = new List<object>() }, true, true));
        Console.WriteLine($"No {_platform} {_key} found on {_switches.GetValueOrDefault("d", "")}");
        return 0;
    }

    public static int LaunchSimulator(Dictionary<string, string> _switches, string _platform)
    {
        Console.WriteLine($"No {_platform} simulator '{_switches.GetValueOrDefault("d", "")}' on this machine");
        return 1;
    }
}
