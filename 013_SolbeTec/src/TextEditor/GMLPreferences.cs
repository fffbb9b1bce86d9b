using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.TextEditor
{
    /// <summary>The GML language's preferences: US or UK spelling of the built-in functions.</summary>
    public class GMLPreferences
    {
        [Prefs("cloud.Languages.GML.ukusfunctions", 1, "US spelling of functions", "gml_us_spelling", ePrefType.boolean)]
        public bool USSpelling { get; set; } = true;
    }
}
