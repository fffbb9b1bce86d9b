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
        /// <summary>Between a least and a most size.</summary>
        MinMax,
        /// <summary>Font heights.</summary>
        EM,
        /// <summary>The row or column is taken out (no size).</summary>
        REMOVED,
        /// <summary>A share of the size of the grid, in hundredths (022's rows of target check boxes).</summary>
        Relative,
        Fill = Star,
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

        public float Size => value;
        public eGridLayoutMode Mode => mode;

        /// <summary>Layouts from their text forms: "auto", "*" or "N*" (shares), "N" or "Npx" (pixels).</summary>
        public static GridLayout[] StringsToArray(string[] _layouts) => _layouts.Select(Parse).ToArray();

        public static GridLayout Parse(string _text)
        {
            string text = _text.Trim().ToLowerInvariant();
            if (text == "auto")
                return new GridLayout(0, eGridLayoutMode.Auto);
            if (text.EndsWith("*"))
                return new GridLayout(text.Length == 1 ? 1 : float.Parse(text.TrimEnd('*'), System.Globalization.CultureInfo.InvariantCulture), eGridLayoutMode.Star);
            if (text.EndsWith("%"))
                return new GridLayout(float.Parse(text.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture), eGridLayoutMode.Percentage);
            return new GridLayout(float.Parse(text.Replace("px", ""), System.Globalization.CultureInfo.InvariantCulture), eGridLayoutMode.Pixels);
        }

        /// <summary>A layout of the measurement's size (in pixels, unless it is a percentage).</summary>
        public GridLayout(GUIMeasurement _size) : this(_size?.value ?? 0f, _size?.mode == eGUIMeasurementMode.Percentage ? eGridLayoutMode.Percentage : eGridLayoutMode.Pixels)
        {
        }

        public GridLayout WithValue(float _value) => new GridLayout(_value, mode, scaled);
    }
}
