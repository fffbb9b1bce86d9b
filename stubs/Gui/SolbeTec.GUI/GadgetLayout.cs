// Stands in for the GUI toolkit's laid-out areas of a gadget (SolbeTec.GUI): headless, the areas are the gadget's own
// rectangles and positions convert one to one.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public class GadgetLayout : GUILayout
    {
        private readonly GUIBase m_gadget;

        public GadgetLayout(GUIBase _gadget)
        {
            m_gadget = _gadget;
        }

        public rect AbsoluteContentRect => m_gadget.AbsoluteContentRect;
        public point AbsoluteParentPosition => new point(m_gadget.AbsoluteContentRect.x, m_gadget.AbsoluteContentRect.y);
        public rect ChildAreaRect => m_gadget.RelativeContentRect;
        public rect AbsoluteClipRect => m_gadget.AbsoluteClipRect;

        public float ConvertRelativeValueToChildSpace(float _value) => _value;

        public rect GetRelativeAreaRect(int _index) => m_gadget.RelativeContentRect;

        public override void ConvertScreenPositionToRelative(float _x, float _y, out float _rx, out float _ry)
        {
            _rx = _x - m_gadget.AbsoluteContentRect.x;
            _ry = _y - m_gadget.AbsoluteContentRect.y;
        }

        public void ConvertRelativePositionToGadgetOrigin(float _x, float _y, out float _ox, out float _oy)
        {
            _ox = _x;
            _oy = _y;
        }

        public void AdjustAreaPositions(float _x, float _y)
        {
        }

        /// <summary>Grows or shrinks the gadget's area (headless: nothing is laid out).</summary>
        public void AdjustAreaDimensions(float _dpiFactor, float _width, float _height, bool _fromCentre)
        {
        }

        /// <summary>Asks for the absolute positions to be laid out again.</summary>
        public bool DirtyAbsoluteLayout { get; set; }

        /// <summary>How far the gadget's children are scrolled (none headless).</summary>
        public float ClipOffsetX { get; set; }
        public float ClipOffsetY { get; set; }

        /// <summary>A point relative to the gadget in the space of its children (scrolled).</summary>
        public void ConvertRelativePositionToChildSpace(float _x, float _y, out float _childX, out float _childY)
        {
            _childX = _x + ClipOffsetX;
            _childY = _y + ClipOffsetY;
        }
    }
}
