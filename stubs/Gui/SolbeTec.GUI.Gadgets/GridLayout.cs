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
        /// <summary>Font heights.</summary>
        EM,
        /// <summary>The row or column is taken out (no size).</summary>
        REMOVED,
    }

    public struct GridLayout
    {
        public float value;
        public eGridLayoutMode mode;
        /// <summary>Scaled by the screen's DPI.</summary>
        public bool scaled;

        public GridLayout(float _value, eGridLayoutMode _mode = eGridLayoutMode.Star, bool _scaled = false)
        {
            value = _value;
            mode = _mode;
            scaled = _scaled;
        }

        public GridLayout WithValue(float _value) => new GridLayout(_value, mode, scaled);
    }
}
