// Stands in for the GUI toolkit's grid (SolbeTec.GUI.Gadgets.Grid): rows and columns of cells, each cell a
// panel that holds the gadgets put in it ([column, row]); the row and column layouts are kept, nothing is
// laid out.
namespace SolbeTec.GUI.Gadgets
{
    public enum eGridLayoutMode
    {
        Star,
        Pixels,
        Auto,
        EM,
        REMOVED,
    }

    public enum eGridResizeMode
    {
        SEPARATORS,
        Dynamic,
    }

    /// <summary>A row's height or a column's width.</summary>
    public class GridLayout
    {
        public float Size { get; }
        public eGridLayoutMode Mode { get; }
        public bool Scaled { get; }

        /// <summary>Layouts from their text ("auto", "*", "2*", "100", "100px").</summary>
        public static GridLayout[] StringsToArray(string[] _layouts) => _layouts.Select(Parse).ToArray();

        private static GridLayout Parse(string _text)
        {
            string text = _text.Trim().ToLowerInvariant();
            if (text == "auto")
                return new GridLayout(0, eGridLayoutMode.Auto);
            if (text.EndsWith("*"))
                return new GridLayout(text.Length == 1 ? 1 : float.Parse(text.TrimEnd('*'), System.Globalization.CultureInfo.InvariantCulture), eGridLayoutMode.Star);
            return new GridLayout(float.Parse(text.Replace("px", ""), System.Globalization.CultureInfo.InvariantCulture), eGridLayoutMode.Pixels);
        }

        public GridLayout(float _size = 1.0f, eGridLayoutMode _mode = eGridLayoutMode.Star, bool _scaled = false)
        {
            Size = _size;
            Mode = _mode;
            Scaled = _scaled;
        }
    }

    public class Grid : GUIBase
    {
        private readonly List<List<ScrollPanel>> m_rows = new List<List<ScrollPanel>>();
        private List<GridLayout> m_rowLayout = new List<GridLayout>();
        private List<GridLayout> m_columnLayout = new List<GridLayout>();

        public eGridResizeMode GridResizeMode { get; set; }
        public GUIMeasurement RowSpacing { get; set; }

        public int NumRows => m_rows.Count;
        public int NumColumns => m_columnLayout.Count;

        public Grid() : this(1, 1)
        {
        }

        public Grid(int _columns, int _rows, string _styleName = null)
        {
            StyleName = _styleName;
            for (int c = 0; c < _columns; c++)
                m_columnLayout.Add(new GridLayout());
            for (int r = 0; r < _rows; r++)
                InsertRow(r, new GridLayout());
        }

        /// <summary>The panel of the cell.</summary>
        public ScrollPanel this[int _column, int _row] => m_rows[_row][_column];

        public GridLayout[] GridRowLayout
        {
            get => m_rowLayout.ToArray();
            set => m_rowLayout = value.ToList();
        }

        public GridLayout[] GridColumnLayout
        {
            get => m_columnLayout.ToArray();
            set => m_columnLayout = value.ToList();
        }

        public void InsertRow(int _index, GridLayout _layout)
        {
            var row = new List<ScrollPanel>();
            for (int c = 0; c < Math.Max(1, NumColumns); c++)
            {
                var cell = new ScrollPanel();
                row.Add(cell);
                AddGadget(cell);
            }
            m_rows.Insert(_index, row);
            m_rowLayout.Insert(_index, _layout);
        }

        /// <summary>Puts the gadget in the cell (row, column), adding rows and columns up to it.</summary>
        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rowSpan = 1, int _columnSpan = 1)
        {
            while (NumColumns <= _column)
            {
                m_columnLayout.Add(new GridLayout());
                foreach (var row in m_rows)
                {
                    var cell = new ScrollPanel();
                    row.Add(cell);
                    AddGadget(cell);
                }
            }
            while (NumRows <= _row)
                InsertRow(NumRows, new GridLayout());
            this[_column, _row].AddGadget(_gadget);
        }

        public void RemoveRow(int _index)
        {
            foreach (var cell in m_rows[_index])
                cell.Destroy();
            m_rows.RemoveAt(_index);
            m_rowLayout.RemoveAt(_index);
        }
    }
}
