// Stands in for the GUI toolkit's table row (SolbeTec.GUI.Gadgets.TableRow): a row of a table list, a cell per column,
// each cell holding that column's gadget (row.Gadgets[c].Gadgets[0]).
namespace SolbeTec.GUI.Gadgets
{
    public class TableRow : GUIBase
    {
        /// <summary>A row laid out from a layout (its gadgets are its children).</summary>
        public TableRow()
        {
        }

        public TableRow(GUIBase[] _gadgets)
        {
            foreach (var gadget in _gadgets)
            {
                var cell = new GUIBase("cell");
                cell.AddGadget(gadget);
                AddGadget(cell);
            }
        }

        /// <summary>The gadget of the column (null past the last).</summary>
        public GUIBase GetGadget(int _column) => _column < Gadgets.Count ? Gadgets[_column].Gadgets.FirstOrDefault() : null;

        public override string DisplayText => string.Join(" | ", Gadgets.Select(c => c.Gadgets.FirstOrDefault()?.DisplayText));
    }
}
