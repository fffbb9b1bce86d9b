/*
 * Reads a JSON object whose "Sources" array lists package sources and turns each valid element
 * into a PackageSource. It logs an error and returns null when the property is missing or is not
 * an array.
 */
using System.Text.Json;
using System.Linq;
using System.Collections.Generic;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

public class PackageSourceFile
{
    public IReadOnlyList<PackageSource> Sources { get; }

    public PackageSourceFile( IReadOnlyList<PackageSource> sources )
    {
        Sources = sources;
    }
    
    public static PackageSourceFile FromJson( string json )
    {
        // JsonDocument.Parse throws on malformed JSON, and TryGetProperty throws when the root is
        // not an object; neither exception is caught here.
        var packagesArray = JsonDocument.Parse( json ).RootElement;
        if ( !packagesArray.TryGetProperty( "Sources", out JsonElement sources ) )
        {
            Log.WriteLine( eLog.Error, "Could not deserialize PackageSourceFile - missing Sources property" );
            return null;
        }

        if ( sources.ValueKind != JsonValueKind.Array )
        {
            Log.WriteLine( eLog.Error, "Could not deserialize PackageSourceFile - Sources property must be an array" );
            return null;
        }

        // Each element's raw text goes back through PackageSource.FromJson, and OfType drops the
        // null results. Example: three entries with one lacking "URL" yield two sources.
        return new PackageSourceFile( sources.EnumerateArray().Select( element => PackageSource.FromJson( element.GetRawText() ) ).OfType<PackageSource>().ToList() );
    }
}
