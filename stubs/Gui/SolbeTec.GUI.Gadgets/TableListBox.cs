// Stands in for the GUI toolkit's table list (SolbeTec.GUI.Gadgets.TableListBox): a list box whose items are
// rows (TableRow) of gadgets in columns.
namespace SolbeTec.GUI.Gadgets
{
    public class TableListBox : ListBox
    {
        public TableRow AddRow(GUIBase[] _gadgets, GridLayout[] _columns)
        {
            var row = new TableRow(_gadgets);
            AddListItem(row);
            return row;
        }

        public void UpdateRowColouring()
        {
        }
    }
}
