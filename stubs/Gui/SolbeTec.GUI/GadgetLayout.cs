// Stands in for the GUI toolkit's layout of a gadget (GUIBase.Layout): the adjustments a handler makes to the
// area it was given are kept; nothing is laid out.
namespace SolbeTec.GUI
{
    public class GadgetLayout
    {
        public bool DirtyAbsoluteLayout { get; set; }
        public float WidthAdjustment { get; private set; }
        public float HeightAdjustment { get; private set; }
        public float XAdjustment { get; private set; }
        public float YAdjustment { get; private set; }

        public void AdjustAreaDimensions(float _dpiFactor, float _width, float _height, bool _fromCentre)
        {
            WidthAdjustment = _width;
            HeightAdjustment = _height;
        }

        public void AdjustAreaPositions(float _x, float _y)
        {
            XAdjustment = _x;
            YAdjustment = _y;
        }
    }
}
