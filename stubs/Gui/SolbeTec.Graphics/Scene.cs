// Stands in for the renderer's drawing calls (SolbeTec.Graphics.Scene): headless, nothing is drawn.
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public static class Scene
    {
        public static void DrawTexturedQuadRegion(TextureRef _texture, rect _area, rect _region)
        {
        }

        public static void DrawTexturedQuad(TextureRef _texture, point _position)
        {
        }
    }
}
