// Stands in for the GUI toolkit's grid (SolbeTec.GUI.Gadgets.Grid): a container of gadgets in rows and columns
// (kept with each child, not laid out).
namespace SolbeTec.GUI.Gadgets
{
    public enum eGridLayoutMode
    {
        Pixels,
        Star,
        Auto,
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

    public class Grid : GUIBase
    {
        public GridLayout[] GridColumnLayout { get; set; }
        public GridLayout[] GridRowLayout { get; set; }

        /// <summary>Where each child sits: (row, column, rows spanned, columns spanned).</summary>
        public Dictionary<GUIBase, (int, int, int, int)> Cells { get; } = new Dictionary<GUIBase, (int, int, int, int)>();

        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rowSpan = 1, int _columnSpan = 1)
        {
            AddGadget(_gadget);
            Cells[_gadget] = (_row, _column, _rowSpan, _columnSpan);
        }
    }
}
