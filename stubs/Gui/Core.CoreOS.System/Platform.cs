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
    }
}
