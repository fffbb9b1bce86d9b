// Stands in for the GUI toolkit's frame image (SolbeTec.GUI.GUIFrame): an image drawn in nine slices (its border sizes)
// over an area; the texture is named, never drawn.
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.GUI
{
    public class GUIFrame
    {
        private string m_name;

        public string FrameName
        {
            get => m_name;
            set
            {
                m_name = value;
                FrameTexture = string.IsNullOrEmpty(value) ? null : new TextureRef(value);
            }
        }

        /// <summary>The border sizes of the slices (left, top, right, bottom).</summary>
        public rect Sizes { get; set; }
        public TextureRef FrameTexture { get; private set; }
        public bool Valid => FrameTexture != null;

        public void RenderFrame(float _x, float _y, float _w, float _h, Colour _colour, float _scale)
        {
        }
    }
}
