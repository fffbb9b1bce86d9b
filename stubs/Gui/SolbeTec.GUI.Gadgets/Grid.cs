// Stands in for the GUI toolkit's grid (SolbeTec.GUI.Gadgets.Grid): a container whose children sit in cells ([column,
// row]; a gadget added to the grid itself goes in the first empty cell, else the last); the row and column sizes are
// kept (nothing is laid out headless).
using System.Xml;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    /// <summary>A cell of a grid (column x, row y).</summary>
    public sealed record GridCell(int x, int y);

    public class Grid : GUIBase
    {
        /// <summary>A gadget spanning cells.</summary>
        public sealed class CellSpanInfo
        {
            public (int x, int y) cellLocation;
            public (int x, int y) spanSize = (1, 1);
            public GUIBase gadget;
            public int columns;
            public int rows;
        }

        private readonly Dictionary<GUIBase, (int x, int y)> m_cells = new Dictionary<GUIBase, (int x, int y)>();

        public List<CellSpanInfo> CellSpanGadgets { get; } = new List<CellSpanInfo>();

        public Grid() : this(1, 1)
        {
        }

        /// <summary>A one-cell grid of the name and style.</summary>
        public Grid(string _name, string _styleName) : this(1, 1, _styleName)
        {
            LayoutID = new LayoutID(_name);
        }

        public Grid(int _columns, int _rows, string _styleName = null)
        {
            StyleName = _styleName;
            GridColumnLayout = Enumerable.Repeat(new GridLayout(1, eGridLayoutMode.Star), _columns).ToArray();
            GridRowLayout = Enumerable.Repeat(new GridLayout(1, eGridLayoutMode.Star), _rows).ToArray();
        }

        /// <summary>The sizes of the columns and rows (one entry each).</summary>
        public GridLayout[] GridColumnLayout { get; set; }
        public GridLayout[] GridRowLayout { get; set; }

        /// <summary>The space between rows (kept, nothing is laid out).</summary>
        public GUIMeasurement RowSpacing { get; set; }

        public int NumColumns => GridColumnLayout.Length;
        public int NumRows => GridRowLayout.Length;
        /// <summary>The gadgets of the cells, in order.</summary>
        public List<GUIBase> GridCells => Gadgets.ToList();

        /// <summary>The gadget in the cell (column, row): an empty cell gadget is made for a cell that has none.</summary>
        public GUIBase this[int _column, int _row]
        {
            get => m_cells.FirstOrDefault(c => c.Value == (_column, _row)).Key ?? AddCell(_row, _column);
            set
            {
                foreach (var old in m_cells.Where(c => c.Value == (_column, _row)).Select(c => c.Key).ToList())
                    RemoveGadget(old);
                if (value != null)
                    AddChildGadget(value, _row, _column);
            }
        }

        private GUIBase AddCell(int _row, int _column)
        {
            var cell = new GUIBase($"cell_{_row}_{_column}");
            AddChildGadget(cell, _row, _column);
            return cell;
        }

        /// <summary>Adds the gadget in the cell (row, column), spanning the rows and columns.</summary>
        public void AddGadget(GUIBase _gadget, int _row, int _column, int _rows, int _columns) => AddChildGadget(_gadget, _row, _column, _rows, _columns);

        /// <summary>Adds the gadget in the cell (row, column), spanning the rows.</summary>
        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rows) => AddChildGadget(_gadget, _row, _column, _rows, 1);

        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rows, int _columns)
        {
            AddChildGadget(_gadget, _row, _column);
            if (_columns > 1 || _rows > 1)
                CellSpanGadgets.Add(new CellSpanInfo { cellLocation = (_column, _row), gadget = _gadget, columns = _columns, rows = _rows, spanSize = (_columns, _rows) });
        }

        /// <summary>Adds the gadget in the cell (row, column).</summary>
        public void AddChildGadget(GUIBase _gadget, int _row, int _column)
        {
            base.AddGadget(_gadget);
            m_cells[_gadget] = (_column, _row);
        }

        /// <summary>Adds the gadget in the first cell (row by row) that holds none, else in the last cell.</summary>
        public override void AddGadget(GUIBase _gadget)
        {
            if (_gadget == null || NumColumns == 0 || NumRows == 0)
            {
                base.AddGadget(_gadget);
                return;
            }
            var taken = m_cells.Where(c => c.Key != _gadget).Select(c => c.Value).ToHashSet();
            var free = Enumerable.Range(0, NumRows).SelectMany(y => Enumerable.Range(0, NumColumns).Select(x => (x, y))).Where(c => !taken.Contains(c)).ToList();
            var (column, row) = free.Count > 0 ? free[0] : (NumColumns - 1, NumRows - 1);
            AddChildGadget(_gadget, row, column);
        }

        public override bool RemoveGadget(GUIBase _gadget)
        {
            bool removed = base.RemoveGadget(_gadget);
            if (_gadget != null)
                m_cells.Remove(_gadget);
            return removed;
        }

        /// <summary>The cell of the gadget (or of the gadget holding it, when recursive); null when it is in none.</summary>
        public GridCell GadgetGridLocation(GUIBase _gadget, bool _recursive = false)
        {
            for (var g = _gadget; g != null; g = _recursive ? g.Parent : null)
                if (m_cells.TryGetValue(g, out var cell))
                    return new GridCell(cell.x, cell.y);
            return null;
        }

        public void InsertColumn(int _index, GridLayout _layout)
        {
            var columns = GridColumnLayout.ToList();
            columns.Insert(Math.Clamp(_index, 0, columns.Count), _layout);
            GridColumnLayout = columns.ToArray();
            foreach (var gadget in m_cells.Keys.ToList())
                if (m_cells[gadget].x >= _index)
                    m_cells[gadget] = (m_cells[gadget].x + 1, m_cells[gadget].y);
        }

        public void InsertRow(int _index, GridLayout _layout)
        {
            var rows = GridRowLayout.ToList();
            rows.Insert(Math.Clamp(_index, 0, rows.Count), _layout);
            GridRowLayout = rows.ToArray();
            foreach (var gadget in m_cells.Keys.ToList())
                if (m_cells[gadget].y >= _index)
                    m_cells[gadget] = (m_cells[gadget].x, m_cells[gadget].y + 1);
        }

        public void RemoveColumn(int _index)
        {
            if (_index < 0 || _index >= NumColumns)
                return;
            GridColumnLayout = GridColumnLayout.Where((_, i) => i != _index).ToArray();
            foreach (var gadget in m_cells.Where(c => c.Value.x == _index).Select(c => c.Key).ToList())
                gadget.Destroy();
            foreach (var gadget in m_cells.Keys.ToList())
                if (m_cells[gadget].x > _index)
                    m_cells[gadget] = (m_cells[gadget].x - 1, m_cells[gadget].y);
        }

        public void RemoveRow(int _index)
        {
            if (_index < 0 || _index >= NumRows)
                return;
            GridRowLayout = GridRowLayout.Where((_, i) => i != _index).ToArray();
            foreach (var gadget in m_cells.Where(c => c.Value.y == _index).Select(c => c.Key).ToList())
                gadget.Destroy();
            foreach (var gadget in m_cells.Keys.ToList())
                if (m_cells[gadget].y > _index)
                    m_cells[gadget] = (m_cells[gadget].x, m_cells[gadget].y - 1);
        }

        public void AddGadget(GUIBase _gadget, int _row, int _column) => AddChildGadget(_gadget, _row, _column);

        /// <summary>Takes out the splitters.</summary>
        public void RemoveSplitters()
        {
            foreach (var splitter in Gadgets.OfType<GridSplitter>().ToList())
                RemoveGadget(splitter);
        }

        /// <summary>The splitter in the cell, or null.</summary>
        public GridSplitter FindSplitter(int _x, int _y) => Gadgets.OfType<GridSplitter>().FirstOrDefault(s => m_cells.TryGetValue(s, out var c) && c == (_x, _y));

        /// <summary>A splitter between cells (the user drags it to resize them).</summary>
        public GridSplitter AddSplitter(eGUIDirection _direction, int _x, int _y, int _columns, int _rows)
        {
            var splitter = new GridSplitter();
            AddChildGadget(splitter, _y, _x);
            return splitter;
        }

        public void Load(XmlElement _node)
        {
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _document)
        {
            var node = _document.CreateElement("grid");
            _parentNode?.AppendChild(node);
            return node;
        }

        /// <summary>Moves a column (its size and the gadgets in it) to another place; the columns between shift over.</summary>
        public void MoveColumn(int _from, int _to)
        {
            if (_from == _to || _from < 0 || _to < 0 || _from >= NumColumns || _to >= NumColumns)
                return;
            var layout = GridColumnLayout.ToList();
            var moved = layout[_from];
            layout.RemoveAt(_from);
            layout.Insert(_to, moved);
            GridColumnLayout = layout.ToArray();
            foreach (var cell in m_cells.ToList())
            {
                int x = cell.Value.x;
                int nx = x == _from ? _to : _from < _to && x > _from && x <= _to ? x - 1 : _from > _to && x >= _to && x < _from ? x + 1 : x;
                m_cells[cell.Key] = (nx, cell.Value.y);
            }
        }
    }
}
