using SolbeTec.Graphics;
using SolbeTec.Resources;

namespace SolbeTec.Utils
{
    /// <summary>Textures the editors make and preview (no file declares the class; written from its callers).</summary>
    public static class TextureHelper
    {
        /// <summary>
        /// A font's glyph texture, rasterised from its settings: the headless IDE has no font rasteriser (the GUI
        /// layer's), so there is none to show.
        /// </summary>
        public static TextureRef GenerateFontTexture(GMFont _font) => null;

        /// <summary>The largest texture side the renderer takes (the headless renderer's limit).</summary>
        public static int GetTextureMaxSize() => 16384;
    }
}
