// Stands in for the GUI toolkit's table list (SolbeTec.GUI.Gadgets.TableListBox): a list box whose items are rows
// (TableRow) of gadgets in columns; rows are picked as list items are.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TableListBox : ListBox
    {
        public TableListBox()
        {
        }

        public TableListBox(string _name) : base(_name)
        {
        }

        /// <summary>Whether the selected row is shown highlighted (nothing is drawn).</summary>
        public bool HighlightSelected { get; set; } = true;

        /// <summary>Raised with the old and new index when a row is moved (MoveListItem, or the user's drag).</summary>
        public WeakEvent<Action<int, int>> OnGadgetMoved { get; } = new WeakEvent<Action<int, int>>();

        /// <summary>Moves the row to the index.</summary>
        public void MoveListItem(GUIBase _item, int _index)
        {
            int old = Items.IndexOf(_item);
            if (old < 0)
                return;
            Items.RemoveAt(old);
            Items.Insert(Math.Min(_index, Items.Count), _item);
            OnGadgetMoved.Throw(old, _index);
        }

        /// <summary>Scrolls the row into view (headless: nothing to scroll).</summary>
        public void ScrollToItem(GUIBase _item)
        {
        }

        /// <summary>Several rows can be selected at once.</summary>
        public bool MultiSelect { get; set; }

        public TableRow AddRow(GUIBase[] _gadgets, GridLayout[] _columns)
        {
            var row = new TableRow(_gadgets);
            AddListItem(row);
            return row;
        }

        public List<GUIBase> GetRows() => Items.ToList();

        public TableRow GetRow(int _index) => Items[_index] as TableRow;

        /// <summary>The rows, in order.</summary>
        public IReadOnlyList<GUIBase> Rows => Items.ToList();

        /// <summary>Takes out the row at the index (nothing when there is none there).</summary>
        public void RemoveRow(int _index)
        {
            if (_index >= 0 && _index < Items.Count)
                RemoveListItem(Items[_index]);
        }

        /// <summary>Alternating row colours: nothing is drawn.</summary>
        public void UpdateRowColouring()
        {
        }
    }
}
