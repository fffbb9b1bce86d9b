// Stands in for the graphics layer's text drawing (SolbeTec.Graphics.TextRenderer), headless: text drawn on a gadget
// is kept as the gadget's text (GUIBase.RenderedText).
using SolbeTec.GUI;

namespace SolbeTec.Graphics
{
    public static class TextRenderer
    {
        /// <summary>Draws the text on the gadget being drawn: it is added to the gadget's text.</summary>
        public static void DrawText(string _text, float _x, float _y, FontTTF _font, eFontAlign _vertical, eFontAlign _horizontal)
        {
            var target = GUIBase.Rendering;
            if (target != null)
                target.RenderedText = target.RenderedText == null ? _text : target.RenderedText + "\n" + _text;
        }

        public static void DrawText(string _text, float _x, float _y, FontTTF _font, eFontAlign _vertical, eFontAlign _horizontal, SolbeTec.Core.Utils.Colour _colour) =>
            DrawText(_text, _x, _y, _font, _vertical, _horizontal);

        public static void DrawText(string _text, float _x, float _y, FontTTF _font) => DrawText(_text, _x, _y, _font, eFontAlign.Left, eFontAlign.Top);

        /// <summary>Draws an editor's lines (their render data: the text) in its style.</summary>
        public static void DrawText(object _renderData, SolbeTec.Core.Utils.point _position, float _scale, ITextStyleConfig _style, bool _showCursor, eFontAlign _align) =>
            DrawText(_renderData?.ToString(), _position?.x ?? 0f, _position?.y ?? 0f, null, _align, _align);
    }
}
