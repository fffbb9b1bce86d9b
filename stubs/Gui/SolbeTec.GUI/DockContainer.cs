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
        /// <summary>No dock (a floating window).</summary>
        None = -1,
        LeftDockContainer = Left,
        RightDockContainer = Right,
        BottomDockContainer = Bottom,
        /// <summary>No dock (a window that docks where it likes).</summary>
        DockInvalid,
    }

    /// <summary>How far a dock is open.</summary>
    /// <summary>A dock as its users hold it: its tabs and the windows docked in them.</summary>
    public interface IDockContainer
    {
        int FindDockTab(string _name);

        int CreateTab(string _title, string _name);

        void RenameDockTab(int _index, string _title);

        string GetTabTitle(int _index);

        void DockGadget(GUIBase _gadget, int _index, bool _animate = true);

        void DockGadget(GUIBase _gadget, int _index, bool _animate, int _position);

        void DockGadget(GUIBase _gadget, int _index, bool _animate, int _position, bool _focus);

        int CreateTab(string _name, string _localisedName, string[] _localiseArgs, string _id);

        eDockState DockState { get; }

        void Collapse(bool _animate);

        void Hide();

        void Expand(float _size);

        /// <summary>The name of the tab shown (empty when none).</summary>
        string GetActiveTabID();

        void ActivateTab(int _index);

        void MoveTab(int _from, int _to);

        /// <summary>How many windows the tab holds (one a tab here).</summary>
        int GetDockedCount(int _tab);

        float GetCellProportion(int _tab, int _cell);

        void SetCellProportions(int _tab, Dictionary<int, float> _proportions);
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

        public int CreateTab(string _name, string _localisedName, string[] _localiseArgs, string _id)
        {
            m_tabs.Add((_id, _localisedName != null ? SolbeTec.Core.Utils.Language.GetString(_localisedName, _localiseArgs ?? Array.Empty<object>()) : _name, null));
            return m_tabs.Count - 1;
        }

        /// <summary>Docks the window in the tab, showing it when _focus.</summary>
        public void DockGadget(GUIBase _gadget, int _index, bool _animate, int _position, bool _focus)
        {
            DockGadget(_gadget, _index, _animate);
            // A docked window shows on the desktop: the window manager lists it.
            WindowManager.Instance.AddWindow(_gadget);
            if (_focus)
                ActivateTab(_index);
        }

        /// <summary>Headless, every dock is docked until collapsed or hidden.</summary>
        public eDockState DockState { get; private set; } = eDockState.Docked;

        public void Collapse(bool _animate) => DockState = eDockState.Collapsed;

        public void Hide() => DockState = eDockState.Invisible;

        public void Expand(float _size) => DockState = eDockState.Open;

        private int m_activeTab = -1;
        private readonly Dictionary<int, Dictionary<int, float>> m_proportions = new();

        public string GetActiveTabID() => m_activeTab >= 0 && m_activeTab < m_tabs.Count ? m_tabs[m_activeTab].Name : string.Empty;

        public void ActivateTab(int _index) => m_activeTab = _index;

        public void MoveTab(int _from, int _to)
        {
            if (_from < 0 || _from >= m_tabs.Count || _to < 0 || _to >= m_tabs.Count)
                return;
            var tab = m_tabs[_from];
            m_tabs.RemoveAt(_from);
            m_tabs.Insert(_to, tab);
        }

        public int GetDockedCount(int _tab) => _tab >= 0 && _tab < m_tabs.Count && m_tabs[_tab].Gadget != null ? 1 : 0;

        public float GetCellProportion(int _tab, int _cell) => m_proportions.TryGetValue(_tab, out var cells) && cells.TryGetValue(_cell, out var p) ? p : 1f;

        public void SetCellProportions(int _tab, Dictionary<int, float> _proportions) => m_proportions[_tab] = new Dictionary<int, float>(_proportions);

        /// <summary>Docks the window in the tab, a new tab for -1 (the window stays listed by the window manager).</summary>
        public void DockGadget(GUIBase _gadget, int _index, bool _animate = true)
        {
            if (_index < 0)
                _index = CreateTab((_gadget as Window)?.Title, _gadget.LayoutID?.Name);
            m_tabs[_index] = (m_tabs[_index].Name, m_tabs[_index].Title, _gadget);
            if (_gadget is Window window)
                window.Docked = true;
        }
    }
}
