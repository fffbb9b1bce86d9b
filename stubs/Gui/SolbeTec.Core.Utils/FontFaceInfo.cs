// Stands in for the GUI toolkit's font description (SolbeTec.Core.Utils.FontFaceInfo): a face name, size, and whether
// ligatures and anti-aliasing are used.
namespace SolbeTec.Core.Utils
{
    public class FontFaceInfo
    {
        public string Face { get; set; }
        public int Size { get; set; }
        public bool UseLigatures { get; set; }
        public bool UseAntiAliasing { get; set; }

        public FontFaceInfo()
        {
        }

        public FontFaceInfo(FontFaceInfo _other)
        {
            Face = _other?.Face;
            Size = _other?.Size ?? 0;
            UseLigatures = _other?.UseLigatures ?? false;
            UseAntiAliasing = _other?.UseAntiAliasing ?? false;
        }

        /// <summary>A font description kept as a dictionary (as the preferences file gives it back).</summary>
        public FontFaceInfo(IDictionary<string, object> _values)
        {
            Face = _values.TryGetValue(nameof(Face), out var face) ? face?.ToString() : null;
            Size = _values.TryGetValue(nameof(Size), out var size) && int.TryParse(size?.ToString(), out var s) ? s : 0;
            UseLigatures = _values.TryGetValue(nameof(UseLigatures), out var lig) && bool.TryParse(lig?.ToString(), out var l) && l;
            UseAntiAliasing = _values.TryGetValue(nameof(UseAntiAliasing), out var aa) && bool.TryParse(aa?.ToString(), out var a) && a;
        }

        public bool IsEqual(FontFaceInfo _other) => _other != null && _other.Face == Face && _other.Size == Size && _other.UseLigatures == UseLigatures && _other.UseAntiAliasing == UseAntiAliasing;
    }
}
