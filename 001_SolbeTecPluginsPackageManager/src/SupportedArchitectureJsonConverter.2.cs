/*
 * Converts SupportedArchitecture to and from a JSON string of comma-separated platform identifiers
 * such as "win-x64, linux-arm64". Read combines the flags for the listed identifiers with OR.
 * Write maps each set bit back to its identifier through ArchitectureStringLookup, and uses "none"
 * and "any" for the two special values.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public class SupportedArchitectureJsonConverter : JsonConverter<SupportedArchitecture>
{
    private const string WinX64 = "win-x64";
    private const string WinArm64 = "win-arm64";
    private const string MacosX64 = "macos-x64";
    private const string MacosArm64 = "macos-arm64";
    private const string LinuxX64 = "linux-x64";
    private const string LinuxArm64 = "linux-arm64";
    private const string None = "none";
    private const string Any = "any";
    /// <summary>
    /// Index i holds the identifier for flag 1 &lt;&lt; i, so Write depends on this order matching
    /// the enum's bit order.
    /// </summary>
    private static readonly string[] ArchitectureStringLookup =
    {
        WinX64, WinArm64, MacosX64, MacosArm64, LinuxX64, LinuxArm64,
        /* None is intentionally skipped, but update this comment if more architectures are added. */
    };

    public override SupportedArchitecture Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Lower-casing makes matching case-insensitive, so "Win-X64" reads as WinX64; a JSON null
        // reads as Any.
        string? text = reader.GetString()?.ToLower();

        if (text == null)
        {
            return SupportedArchitecture.Any;
        }

        // Empty entries and surrounding spaces are dropped, so "win-x64, ,linux-x64" yields two
        // parts; an empty string yields no parts and reads as None.
        string[] parts = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        SupportedArchitecture result = SupportedArchitecture.None;
        foreach (string part in parts)
        {
            // "none" adds no bits, and any unrecognised identifier sets every bit, so "win-x64,
            // foo" reads as Any.
            result |= part switch
            {
                WinX64 => SupportedArchitecture.WinX64,
                WinArm64 => SupportedArchitecture.WinArm64,
                MacosX64 => SupportedArchitecture.MacosX64,
                MacosArm64 => SupportedArchitecture.MacosArm64,
                LinuxX64 => SupportedArchitecture.LinuxX64,
                LinuxArm64 => SupportedArchitecture.LinuxArm64,
                None => SupportedArchitecture.None,
                _ => SupportedArchitecture.Any,
            };
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, SupportedArchitecture value, JsonSerializerOptions options)
    {
        if (value == SupportedArchitecture.None)
        {
            writer.WriteStringValue(None);
            return;
        }

        if (value == SupportedArchitecture.Any)
        {
            writer.WriteStringValue(Any);
            return;
        }

        StringBuilder builder = new StringBuilder();
        for (var i = 0; i < ArchitectureStringLookup.Length; i++)
        {
            // For WinX64 | LinuxX64 (0b01_0001), bits 0 and 4 match, giving "win-x64, linux-x64"
            // once the trailing separator is cut.
            var dynamicFlagValue = (SupportedArchitecture)(1 << i);
            if ((value & dynamicFlagValue) != 0)
            {
                builder.Append(ArchitectureStringLookup[i]);
                builder.Append(", ");
            }
        }

        if (builder.Length > 0)
        {
            builder.Remove(builder.Length - ", ".Length, ", ".Length);
        }
            
        writer.WriteStringValue(builder.ToString());
    }
}
