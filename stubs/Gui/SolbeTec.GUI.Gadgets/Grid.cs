// Stands in for the GUI toolkit's grid (SolbeTec.GUI.Gadgets.Grid): a container whose children sit in cells; the
// row and column layouts are kept (nothing is laid out headless).
namespace SolbeTec.GUI.Gadgets
{
    public class Grid : GUIBase
    {
        public GridLayout[] GridColumnLayout { get; set; }
        public GridLayout[] GridRowLayout { get; set; }

        public Grid() : this(1, 1)
        {
        }

        public Grid(int _columns, int _rows, string _name = null) : base(_name)
        {
            GridColumnLayout = new GridLayout[_columns];
            GridRowLayout = new GridLayout[_rows];
        }
    }
}
