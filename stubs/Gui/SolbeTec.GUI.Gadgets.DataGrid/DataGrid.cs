// Stands in for the GUI toolkit's data grid (SolbeTec.GUI.Gadgets.DataGrid.DataGrid): a tree of row objects shown in
// columns. The rows are the root objects and, under an expanded row, its children (ChildrenGetter); a column's cell
// shows what its AspectGetter gives for the row. The user's clicks and edits raise the grid's cell events; an edit
// that is not cancelled hands the typed text to the column's AspectPutter. Nothing is drawn.
using System.Collections;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.DataGrid
{
    public delegate void CellEditEvent(CellEditEventArgs _args);
    public delegate void CellClickEvent(CellClickEventArgs _args);
    public delegate bool CellKeyPressedEvent(object _rowObject, Key _key);

    public class DataGrid : GUIBase
    {
        private readonly List<DataGridColumn> m_columns = new List<DataGridColumn>();
        private readonly HashSet<string> m_expanded = new HashSet<string>();
        private IEnumerable<object> m_roots = new List<object>();
        private (int column, int row)? m_editing;

        public Func<object, IEnumerable> ChildrenGetter { get; set; }
        public Func<object, string> KeyNameGetter { get; set; }
        public Func<object, bool> CanExpandGetter { get; set; }
        /// <summary>The text shown when the grid has no rows.</summary>
        public string DisabledCaption { get; set; }

        public WeakEvent<CellEditEvent> OnCellEditStarting { get; } = new WeakEvent<CellEditEvent>();
        public WeakEvent<CellClickEvent> OnCellClick { get; } = new WeakEvent<CellClickEvent>();
        public WeakEvent<CellClickEvent> OnCellDoubleClick { get; } = new WeakEvent<CellClickEvent>();
        public WeakEvent<CellKeyPressedEvent> OnCellKeyPressed { get; } = new WeakEvent<CellKeyPressedEvent>();

        public DataGrid()
        {
            // Two columns until the owner sets its own.
            m_columns.Add(new DataGridColumn(""));
            m_columns.Add(new DataGridColumn(""));
        }

        public IEnumerable<object> RootObjects
        {
            get => m_roots;
            set => m_roots = value?.ToList() ?? new List<object>();
        }

        public void SetColumns(List<DataGridColumn> _columns)
        {
            m_columns.Clear();
            m_columns.AddRange(_columns);
        }

        public DataGridColumn GetColumn(int _index) => _index >= 0 && _index < m_columns.Count ? m_columns[_index] : null;

        /// <summary>The rows shown, in order: each root and, under an expanded row, its children.</summary>
        public List<object> Rows
        {
            get
            {
                var rows = new List<object>();
                foreach (var root in m_roots)
                    AddRow(rows, root, 0);
                return rows;
            }
        }

        private void AddRow(List<object> _rows, object _row, int _depth)
        {
            _rows.Add(_row);
            if (_depth < 16 && IsExpanded(_row) && ChildrenGetter?.Invoke(_row) is IEnumerable children)
                foreach (var child in children)
                    AddRow(_rows, child, _depth + 1);
        }

        private string Key(object _row) => KeyNameGetter?.Invoke(_row) ?? _row?.ToString();

        private bool IsExpanded(object _row) => m_expanded.Contains(Key(_row)) && (CanExpandGetter?.Invoke(_row) ?? true);

        public string CellText(object _row, int _column) => GetColumn(_column)?.CellText(_row);

        /// <summary>The grid reads its rows and cells again (they are read when shown: nothing is kept to rebuild).</summary>
        public void Rebuild(bool _keepExpanded = true)
        {
        }

        public override string DisplayText
        {
            get
            {
                var rows = Rows;
                if (rows.Count == 0)
                    return DisabledCaption;
                return string.Join("; ", rows.Select(r => string.Join(" = ", Enumerable.Range(0, m_columns.Count).Select(c => CellText(r, c)))));
            }
        }

        public void ToggleExpandRow(int _row)
        {
            var rows = Rows;
            if (_row < 0 || _row >= rows.Count || !(CanExpandGetter?.Invoke(rows[_row]) ?? false))
                return;
            var key = Key(rows[_row]);
            if (!m_expanded.Remove(key))
                m_expanded.Add(key);
        }

        /// <summary>The row object's shown text changed (nothing is drawn: the cells are read when shown).</summary>
        public void RefreshObject(object _row)
        {
        }

        /// <summary>The rows above the row object, its root first.</summary>
        public IEnumerable<object> GetParents(object _row)
        {
            var path = new List<object>();
            foreach (var root in m_roots)
                if (FindPath(root, _row, path, 0))
                    break;
            return path;
        }

        private bool FindPath(object _at, object _row, List<object> _path, int _depth)
        {
            if (_at == _row)
                return true;
            if (_depth >= 16 || !IsExpanded(_at) || !(ChildrenGetter?.Invoke(_at) is IEnumerable children))
                return false;
            _path.Add(_at);
            foreach (var child in children)
                if (FindPath(child, _row, _path, _depth + 1))
                    return true;
            _path.RemoveAt(_path.Count - 1);
            return false;
        }

        /// <summary>Starts editing the cell (unless the grid's OnCellEditStarting cancels it); the text typed next ends it.</summary>
        public void EditCell(int _column, int _row, bool _selectAll = false)
        {
            var rows = Rows;
            if (_row < 0 || _row >= rows.Count)
                return;
            var args = new CellEditEventArgs(rows[_row], _row, _column);
            OnCellEditStarting.Throw(args);
            m_editing = args.Cancel ? null : (_column, _row);
        }

        /// <summary>The user's typing ends the cell edit under way: the column's AspectPutter takes the text.</summary>
        public void Type(string _text)
        {
            if (m_editing is not (int column, int row))
                return;
            m_editing = null;
            var rows = Rows;
            if (row < rows.Count)
                GetColumn(column)?.AspectPutter?.Invoke(rows[row], _text);
        }

        /// <summary>The user's click on a cell (the row from 0, as the grid shows them).</summary>
        public void ClickCell(int _row, int _column, eMouseButtons _buttons = eMouseButtons.Left, bool _double = false)
        {
            var rows = Rows;
            if (_row < 0 || _row >= rows.Count)
                return;
            var args = new CellClickEventArgs(rows[_row], _row, _column, _buttons);
            (_double ? OnCellDoubleClick : OnCellClick).Throw(args);
        }

        /// <summary>A key pressed on the row.</summary>
        public bool PressCellKey(int _row, Key _key)
        {
            var rows = Rows;
            return _row >= 0 && _row < rows.Count && OnCellKeyPressed.Throw(rows[_row], _key) is true;
        }
    }
}
