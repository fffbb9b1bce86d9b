/*
 * Converts PackageName to and from a JSON string value so that it can be used with
 * System.Text.Json.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public class PackageNameJsonConverter : JsonConverter<PackageName>
{
    public override PackageName Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options )
        => PackageName.Parse( reader.GetString() );

    public override void Write( Utf8JsonWriter writer, PackageName value, JsonSerializerOptions options )
        => writer.WriteStringValue( value.ScopedName );
}
