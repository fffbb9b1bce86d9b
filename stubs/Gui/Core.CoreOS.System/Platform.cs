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
    }
}
