using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.DnD;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;

/// <summary>
/// The visual editor's toolbox (no file declares the class; written from its callers): the actions of the libraries
/// loaded for its mode, a category for each library section after one of the actions used lately, filtered by the
/// search; docked beside a workspace, or floating in a window of its own (popped out by dragging its chrome).
/// </summary>
internal class DnDToolbox : GUIBase
{
    public delegate void PoppedOut(DnDToolbox _toolbox, float _relativeX, float _relativeY);

    private static readonly Dictionary<eDnDMode, List<string>> ms_recentlyUsed = new();
    private static bool ms_recentLoaded;

    private readonly DnDWorkspaceGrid m_grid;
    private readonly ScrollPanel m_categoryPanel = new ScrollPanel { StyleName = "dnd_toolbox_categories" };
    private readonly List<DnDCategoryRenderer> m_categories = new();
    private DnDCategoryRenderer m_selectedSection;
    private string m_query = string.Empty;

    /// <summary>How wide its categories are (the docked toolbox's column).</summary>
    private static readonly GUIMeasurement DefaultWidth = GUIMeasurement.DpiPixels(200);

    /// <summary>The toolboxes floating in windows of their own.</summary>
    public static List<DnDToolbox> FloatingToolboxes { get; } = new();

    /// <summary>Whether the actions used lately changed since they were last written.</summary>
    public static bool CacheInvalid { get; private set; }

    /// <summary>The loaded libraries' actions of each mode.</summary>
    public static Dictionary<eDnDMode, List<DnDAction>> AllActions =>
        Enum.GetValues<eDnDMode>().ToDictionary(_m => _m, _m => DnDManager.GetLibraries(_m).SelectMany(_l => _l.Sections).SelectMany(_s => _s.Actions).ToList());

    public eDnDMode Mode { get; }
    public DnDModule Module { get; }
    public bool IsFloating { get; }
    public ToolboxSearchBar SearchBar { get; }

    /// <summary>The workspace the toolbox adds actions to: its grid's, else its module's.</summary>
    public DnDWorkspace AssociatedWorkspace => m_grid?.Workspace ?? Module?.Workspace;

    public WeakEvent<PoppedOut> OnPoppedOut { get; } = new();
    public WeakEvent<Action<DnDCategoryRenderer>> OnSelectedSectionChange { get; } = new();

    public DnDCategoryRenderer SelectedSection
    {
        get => m_selectedSection;
        set
        {
            if (m_selectedSection == value)
                return;
            m_selectedSection = value;
            OnSelectedSectionChange.Throw(value);
        }
    }

    /// <summary>The categories shown, in order.</summary>
    public IReadOnlyList<DnDCategoryRenderer> Categories => m_categories;

    public DnDToolbox(eDnDMode _mode, DnDModule _module, DnDWorkspaceGrid _grid, bool _canPopOut, bool _isDialog, Window _parentWindow)
    {
        Mode = _mode;
        Module = _module;
        m_grid = _grid;
        IsFloating = _isDialog;
        StyleName = "dnd_toolbox";
        LayoutID = new LayoutID("dnd_toolbox");

        if (_canPopOut)
            AddChildGadget(new ToolboxChrome(this));
        SearchBar = new ToolboxSearchBar(_module);
        AddChildGadget(SearchBar);
        AddChildGadget(m_categoryPanel);
        RefreshGui(true);

        if (IsFloating)
        {
            FloatingToolboxes.Add(this);
            OnDestroyed.DoOnce(_ => FloatingToolboxes.Remove(this));
        }
    }

    /// <summary>Builds the categories again from the libraries (with _rebuild), then shows what the search matches.</summary>
    public void RefreshGui(bool _rebuild)
    {
        if (_rebuild || m_categories.Count == 0)
        {
            foreach (var category in m_categories)
                m_categoryPanel.RemoveGadget(category);
            m_categories.Clear();

            var all = AllActions[Mode];
            var recent = RecentlyUsed(Mode).Select(_n => all.FirstOrDefault(_a => _a.QualifiedName == _n)).Where(_a => _a != null).ToList();
            m_categories.Add(new DnDCategoryRenderer(this, "GMLVisualModule_Toolbox_RecentlyUsed", recent, false));
            foreach (var section in DnDManager.GetLibraries(Mode).SelectMany(_l => _l.Sections))
                m_categories.Add(new DnDCategoryRenderer(this, section.Name, section.Actions.ToList(), false));
            foreach (var category in m_categories)
            {
                category.Width = DefaultWidth;
                m_categoryPanel.AddChildGadget(category);
            }
        }
        Search(m_query);
    }

