// Stands in for the GUI toolkit's grid row/column sizes (SolbeTec.GUI.GridLayout, eGridLayoutMode): kept, never
// laid out.
namespace SolbeTec.GUI
{
    public enum eGridLayoutMode
    {
        /// <summary>A share of the room left.</summary>
        Star,
        /// <summary>A fixed size in pixels.</summary>
        Pixels,
        /// <summary>The size of the content.</summary>
        Auto,
    }

    public class GridLayout
    {
        public float value;
        public eGridLayoutMode mode;

        public GridLayout(float _value, eGridLayoutMode _mode)
        {
            value = _value;
            mode = _mode;
        }
    }
}
