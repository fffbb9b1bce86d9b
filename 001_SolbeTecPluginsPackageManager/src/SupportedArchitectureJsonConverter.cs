/*
 * Converts SupportedArchitecture flags to and from one comma-separated JSON string. Reading
 * lowercases the text and ORs together the flag for each entry. Writing emits "none" or "any" when
 * the value is exactly that. Otherwise it lists the names of the set bits, separated by ", ".
 */
namespace SolbeTec.Plugins.PackageManager;

using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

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
    /// Write treats index i as the name of flag value 1 &lt;&lt; i, so this order must match the
    /// enum's bit layout; None and Any are handled separately.
    /// </summary>
    private static readonly string[] ArchitectureStringLookup = new[]
    {
        WinX64,
        WinArm64,
        MacosX64,
        MacosArm64,
        LinuxX64,
        LinuxArm64,
    };

    public override SupportedArchitecture Read(
        ref Utf8JsonReader reader, 
        Type typeToConvert, 
        JsonSerializerOptions options)
    {
        // A JSON null gives null here, and it is read as Any.
        var end = reader.GetString()?.ToLower();
        if (end == null)
        {
            return SupportedArchitecture.Any;
        }
        
        // Example: "Win-X64, ,linux-arm64" is lowercased, the blank entry is dropped, and the
        // result is WinX64 | LinuxArm64; an empty string gives no parts and stays None.
        var parts = end.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var result = SupportedArchitecture.None;

        foreach (var part in parts)
        {
            // Any unrecognised entry, including "any", adds Any, while "none" adds nothing.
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

    public override void Write(
        Utf8JsonWriter writer,
        SupportedArchitecture value,
        JsonSerializerOptions options)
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

        var stringBuilder = new StringBuilder();

        // Bits above the six named ones are skipped; if none of the six is set, the output is an
        // empty string.
        for (var i = 0; i < ArchitectureStringLookup.Length; ++i)
        {
            var architecture = (SupportedArchitecture)(1 << i);
            if ((value & architecture) != 0)
            {
                stringBuilder.Append(ArchitectureStringLookup[i]);
                stringBuilder.Append(", ");
            }
        }

        // Cut off the last unneeded ", "
        if (stringBuilder.Length > 0)
        {
            stringBuilder.Remove(stringBuilder.Length - ", ".Length, ", ".Length);
        }
        
        writer.WriteStringValue(stringBuilder.ToString());
    }
}
