using System.Text.RegularExpressions;

namespace SolbeTec.Resources.Prefabs
{
    /// <summary>
    /// The syntax of prefab package names: a package ID of dot-separated words (e.g. "com.dinosaurs"), a version of
    /// dot-separated numbers (e.g. "1.0.2"), and the two joined by '-' ("com.dinosaurs-1.0.2"), the form a prefab
    /// library's folder and .yyp are named by and the form links name their library by.
    /// </summary>
    public static class PackageIdentifierParser
    {
        internal const string IdPattern = @"[A-Za-z0-9_]+(?:[.\-][A-Za-z0-9_]+)*?";
        internal const string VersionPattern = @"\d+(?:\.\d+)*";

        internal static readonly Regex IdAndVersion = new Regex($"^(?<id>{IdPattern})-(?<version>{VersionPattern})$", RegexOptions.Compiled);
        private static readonly Regex IdOnly = new Regex($"^{IdPattern}$", RegexOptions.Compiled);
        private static readonly Regex VersionOnly = new Regex($"^{VersionPattern}$", RegexOptions.Compiled);

        /// <summary>True for a package ID with its version, e.g. "com.dinosaurs-1.0".</summary>
        public static bool CanParse(string _text) => !string.IsNullOrWhiteSpace(_text) && IdAndVersion.IsMatch(_text);

        /// <summary>True for a bare package ID without a version, e.g. "com.dinosaurs".</summary>
        public static bool CanParseLibNameOnly(string _text) => !string.IsNullOrWhiteSpace(_text) && IdOnly.IsMatch(_text) && !CanParse(_text);

        /// <summary>True for a version number, e.g. "1.1".</summary>
        public static bool CanParseVersion(string _text) => !string.IsNullOrWhiteSpace(_text) && VersionOnly.IsMatch(_text);
    }

    /// <summary>A package ID and version, as parsed from "com.dinosaurs-1.0".</summary>
    public sealed class PackageIdAndVersion
    {
        public string PackageID { get; }
        public string Version { get; }

        public PackageIdAndVersion(string _packageId, string _version)
        {
            PackageID = _packageId;
            Version = _version;
        }

        /// <summary>Throws FormatException for text that <see cref="PackageIdentifierParser.CanParse"/> rejects.</summary>
        public static PackageIdAndVersion Parse(string _text)
        {
            var m = PackageIdentifierParser.IdAndVersion.Match(_text ?? string.Empty);
            if (!m.Success)
                throw new System.FormatException($"'{_text}' is not a prefab package ID and version (e.g. com.dinosaurs-1.0)");
            return new PackageIdAndVersion(m.Groups["id"].Value, m.Groups["version"].Value);
        }

        public override string ToString() => PackageID + "-" + Version;
    }

    /// <summary>Raised when a links file holds a line that is not a link change.</summary>
    public class UnknownCommandError : System.Exception
    {
        public UnknownCommandError(string _line) : base("Unrecognised line in links file: " + _line) { }
    }

    /// <summary>A prefab library a project links to could not be found in any prefab folder.</summary>
    public class PrefabLocatorException : System.Exception
    {
        /// <summary>The package ID and version of the library, e.g. "com.dinosaurs-1.0".</summary>
        public string PrefabId { get; }

        public PrefabLocatorException(string _prefabId, string _message = null)
            : base(_message ?? $"Cannot find prefab library '{_prefabId}'")
        {
            PrefabId = _prefabId;
        }
    }
}
