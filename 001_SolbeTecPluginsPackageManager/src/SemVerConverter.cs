/*
 * Converts SemVersion to and from a JSON string, reading leniently with SemVersionStyles.Any and
 * writing the version's standard string form.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace SolbeTec.Plugins.PackageManager
{
    public class SemVerConverter : JsonConverter<SemVersion>
    {
        public override SemVersion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A token that is not a string makes GetString throw before any parsing.
            return SemVersion.Parse(reader.GetString(), SemVersionStyles.Any);
        }

        public override void Write(Utf8JsonWriter writer, SemVersion value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
