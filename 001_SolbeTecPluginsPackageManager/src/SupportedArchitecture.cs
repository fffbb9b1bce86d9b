using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager
{
    /// <summary>
    /// Represents supported architecture(s) of an extension.
    /// </summary>
    [Flags]
    [JsonConverter(typeof(SupportedArchitectureJsonConverter))]
    public enum SupportedArchitecture
    {
        /// <summary>
        /// No architectures are available.
        /// </summary>
        None = 0,

        /// <summary>
        /// Windows 64-bit.
        /// </summary>
        WinX64 = 1,

        /// <summary>
        /// Windows ARM 64-bit.
        /// </summary>
        WinArm64 = 2,

        /// <summary>
        /// macOS (Intel).
        /// </summary>
        MacosX64 = 4,

        /// <summary>
        /// macOS (Apple Silicon).
        /// </summary>
        MacosArm64 = 8,

        /// <summary>
        /// Linux 64-bit.
        /// </summary>
        LinuxX64 = 16,

        /// <summary>
        /// Linux ARM 64-bit.
        /// </summary>
        LinuxArm64 = 32,

        /// <summary>
        /// Gets all available architectures.
        /// </summary>
        Any = WinX64 | WinArm64 | MacosX64 | MacosArm64 | LinuxX64 | LinuxArm64
    }
}
