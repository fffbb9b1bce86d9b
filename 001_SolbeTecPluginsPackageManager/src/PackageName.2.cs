/*
 * Holds a package name split into an optional scope, an unscoped name and an optional version or
 * tag, all taken from one regular expression match. Parse throws on text that does not match,
 * while TryParse returns false; both go through TryValidateString. The JSON converter reads with
 * Parse and writes only ScopedName, so a version or tag does not survive a write and read round
 * trip.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace SolbeTec.Plugins.PackageManager
{
    /// <summary>
    /// Record equality compares the three private fields, and the GetHashCode override below
    /// combines the same three values, so equal names hash alike.
    /// </summary>
    public record PackageName
    {
        private readonly string _scope;
        private readonly string _name;
        private readonly string _versionOrTag;

        public string Scope => _scope;
        public string UnscopedName => _name;
        public string VersionOrTag => _versionOrTag;
        public string ScopedName => (string.IsNullOrEmpty(Scope) ? "" : Scope + "/") + UnscopedName;
        public string ScopedNameWithVersionOrTag => ScopedName + (string.IsNullOrEmpty(VersionOrTag) ? "" : "@" + VersionOrTag);

        /// <summary>
        /// Protected, so outside code gets instances only through Parse or TryParse, which validate
        /// first.
        /// </summary>
        protected PackageName(string scope, string name, string versionOrTag)
        {
            _scope = scope;
            _name = name;
            _versionOrTag = versionOrTag;
        }

        public static PackageName Parse(string value)
        {
            if (!TryValidateString(value, out string scope, out string name, out string versionOrTag))
            {
                throw new Exception($"Invalid package name: '{value}'");
            }
            return new PackageName(scope, name, versionOrTag);
        }

        public static bool TryParse(string value, out PackageName? packageName)
        {
            packageName = null;
            if (!TryValidateString(value, out string scope, out string name, out string versionOrTag))
            {
                return false;
            }
            packageName = new PackageName(scope, name, versionOrTag);
            return true;
        }

        protected static bool TryValidateString(string value, out string scope, out string name, out string versionOrTag)
        {
            scope = "";
            name = "";
            versionOrTag = "";
            // Anchored pattern with three capture groups: an optional "@scope/" prefix, a required
            // name, and an optional "@" suffix that may hold range characters such as ^, ~, |, *,
            // <, > and =. Any position may also hold a placeholder of the form {$UPPER_CASE}.
            // Example: "@base/core@^1.2.0" yields "@base", "core" and "^1.2.0".
            var regex = new Regex(@"^(?:(@(?:[a-zA-Z0-9-~]|\{\$[A-Z_]+\})(?:[a-zA-Z0-9-._~]|\{\$[A-Z_]+\})*)\/)?((?:[a-zA-Z0-9-~]|\{\$[A-Z_]+\})(?:[a-zA-Z0-9-._~]|\{\$[A-Z_]+\})*)(?:@((?:[a-zA-Z0-9]|\.|\-|\^|\~|\||\*| |<|>|=|\{\$[A-Z_]+\})+))?$");
            MatchCollection matches = regex.Matches(value);
            if (matches.Count == 1 && matches[0].Groups.Count == 4)
            {
                // Groups that did not take part in the match have an empty Value, so a bare "core"
                // gives empty scope and version strings, never null.
                scope = matches[0].Groups[1].Value;
                name = matches[0].Groups[2].Value;
                versionOrTag = matches[0].Groups[3].Value;
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Scope, UnscopedName, VersionOrTag);
        }
    }

    /*
     * To serialize a PackageName struct refer to Package.ScopedName or Package.ScopedNameWithVersionOrTag directly. 
     * This is done to prevent one long string having to be parsed by a custom converter that is invoked deep inside
     * the deserialization pipeline, making error trackback harder.
     * 
     * To deserialize here is a simple way to do it:
     * PackageName.TryParse(JtokenString, out PackageName packname); 
     */
    public class PackageNameJsonConverter : JsonConverter<PackageName>
    {
        public override PackageName? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            string? value = reader.GetString();
            // Text that is not a valid name makes Parse throw, so one bad name fails the whole
            // deserialization.
            return PackageName.Parse(value);
        }

        public override void Write(
            Utf8JsonWriter writer,
            PackageName value,
            JsonSerializerOptions options)
        {
            // Only the scoped name is written, so any version or tag is left out.
            writer.WriteStringValue(value.ScopedName);
        }

    }
}
