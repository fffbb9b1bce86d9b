/*
 * Draws a node's title bar: a square icon inset inside the content area and, when a font is given,
 * the node's name to its right, vertically centred.
 */
#region Using

using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.Graphics;

#endregion // Using

namespace SolbeTec.Plugins.GMLVisual.Gadgets
{
    internal static class DnDTitleBarRenderer
    {
        public static void Render(DnDNode _node, FontTTF _font, Colour _iconColor, rect _contentarea)
        {
            // Draw icon
            TextureRef icon = _node.Icon;
            // The icon's side is h-8, placed 2 in from the left and 4 down from the top; for h=24
            // it is 16x16 at (x+2, y+4).
            Scene.DrawTexturedQuadRegion(icon,
                new rect(_contentarea.x + 2, _contentarea.y + 4, _contentarea.h - 8, _contentarea.h - 8, true),
                new rect(0, 0, icon.width, icon.height, true),
                _iconColor);

            if (_font != null)
            {
                // Draw name
                _contentarea.x += _contentarea.h - 1;
                // A non-null OverriddenName wins over the localised Name.
                Graphics.TextRenderer.DrawText(_node.OverriddenName ?? Language.GetString(_node.Name),
                    _contentarea.x, _contentarea.y + (int) (_contentarea.h*0.5f),
                    _font.FontForCurrentDPI());
                _contentarea.x -= _contentarea.h - 1;
            }
        }
    }
}
