/*
 * Reads a list of package sources from JSON with a top-level "Sources" array. Each element is
 * passed on its own to PackageSource.FromJson, and elements that fail are dropped, so one bad
 * entry does not reject the whole file. A missing or non-array Sources property is logged and
 * yields null.
 */
using System.Text.Json;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager
{
    public class PackageSourceFile
    {
        public IReadOnlyList<PackageSource> Sources { get; }

        public PackageSourceFile(IReadOnlyList<PackageSource> sources)
        {
            Sources = sources;
        }

        public static PackageSourceFile? FromJson(string json)
        {
            // Malformed JSON makes Parse throw, and nothing here catches it, so the exception
            // reaches the caller.
            var document = JsonDocument.Parse(json);
            if (!document.RootElement.TryGetProperty("Sources", out JsonElement sourcesElement))
            {
                Log.WriteLine(eLog.Error, "Could not deserialize PackageSourceFile - missing Sources property");
                return null;
            }
            if (sourcesElement.ValueKind != JsonValueKind.Array)
            {
                Log.WriteLine(eLog.Error, "Could not deserialize PackageSourceFile - Sources property must be an array");
                return null;
            }

            var sources = sourcesElement.EnumerateArray()
                .Select(element => PackageSource.FromJson(element.GetRawText()))
                .OfType<PackageSource>()
                .ToList();

            return new PackageSourceFile(sources);
        }
    }
}
