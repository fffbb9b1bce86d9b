// Stands in for the renderer's font manager (Graphics.Text.HbFontManager): faces by name (no rasterising, see
// HbFontFace), the platform's monospace font, the tab width.
using SharpFont;
using SolbeTec.Core.Utils;

namespace Graphics.Text
{
    public static class HbFontManager
    {
        /// <summary>A face's description: its names and kind.</summary>
        public sealed class FaceInfo
        {
            public string FullName { get; init; }
            public string FamilyName { get; init; }
            public bool IsMonospaced { get; init; } = true;
            public bool IsIconFont { get; init; }
        }

        private static readonly Dictionary<(string, StyleFlags), HbFontFace> ms_faces = new Dictionary<(string, StyleFlags), HbFontFace>();

        public static HbFontFace DefaultFace { get; } = new HbFontFace("Monospace");

        public static int TabSize { get; set; } = 4;

        /// <summary>The face of the name and style (made on first use).</summary>
        public static HbFontFace GetFont(string _name, StyleFlags _style = StyleFlags.None)
        {
            if (string.IsNullOrEmpty(_name))
                return null;
            if (!ms_faces.TryGetValue((_name, _style), out var face))
                ms_faces[(_name, _style)] = face = new HbFontFace(_name, _style);
            return face;
        }

        public static HbFontFace GetFont(FontFaceInfo _info) => GetFont(_info?.Face);

        /// <summary>The font families the machine has, each with its faces (the default monospace one headless).</summary>
        public static Dictionary<string, FaceInfo[]> GetOrderedFontFamilies() =>
            new Dictionary<string, FaceInfo[]> { [DefaultFace.FaceInfo.FamilyName] = new[] { DefaultFace.FaceInfo } };

        public static void ResolvePlatformSpecificMonospaceFont(out string _face, out int _size)
        {
            _face = DefaultFace.FaceInfo.FullName;
            _size = 12;
        }
    }
}
