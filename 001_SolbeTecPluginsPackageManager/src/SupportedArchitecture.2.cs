/*
 * Bit flags for the platforms a package supports; Any sets all six platform bits (0b11_1111) and
 * None sets none.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

[Flags]
[JsonConverter(typeof(SupportedArchitectureJsonConverter))]
public enum SupportedArchitecture
{
    None = 0b00_0000,
    WinX64 = 0b00_0001,
    WinArm64 = 0b00_0010,
    MacosX64 = 0b00_0100,
    MacosArm64 = 0b00_1000,
    LinuxX64 = 0b01_0000,
    LinuxArm64 = 0b10_0000,
    Any = 0b11_1111,
}
