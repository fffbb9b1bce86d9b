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
            internal GUIBase Owner { get; set; }

            /// <summary>A point of the view (relative to the gadget) in the space of its children (panned and zoomed).</summary>
            public void ConvertRelativePositionToChildSpace(float _x, float _y, out float _childX, out float _childY)
            {
                _childX = _x / ClipScale + ClipOffsetX;
                _childY = _y / ClipScale + ClipOffsetY;
            }

            /// <summary>A point of the screen relative to the gadget.</summary>
            public void ConvertScreenPositionToRelative(float _x, float _y, out float _relX, out float _relY)
            {
                var area = Owner?.AbsoluteContentRect;
                _relX = _x - (area?.x ?? 0f);
                _relY = _y - (area?.y ?? 0f);
            }
        }

        public enum PanDestination
        {
            CenterNode,
            ForceNodeToTop,
        }

        public new ViewLayout Layout { get; }

        public PanArea()
        {
            Layout = new ViewLayout { Owner = this };
        }

        /// <summary>Where the view is panned to (the child space's point at its top left).</summary>
        public point Pan
        {
            get => new point(Layout.ClipOffsetX, Layout.ClipOffsetY);
            set
            {
                Layout.ClipOffsetX = value?.x ?? 0f;
                Layout.ClipOffsetY = value?.y ?? 0f;
            }
        }

        /// <summary>The view's scale (1: none).</summary>
        public float Zoom
        {
            get => Layout.ClipScale;
            set
            {
                Layout.ClipScale = Math.Clamp(value, 0.1f, 10f);
                OnZoomFinished.Throw(Layout.ClipScale);
            }
        }

        /// <summary>Whether the view draws (off while its children are being placed).</summary>
        public bool AllowRender { get; set; } = true;

        /// <summary>The gadget showing the zoom (none headless).</summary>
        public GUIBase ZoomWidget { get; } = new GUIBase();

        public WeakEvent<Action<eGUIDirection, float>> OnScroll { get; } = new WeakEvent<Action<eGUIDirection, float>>();
        public WeakEvent<Action<float>> OnZoomFinished { get; } = new WeakEvent<Action<float>>();

        public void ZoomIn() => Zoom *= 1.25f;
        public void ZoomOut() => Zoom /= 1.25f;
        public void ZoomReset() => Zoom = 1f;

        /// <summary>Pans to the point (and zooms by the amount given) at once.</summary>
        protected void PanAreaZoom(PanDestination _destination, float _x, float _y, float _zoomChange)
        {
            Pan = new point(_x, _y);
            if (_zoomChange != 0f)
                Zoom += _zoomChange;
        }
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
