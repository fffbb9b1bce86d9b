// Stands in for the OS layer's platform facts (Core.CoreOS.System.Platform): the OS the IDE runs on.
using System.Runtime.InteropServices;

namespace Core.CoreOS.System
{
    public static class Platform
    {
        public static OSType OSType =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSType.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSType.Mac : OSType.Linux;

        /// <summary>The OS's name as the IDE shows it.</summary>
        public static string OSTypeFullName => OSType == OSType.Windows ? "Windows" : OSType == OSType.Mac ? "macOS" : "Linux";
        public static string OSVersionNumber => Environment.OSVersion.Version.ToString();

        /// <summary>"WINE" when the IDE runs on Windows through Wine, else null.</summary>
        public static string CheckIfRunningOnWINE() => OperatingSystem.IsWindows() && Environment.GetEnvironmentVariable("WINEPREFIX") != null ? "WINE" : null;
    }
}
