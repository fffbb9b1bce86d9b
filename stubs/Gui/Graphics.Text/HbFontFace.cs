// Stands in for the renderer's font face (Graphics.Text.HbFontFace). Font rasterising is not available (its library
// is not served): a face is a name and style with plain monospace metrics (advance 0.6 em, line height 1.2 em).
using SharpFont;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace Graphics.Text
{
    public class HbFontFace
    {
        public HbFontManager.FaceInfo FaceInfo { get; }
        public StyleFlags Style { get; }
        public bool IsMonospaced => FaceInfo.IsMonospaced;

        public HbFontFace(string _name, StyleFlags _style = StyleFlags.None)
        {
            FaceInfo = new HbFontManager.FaceInfo { FullName = _name, FamilyName = _name };
            Style = _style;
        }

        private static float Pixels(int _size, Dpi _dpi) => _size * (_dpi.Value <= 0 ? 1f : _dpi.Value / 72f);

        public float GetGlyphWidth(char _c, int _size, Dpi _dpi) => MathF.Round(Pixels(_size, _dpi) * 0.6f);

        public float GetStringWidth(string _text, int _size, Dpi _dpi) => (_text?.Length ?? 0) * GetGlyphWidth(' ', _size, _dpi);

        public int GetLineHeight(int _size, Dpi _dpi) => (int)MathF.Ceiling(Pixels(_size, _dpi) * 1.2f);

        public int GetLineHeight(float _size, Dpi _dpi) => GetLineHeight((int)_size, _dpi);

        public bool IsIconFont => FaceInfo.IsIconFont;
    }
}
