/*
 * Stores DependencyRemovalOption in JSON as the lowercase strings "never", "confirm" and "always",
 * and reads them back without regard to case.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public class DependencyRemovalOptionJsonConverter : JsonConverter<DependencyRemovalOption>
{
    public override DependencyRemovalOption Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // GetString returns null for a JSON null token and throws if the token is not a string.
        // Null and "" both map to Always.
        var value = reader.GetString();
        if (string.IsNullOrEmpty(value)) return DependencyRemovalOption.Always;

        // For example, "Confirm" gives Confirm, while an unknown string such as "sometimes" gives
        // Never, unlike an empty value, which gives Always.
        return value.ToLower() switch
        {
            "never" => DependencyRemovalOption.Never,
            "confirm" => DependencyRemovalOption.Confirm,
            "always" => DependencyRemovalOption.Always,
            _ => DependencyRemovalOption.Never
        };
    }

    public override void Write(Utf8JsonWriter writer, DependencyRemovalOption value, JsonSerializerOptions options)
    {
        // Any value outside the three named options throws instead of writing.
        var stringValue = value switch
        {
            DependencyRemovalOption.Never => "never",
            DependencyRemovalOption.Confirm => "confirm",
            DependencyRemovalOption.Always => "always",
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };

        writer.WriteStringValue(stringValue);
    }
}
