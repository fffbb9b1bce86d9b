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

        public DocumentWindow()
        {
            AddGadget(m_columns[0]);
        }

        /// <summary>A new document window with the flags, placed in the area (null: anywhere).</summary>
        public DocumentWindow(eWindowFlags _flags, SolbeTec.Core.Utils.rect _area, bool _a = false) : base(_flags)
        {
            AddGadget(m_columns[0]);
        }

        /// <summary>Whether the window fills its desktop (never headless).</summary>
        public bool IsFullscreen() => false;

        /// <summary>The document window of the workspace to open code in (a new one when it has none; _created says which).</summary>
        public static DocumentWindow FindOrCreateEditorWindow(out bool _created, Gadgets.TabItem _workspace, bool _focus)
        {
            var window = WindowManager.Instance.Windows.OfType<DocumentWindow>().LastOrDefault();
            _created = window == null;
            if (_created)
            {
                window = new DocumentWindow();
                WindowManager.Instance.AddWindow(window, _focus);
            }
            return window;
        }

        /// <summary>Opens a tab of the document file (of the resource and its sub-resource) in the window, selected.</summary>
        public void OpenDocumentTab(object _resource, object _subresource, string _file)
        {
            var tab = GetActiveTabControl().AddTab();
            tab.LayoutID = new LayoutID(Path.GetFileName(_file));
        }
    }
}
