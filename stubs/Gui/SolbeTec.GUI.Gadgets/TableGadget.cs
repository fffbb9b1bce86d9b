// Stands in for the GUI toolkit's table (SolbeTec.GUI.Gadgets.TableGadget): a header of column headings over a list of
// rows (TableRow), one gadget per column. Nothing is drawn.
namespace SolbeTec.GUI.Gadgets
{
    public class TableGadget : GUIBase
    {
        public TableGadget()
        {
            Header = new StackPanel();
            ListBox = new TableListBox("table_list");
            AddGadget(Header);
            AddGadget(ListBox);
        }

        public StackPanel Header { get; }
        public TableListBox ListBox { get; }
        public string[] Headings { get; private set; } = new string[0];
        public int ItemCount => ListBox.ItemCount;

        public void SetHeadings(string[] _headings) => Headings = _headings;

        public void SetHeaderStyle(string _style)
        {
        }

        public TableRow AddRow(GUIBase[] _gadgets, GridLayout[] _columns, bool _a = true) => ListBox.AddRow(_gadgets, _columns);

        public TableRow GetRow(int _index) => ListBox.Items[_index] as TableRow;

        public void RemoveAllItems(bool _destroy) => ListBox.RemoveAllListItems(_destroy);

        public void RemoveListItem(int _index, bool _destroy) => ListBox.RemoveRow(_index);
    }
}
