// Stands in for the GUI toolkit's table row (SolbeTec.GUI.Gadgets.TableRow): a row of gadgets, one a column.
namespace SolbeTec.GUI.Gadgets
{
    public class TableRow : GUIBase
    {
        public TableRow(GUIBase[] _gadgets)
        {
            foreach (var gadget in _gadgets)
                AddGadget(gadget);
        }

        public GUIBase GetGadget(int _column) => _column < Gadgets.Count ? Gadgets[_column] : null;

        public override string DisplayText => string.Join(" | ", Gadgets.Select(g => g.DisplayText));
    }
}
