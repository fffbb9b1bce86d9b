// Stands in for the OS layer's platform details (Core.CoreOS.System.Platform): the OS the IDE runs on.
namespace Core.CoreOS.System
{
    public enum eOSType
    {
        Unknown,
        Windows,
        Mac,
        Linux,
    }

    public static class Platform
    {
        public static eOSType OSType => OperatingSystem.IsWindows() ? eOSType.Windows : OperatingSystem.IsMacOS() ? eOSType.Mac : OperatingSystem.IsLinux() ? eOSType.Linux : eOSType.Unknown;

        /// <summary>The OS's name as the IDE shows it, and its version number.</summary>
        public static string OSTypeFullName => OSType == eOSType.Windows ? "Windows" : OSType == eOSType.Mac ? "macOS" : OSType == eOSType.Linux ? "Linux" : "Unknown";
        public static string OSVersionNumber => Environment.OSVersion.Version.ToString();

        /// <summary>"WINE" when the IDE runs on Windows through Wine, else null.</summary>
        public static string CheckIfRunningOnWINE() => OperatingSystem.IsWindows() && Environment.GetEnvironmentVariable("WINEPREFIX") != null ? "WINE" : null;
    }
}
