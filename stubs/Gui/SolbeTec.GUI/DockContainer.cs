// Stands in for the GUI toolkit's docks (SolbeTec.GUI): the window manager's dock on each side of the desktop, whose
// tabs hold docked windows; headless, a tab is its name and title and the window docked in it.
namespace SolbeTec.GUI
{
    public enum eDockContainerType
    {
        Left,
        Right,
        Top,
        Bottom,
        /// <summary>The main dock (the output tabs under the workspace).</summary>
        Main,
        /// <summary>The debugger's panels.</summary>
        DEBUG_PANELS,
        LeftDockContainer = Left,
        RightDockContainer = Right,
        BottomDockContainer = Bottom,
    }

    /// <summary>A dock as its users hold it: its tabs and the windows docked in them.</summary>
    public interface IDockContainer
    {
        int FindDockTab(string _name);

        int CreateTab(string _title, string _name);

        void RenameDockTab(int _index, string _title);

        string GetTabTitle(int _index);

        void DockGadget(GUIBase _gadget, int _index, bool _animate = true);

        void DockGadget(GUIBase _gadget, int _index, bool _animate, int _position);
    }

    public class DockContainer : IDockContainer
    {
        private readonly List<(string Name, string Title, GUIBase Gadget)> m_tabs = new();

        public eDockContainerType Type { get; }

        public DockContainer(eDockContainerType _type)
        {
            Type = _type;
        }

        /// <summary>The tab's index by its name, or -1.</summary>
        public int FindDockTab(string _name) => m_tabs.FindIndex(_t => _t.Name == _name);

        /// <summary>Adds a tab; returns its index.</summary>
        public int CreateTab(string _title, string _name)
        {
            m_tabs.Add((_name, _title, null));
            return m_tabs.Count - 1;
        }

        public void RenameDockTab(int _index, string _title) => m_tabs[_index] = (m_tabs[_index].Name, _title, m_tabs[_index].Gadget);

        public string GetTabTitle(int _index) => m_tabs[_index].Title;

        /// <summary>The windows docked here, in the order they docked.</summary>
        public List<GUIBase> Docked => m_tabs.Select(_t => _t.Gadget).Where(_g => _g != null).ToList();

        /// <summary>Docks the window in a new tab of its own (named after the window).</summary>
        public void DockGadget(GUIBase _gadget)
        {
            if (Docked.Contains(_gadget))
                return;
            DockGadget(_gadget, CreateTab((_gadget as Window)?.Title, _gadget.LayoutID.Name));
        }

        /// <summary>Docks the window in the tab (_position: where among the tab's windows; one a tab here).</summary>
        public void DockGadget(GUIBase _gadget, int _index, bool _animate, int _position) => DockGadget(_gadget, _index, _animate);

        /// <summary>Docks the window in the tab (the window stays listed by the window manager).</summary>
        public void DockGadget(GUIBase _gadget, int _index, bool _animate = true)
        {
            m_tabs[_index] = (m_tabs[_index].Name, m_tabs[_index].Title, _gadget);
            if (_gadget is Window window)
                window.Docked = true;
        }
    }
}
