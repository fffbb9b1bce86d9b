// Stands in for the GUI toolkit's data list box (SolbeTec.GUI.Gadgets.DataListBox<T>): a list of data items
// (SourceList), shown filtered and sorted (SortFilterItems) as one row gadget each (CreateItemGadget,
// InitItemGadget), rebuilt at the next frame after RequestRefresh/RequestUpdateGadgets; a mouse press on a
// row (the user's click) selects its item and raises OnSelectionChanged.
namespace SolbeTec.GUI.Gadgets
{
    public abstract class DataListBox<T> : ScrollPanel where T : class
    {
        private List<T> m_sourceList;
        private readonly List<T> m_selected = new List<T>();
        private readonly Dictionary<T, GUIBase> m_rows = new Dictionary<T, GUIBase>();
        private bool m_refreshQueued;

        public bool DeselectOnClick { get; set; }

        public event Action<List<T>> OnSelectionChanged;

        protected DataListBox(bool _multiSelect)
        {
        }

        /// <summary>The items (null: none yet); setting it rebuilds the rows.</summary>
        public List<T> SourceList
        {
            get => m_sourceList;
            set
            {
                m_sourceList = value;
                m_selected.RemoveAll(i => m_sourceList == null || !m_sourceList.Contains(i));
                RequestRefresh();
            }
        }

        /// <summary>The items shown, in order.</summary>
        public IReadOnlyList<T> ShownItems => m_rows.Keys.ToList();

        public IReadOnlyList<T> SelectedItems => m_selected.ToList();

        protected virtual int RowHeight() => 20;
        protected virtual IEnumerable<T> SortFilterItems(IEnumerable<T> _in) => _in;
        protected abstract GUIBase CreateItemGadget();
        protected abstract void InitItemGadget(GUIBase _gadget, T _item, bool _itemNewThisTime);

        public void RequestRefresh()
        {
            if (m_refreshQueued)
                return;
            m_refreshQueued = true;
            WindowManager.DoLaterOnMainThread(Refresh);
        }

        public void RequestUpdateGadgets() => RequestRefresh();

        public void SelectItem(T _item)
        {
            m_selected.Clear();
            if (_item != null)
                m_selected.Add(_item);
            OnSelectionChanged?.Invoke(m_selected.ToList());
        }

        private void Refresh()
        {
            m_refreshQueued = false;
            if (Destroyed)
                return;
            var shown = SortFilterItems(m_sourceList ?? new List<T>()).ToList();
            foreach (var (item, row) in m_rows.ToList())
            {
                if (!shown.Contains(item))
                {
                    row.Destroy();
                    m_rows.Remove(item);
                }
            }
            foreach (var item in shown)
            {
                bool isNew = !m_rows.TryGetValue(item, out var row);
                if (isNew)
                {
                    row = CreateItemGadget();
                    var rowItem = item;
                    row.OnMouseDown.DoEveryTime((_x, _y, _buttons) => SelectItem(rowItem));
                    m_rows[item] = row;
                }
                RemoveGadget(row);
                AddGadget(row);
                InitItemGadget(row, item, isNew);
            }
        }
    }
}
