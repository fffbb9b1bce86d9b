// Stands in for the GUI toolkit's grid row/column size (SolbeTec.GUI.Gadgets.GridLayout): a value in a unit.
namespace SolbeTec.GUI.Gadgets
{
    public enum eGridLayoutMode
    {
        /// <summary>Pixels.</summary>
        Pixels,
        /// <summary>Pixels at the desktop's DPI.</summary>
        DPIPixels,
        /// <summary>A share of the space left.</summary>
        Star,
        Percentage,
        /// <summary>The size of the content.</summary>
        Auto,
        /// <summary>The largest content of the row or column.</summary>
        Max,
    }

    public struct GridLayout
    {
        public float value;
        public eGridLayoutMode mode;

        public GridLayout(float _value, eGridLayoutMode _mode)
        {
            value = _value;
            mode = _mode;
        }

        public GridLayout WithValue(float _value) => new GridLayout(_value, mode);
    }
}
