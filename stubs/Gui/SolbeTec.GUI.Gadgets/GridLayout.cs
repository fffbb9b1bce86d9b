// Stands in for the GUI toolkit's grid row/column size (SolbeTec.GUI.Gadgets.GridLayout).
namespace SolbeTec.GUI.Gadgets
{
    public enum eGridLayoutMode
    {
        Pixels,
        DPIPixels,
        Star,
        Percentage,
        Auto,
        Max,
    }

    public struct GridLayout
    {
        public float Value;
        public eGridLayoutMode Mode;

        public GridLayout(float _value, eGridLayoutMode _mode)
        {
            Value = _value;
            Mode = _mode;
        }
    }
}
