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
    }
}
