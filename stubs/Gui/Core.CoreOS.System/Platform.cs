// Stands in for the OS layer's platform details (Core.CoreOS.System.Platform): the OS the IDE runs on.
using Core.CoreOS;

namespace Core.CoreOS.System
{
    public static class Platform
    {
        public static OSType OSType => OperatingSystem.IsWindows() ? OSType.Windows : OperatingSystem.IsMacOS() ? OSType.Mac : OperatingSystem.IsLinux() ? OSType.Linux : OSType.Unknown;

        /// <summary>The OS's name as the IDE shows it, and its version number.</summary>
        public static string OSTypeFullName => OSType == OSType.Windows ? "Windows" : OSType == OSType.Mac ? "macOS" : OSType == OSType.Linux ? "Linux" : "Unknown";
        public static string OSVersionNumber => Environment.OSVersion.Version.ToString();

        /// <summary>"WINE" when the IDE runs on Windows through Wine, else null.</summary>
        public static string CheckIfRunningOnWINE() => OperatingSystem.IsWindows() && Environment.GetEnvironmentVariable("WINEPREFIX") != null ? "WINE" : null;
    }
}
