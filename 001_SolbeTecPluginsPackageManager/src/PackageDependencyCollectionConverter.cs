/*
 * Reads a JSON object whose property names are package names and whose values are version-range
 * strings into a list of PackageDependency, one entry per property in document order. Only reading
 * is handled, and writing throws.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace SolbeTec.Plugins.PackageManager
{
    public class PackageDependencyCollectionConverter : JsonConverter<IReadOnlyList<PackageDependency>>
    {
        public override IReadOnlyList<PackageDependency> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // System.Text.Json hands a converter the reader positioned on the value's first token,
            // so this must be the object's opening brace.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("PackageDependencyCollectionConverter expects an object");
            }

            if (!reader.Read())
            {
                throw new JsonException("Unexpected end of json");
            }
            
            var dependencies = new List<PackageDependency>();
            // Each pass consumes a name token and then a value token, so every value must be a
            // JSON string or GetString throws. The loop stops on the closing brace and leaves the
            // reader there, as the serializer requires. An empty object gives an empty list, and a
            // repeated name gives two entries.
            while (reader.TokenType != JsonTokenType.EndObject)
            {
                // Property Name
                string propertyName = reader.GetString()!;
                
                if (!reader.Read())
                {
                    throw new JsonException("Unexpected end of json");
                }
                
                // Property Value
                string propertyValue = reader.GetString()!;

                if (!reader.Read())
                {
                    throw new JsonException("Unexpected end of json");
                }
                
                var scopedName = PackageName.Parse(propertyName);
                // Loose accepts less strict range syntax, and IncludeAllPrerelease lets the range
                // match prerelease versions as well.
                var semVerRange = SemVersionRange.Parse(propertyValue, SemVersionRangeOptions.Loose|SemVersionRangeOptions.IncludeAllPrerelease);
                dependencies.Add(new PackageDependency(scopedName, semVerRange));
            }
            
            return dependencies;
        }

        public override void Write(Utf8JsonWriter writer, IReadOnlyList<PackageDependency> value, JsonSerializerOptions options)
        {
            // Serializing a PackageInfo whose Dependencies is not null reaches this and fails.
            throw new NotSupportedException("PackageDependencyCollectionConverter does not support writing");
        }
    }
}
