// Stands in for the graphics layer's drawing calls (SolbeTec.Graphics.Scene): headless, nothing is drawn (the
// render events that call these are never raised).
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public static class Scene
    {
        public static void DrawQuad(float _x, float _y, float _w, float _h, Colour[] _colours)
        {
        }

        public static void DrawBox(float _x, float _y, float _w, float _h, Colour _colour)
        {
        }

        public static void DrawTexturedQuadRegion(TextureRef _texture, rect _destination, rect _source, Colour _colour = null)
        {
        }
    }
}