    /// <summary>Shows, in each category, the actions whose name holds every word of the query (all of them for an empty one).</summary>
    public void Search(string _query)
    {
        m_query = _query ?? string.Empty;
        var words = m_query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each category fits its height to the actions it shows (a category showing none is hidden).
        foreach (var category in m_categories)
        {
            category.VisibleActions = category.AllActions.Where(_a => words.All(_w => (_a.Name ?? string.Empty).Contains(_w, StringComparison.OrdinalIgnoreCase))).ToList();
            category.UpdateHeight(true);
        }
        RequireRender = true;
    }

    /// <summary>The user drags the toolbox out of its place (the point it was grabbed at).</summary>
    public void PopOut(float _relativeX, float _relativeY) => OnPoppedOut.Throw(this, _relativeX, _relativeY);

    /// <summary>Scrolls the categories up (the mouse at the point); false when they are at the top.</summary>
    public bool ScrollUp(point _mouse)
    {
        if (m_categoryPanel.VerticalScrollValue <= 0)
            return false;
        m_categoryPanel.Scroll(eGUIDirection.Vertical, m_categoryPanel.VerticalScrollValue - 1);
        return true;
    }

    public void ScrollDown(point _mouse) => m_categoryPanel.Scroll(eGUIDirection.Vertical, m_categoryPanel.VerticalScrollValue + 1);

    /// <summary>The menu of an action (null: of the toolbox): add it to the workspace, after the blocks selected.</summary>
    public void ShowContextMenu(DnDAction _action)
    {
        var menu = new ContextMenu();
        if (_action != null)
            menu.AddLocalisedEntry("GMLVisualModule_Toolbox_AddAction", () => AssociatedWorkspace?.AppendActionAtSelected(_action.QualifiedName)).Active = AssociatedWorkspace != null && !AssociatedWorkspace.ReadOnly;
        menu.AddLocalisedEntry("GMLVisualModule_Toolbox_ClearSearch", () => Search(string.Empty));
        menu.ActivateMenuAtMousePos(this);
    }

    /// <summary>Restores the toolbox's search from its saved layout node.</summary>
    public void LoadLayout(XmlNode _xml)
    {
        if (_xml?.Attributes?["search"]?.Value is string query)
            Search(query);
    }

    /// <summary>The action was just used: it heads the mode's list of actions used lately (as many as the preference keeps).</summary>
    public static void AddRecentlyUsed(eDnDMode _mode, string _qualifiedName)
    {
        var recent = RecentlyUsed(_mode);
        recent.Remove(_qualifiedName);
        recent.Insert(0, _qualifiedName);
        int max = Math.Max(0, DnDModule.Preferences?.MaxRecentlyUsedItems ?? 5);
        if (recent.Count > max)
            recent.RemoveRange(max, recent.Count - max);
        CacheInvalid = true;
    }

    private static string CacheFile => Path.Combine(MacroExpansion.Expand("${user_directory}"), "GMLVisual", "recently_used.txt");

    private static List<string> RecentlyUsed(eDnDMode _mode)
    {
        if (!ms_recentLoaded)
        {
            ms_recentLoaded = true;
            try
            {
                if (File.Exists(CacheFile))
                    foreach (var line in File.ReadAllLines(CacheFile))
                    {
                        var parts = line.Split(' ', 2);
                        if (parts.Length == 2 && Enum.TryParse(parts[0], out eDnDMode mode))
                            RecentList(mode).Add(parts[1]);
                    }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "GMLVisual: can't read the recently used actions - " + e.Message);
            }
        }
        return RecentList(_mode);
    }

    private static List<string> RecentList(eDnDMode _mode) => ms_recentlyUsed.TryGetValue(_mode, out var list) ? list : ms_recentlyUsed[_mode] = new List<string>();

    /// <summary>Writes the actions used lately to the user's folder.</summary>
    public static void SaveCache()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            File.WriteAllLines(CacheFile, ms_recentlyUsed.SelectMany(_p => _p.Value.Select(_n => _p.Key + " " + _n)));
            CacheInvalid = false;
        }
        catch (Exception e)
        {
            Log.WriteLine(eLog.Error, "GMLVisual: can't write the recently used actions - " + e.Message);
        }
    }

    /// <summary>Closes the floating toolboxes' windows.</summary>
    public static void CloseFloatingToolboxes()
    {
        foreach (var toolbox in FloatingToolboxes.ToList())
            (toolbox.GetParentWindow() ?? (GUIBase)toolbox).Close();
        FloatingToolboxes.Clear();
    }
}
