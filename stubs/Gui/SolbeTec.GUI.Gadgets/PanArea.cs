// Stands in for the GUI toolkit's pannable, zoomable view (SolbeTec.GUI.Gadgets.PanArea): its view settings,
// kept; nothing is drawn.
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.GUI.Gadgets
{
    public class PanArea : GUIBase
    {
        public class ViewLayout
        {
            public float ClipOffsetX { get; set; }
            public float ClipOffsetY { get; set; }
            public float ClipScale { get; set; } = 1;
        }

        public ViewLayout Layout { get; } = new ViewLayout();
        public TextureRef FrameTexture { get; set; }

        public WeakEvent<RenderEvent> OnClientRender { get; } = new WeakEvent<RenderEvent>();

        /// <summary>The area that a centred fit shows: the gadget's own (none, headless).</summary>
        protected virtual void GetCentreFitArea(out float _width, out float _height, out float _centreX, out float _centreY)
        {
            _width = _height = _centreX = _centreY = 0;
        }

        /// <summary>Zooms and pans so that the area of GetCentreFitArea fills the view.</summary>
        public void ZoomCentreFit()
        {
            GetCentreFitArea(out _, out _, out var x, out var y);
            Layout.ClipOffsetX = x;
            Layout.ClipOffsetY = y;
        }
    }
}
