// Stands in for the GUI toolkit's grid column/row size (SolbeTec.GUI.GridLayout) and its modes.
namespace SolbeTec.GUI
{
    public enum eGridLayoutMode
    {
        Relative,
    }

    public class GridLayout
    {
        public float Size { get; }
        public eGridLayoutMode Mode { get; }

        public GridLayout(float _size, eGridLayoutMode _mode)
        {
            Size = _size;
            Mode = _mode;
        }
    }
}
