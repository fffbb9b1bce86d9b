// Stands in for the GUI toolkit's document window (SolbeTec.GUI.Gadgets.Documents.DocumentWindow): a window of columns,
// each a tab control of documents.
namespace SolbeTec.GUI.Gadgets.Documents
{
    public class DocumentWindow : Window
    {
        private readonly List<TabControl> m_columns = new List<TabControl> { new TabControl() };

        public int ColumnCount => m_columns.Count;

        public TabControl GetTabControl(int _column) => m_columns[_column];

        /// <summary>The column whose tab was shown last.</summary>
        public TabControl GetActiveTabControl() => m_columns.OrderByDescending(c => c.ActiveTab?.ActiveTimestamp ?? DateTime.MinValue).First();
    }
}
