// Stands in for the GUI toolkit's table (SolbeTec.GUI.Gadgets.TableGadget): a header of column headings over a list of
// rows (TableRow), one gadget per column. Nothing is drawn.
namespace SolbeTec.GUI.Gadgets
{
    public class TableGadget : GUIBase
    {
        public TableGadget()
        {
            Header = new Grid();
            ListBox = new TableListBox("table_list");
            AddGadget(Header);
            AddGadget(ListBox);
        }

        public Grid Header { get; }
        public TableListBox ListBox { get; }
        public string[] Headings { get; private set; } = new string[0];
        public int ItemCount => ListBox.ItemCount;

        public void SetHeadings(string[] _headings) => Headings = _headings;

        /// <summary>Headings made of gadgets: the texts they show.</summary>
        public void SetHeadings(GUIBase[] _headings) => Headings = _headings.Select(h => h.Descendants().Select(d => d.DisplayText).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? string.Empty).ToArray();

        public List<TableRow> GetRows() => ListBox.Items.OfType<TableRow>().ToList();

        public List<TableRow> GetSelectedRows() => ListBox.GadgetSelections.OfType<TableRow>().ToList();

        /// <summary>Takes out every row.</summary>
        public void ClearContents() => ListBox.RemoveAllListItems();

        /// <summary>Adds a row made elsewhere (e.g. from a layout) at the index.</summary>
        public void AddRow(TableRow _row, int _index, bool _a) => ListBox.AddListItem(_row, _index);

        /// <summary>Calls back on a mouse press in the table.</summary>
        public void AddMouseDownCallback(MouseEvent _callback) => OnMouseDown.DoEveryTime(_callback);

        /// <summary>The column widths the user set (headless: none to keep).</summary>
        public void SaveLayout(System.Xml.XmlElement _parentNode, System.Xml.XmlDocument _document)
        {
        }

        public void RestoreLayout(System.Xml.XmlNode _node)
        {
        }

        public void SetHeaderStyle(string _style)
        {
        }

        public TableRow AddRow(GUIBase[] _gadgets, GridLayout[] _columns, bool _a = true) => ListBox.AddRow(_gadgets, _columns);

        public TableRow GetRow(int _index) => ListBox.Items[_index] as TableRow;

        public void RemoveAllItems(bool _destroy) => ListBox.RemoveAllListItems(_destroy);

        public void RemoveListItem(int _index, bool _destroy) => ListBox.RemoveRow(_index);
    }
}
