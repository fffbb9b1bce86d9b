// Stands in for the OS layer's platform details (Core.CoreOS.System.Platform): the OS the IDE runs on.
using Core.CoreOS;

namespace Core.CoreOS.System
{
    public static class Platform
    {
        public static OSType OSType => OperatingSystem.IsWindows() ? OSType.Windows : OperatingSystem.IsMacOS() ? OSType.Mac : OperatingSystem.IsLinux() ? OSType.Linux : OSType.Unknown;
    }
}
