// Stands in for the renderer's scene (SolbeTec.Graphics.Scene) and texture cache: headless, no image is drawn.
using Core.CoreOS.Graphics;
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public static class Scene
    {
        public enum eImageStretchAndAlignment
        {
            Middle,
            Center,
        }

        /// <summary>Draws the image file in the rectangle: headless, nothing is drawn.</summary>
        public static CachedTextureManager.DrawImageFromFileResult DrawImageFromFile(string _path, rect _area, eImageStretchAndAlignment _align,
            RendererTextureFlags _flags, RendererTextureMode _mode) => CachedTextureManager.DrawImageFromFileResult.NotDrawn;
    }

    public static class CachedTextureManager
    {
        public enum DrawImageFromFileResult
        {
            Succeeded,
            NotDrawn,
        }
    }
}
