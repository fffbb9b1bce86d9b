/*
 * Hosts a drag-and-drop editor as a two-column grid: one column holds an inner grid (a story panel
 * beside the workspace), and the other holds a dockable toolbox. Each side has a splitter that can
 * be collapsed. Load pulls nodes and a saved layout from a document through nested callbacks, and
 * SaveLayout and ApplyLoadedLayout write and read the same layout attributes. When the title bar
 * of a floating window holding only toolboxes is locked, a per-frame hook tracks whether the mouse
 * is near the left or right edge and draws a highlight there. Releasing that lock docks the
 * toolbox on the highlighted side and destroys the floating window.
 */
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;
using System.Linq;
using System.Xml;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.DnD;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins.GMLVisual.Gadgets.Story;
using SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;
using SolbeTec.Resources;
using SolbeTec.Timers;

namespace SolbeTec.Plugins.GMLVisual.Gadgets;

public class DnDWorkspaceGrid : Grid, IDnDWorkspaceGrid
{
    /// <summary>
    /// Stays null until AddNewWorkspace runs, so Load, SaveLayout and ApplyLoadedLayout need that
    /// call first; Collapse and Expand use ?. because they can run in the constructor, before it
    /// exists.
    /// </summary>
    public DnDWorkspace Workspace { get; private set; }
    public DnDStory Story { get; private set; }

    /// <summary>
    /// Converted to pixels only once, in the constructor, so a later change to this value does not
    /// resize the story column.
    /// </summary>
    [CSS("default_story_size", "the default pixel size of the grid given to the story")]
    public GUIMeasurement StoryDefaultSize { get; set; } = GUIMeasurement.DpiPixels(150f);

    /// <summary>
    /// A percentage of this grid's width, used for the toolbox column both when it is inserted and
    /// again after the first layout update.
    /// </summary>
    [CSS("default_toolbox_split", "the default percentage of the grid given to the toolbox")]
    public int ToolboxDefaultSplit { get; set; } = 25;

    [CSS("dock_area_size", "the size of the dock acceptance area")]
    public GUIMeasurement DockAreaSize { get; set; }

    [CSS("dock_area_color", "the color of the dock highlight")]
    public Colour DockAreaColor { get; set; }

    private readonly DnDModule m_module;
    /// <summary>
    /// The story always sits in column 0 of the inner workspace grid, and the workspace itself in
    /// column 1.
    /// </summary>
    private const eLocation STORY_INDEX = eLocation.Left;
    /// <summary>
    /// The toolbox column and m_workspaceGridIndex always hold opposite values; FlipToolboxLocation
    /// swaps both together.
    /// </summary>
    private eLocation m_toolboxIndex = eLocation.Right;
    private eLocation m_workspaceGridIndex;
    /// <summary>
    /// Updated each process tick while a toolbox window is dragged; None means no edge is
    /// highlighted.
    /// </summary>
    private eDragDockLocation m_dragDockLocation;

    /// <summary>
    /// Non-null only between locking the title bar of a window whose client panel holds only
    /// toolboxes and the next lock event.
    /// </summary>
    private Window m_lockedToolboxWindow;

    private readonly Grid m_workspaceGrid;

    private DockSplitter m_storySplitter;
    private DockSplitter m_toolboxSplitter;
    internal DnDToolbox m_toolbox;
    private DnDStory m_story;

    /// <summary>
    /// Kept so the per-tick drop tracker can be unregistered once the drag ends.
    /// </summary>
    private SystemWeakEventRegistration<ProcessEvent> m_registration_OnProcessToolboxDrop;

    public DnDWorkspaceGrid(DnDModule _module)
    {
        m_module = _module;
        StyleName = "dnd_grid";

        OnWillAcceptDragGadget.DoEveryTime(ReserveDragGadget);

        // The column starts at the split plus 0.1 percent (25.1 with the default) and is set to
        // exactly the split after the first layout update below.
        InsertColumn((int)m_toolboxIndex, new GridLayout(ToolboxDefaultSplit + 0.1f, eGridLayoutMode.Percentage));

        m_workspaceGrid = new Grid(2, 1, "grid_container")
        {
            StyleName = "dnd_workspace_grid"
        };

        m_workspaceGrid.GridColumnLayout[(int)STORY_INDEX] = new GridLayout(StoryDefaultSize.ToPixels(this), eGridLayoutMode.Pixels);
        // m_workspaceGridIndex starts as Left (0), opposite the toolbox's Right (1).
        AddChildGadget(m_workspaceGrid, 0, (int)m_workspaceGridIndex);

        AddSplitter(eSite.Story);
        AddSplitter(eSite.Toolbox);

        // The preference is compared as an int, so Left (0) moves the toolbox from its default
        // right column.
        if (DnDModule.Preferences.ToolboxLocation == (int)eLocation.Left)
        {
            FlipToolboxLocation();
        }

        // Collapses the docked toolbox only when at least one floating toolbox already exists, so
        // there is still a visible toolbox.
        if (DnDModule.Preferences.CollapseToolbox && DnDToolbox.FloatingToolboxes is not null)
        {
            if (DnDToolbox.FloatingToolboxes.Any())
            {
                Collapse(eSite.Toolbox);
            }
        }

        if (DnDModule.Preferences.CollapseStory)
        {
            Collapse(eSite.Story);
        }

        WindowManager.OnGadgetLocked.DoEveryTime(OnGadgetLockedEvent);
        OnFocus.DoEveryTime(WorkspaceGrid_OnFocus);

        PreferencesManager.OnChange.DoEveryTime(PrefsChanged);

        OnPostLayoutUpdate.DoOnce((_, _, _) =>
        {
            GridColumnLayout[(int)m_toolboxIndex] = new GridLayout(ToolboxDefaultSplit, eGridLayoutMode.Percentage);
        });
    }

    public (GUIBase gadget, T dndGadget) FindDndGadget<T>(string nodeHash)
        where T : IDnDGadgetBase
        => Workspace.FindDndGadget<T>(nodeHash);

    public void PanToNode(GUIBase _window, bool _centerNode)
    {
        Workspace.PanToNode(_window, _centerNode);
    }

    /// <summary>
    /// Accepts a drag when at least one dragged gadget carries a ResourceBase tag; an empty list
    /// accepts nothing.
    /// </summary>
    private bool ReserveDragGadget(List<GUIBase> _draggadgets, float _mousex, float _mousey)
    {
        return _draggadgets.Any(_drag => _drag.Tag is ResourceBase);
    }

    /// <summary>
    /// Only gaining focus counts, so losing focus leaves the last active workspace unchanged.
    /// </summary>
    private void WorkspaceGrid_OnFocus(bool _focus)
    {
        if (!_focus)
        {
            return;
        }

        DnDWorkspace.LastActiveWorkspace = Workspace;
    }

    /// <summary>
    /// Rendering stays off while nodes and layout load through two nested callbacks, and IsLoading
    /// stays set until both finish. Every callback checks Destroyed first, so nothing touches the
    /// workspace once this grid is destroyed.
    /// </summary>
    public void Load(DocumentRef _document, bool _clear, bool _panIfNoLayout, Action? _complete)
    {
        m_module.IsLoading = true;
        Workspace.AllowRender = false;
        if (_clear)
        {
            Workspace.ClearWorkspace(false);
        }

        // The loading UI is added from this timer callback rather than at once; the timer is
        // stopped and the UI removed when loading completes.
        var timer = new IntervalTimer(false, 250, () =>
        {
            if (Destroyed)
            {
                return;
            }

            Workspace.AllowRender = true;
            Workspace.AddLoadingUI();
        });

        timer.Start();
        DnDManager.LoadFromDocument(_document, nodes =>
        {
            if (Destroyed)
            {
                return;
            }

            DnDManager.LoadDocumentLayout(_document, _xmldocument =>
            {
                if (Destroyed)
                {
                    return;
                }

                // Loaded nodes win. With none, non-empty raw document content is wrapped in a
                // single node of the mode's fallback action, saved back and marked dirty. With
                // neither, the root stays empty.
                if (nodes is not null && nodes.Any())
                {
                    foreach (DnDNode _node in nodes)
                    {
                        Workspace.AddNewNodeToRoot(_node);
                    }
                }
                else if (!String.IsNullOrEmpty(_document.DocumentContent))
                {
                    if (DnDNode.CreateNew(DnDManager.GetFallbackAction(m_module.Mode), _document, out DnDNode? node))
                    {
                        node.SetArguments([_document.DocumentContent]);
                        Workspace.AddNewNodeToRoot(node);
                    }

                    DnDManager.SaveDocumentAsync(Workspace.RootChain.Nodes.Select(n => n.Node), _document, null, eDnDConversionFlags.None);
                    m_module.SetResourceDirty();
                }

                ApplyLoadedLayout(_xmldocument, _panIfNoLayout);

                m_module.IsLoading = false;

                // Rendering is disabled again and turned back on only after the workspace's next
                // layout update, so the restored layout is not drawn half-applied.
                Workspace.AllowRender = false;

                Workspace.OnPostLayoutUpdate.DoOnce((_b, _r1, _r2) =>
                {
                    if (Destroyed)
                    {
                        return;
                    }

                    Workspace.AllowRender = true;
                });

                timer.Stop();
                Workspace.RemoveLoadingUI();
                Workspace.VerifyLayoutValidity();

                // Forces the zoom widget and its children to update now that the layout has been
                // applied.
                Workspace.EarlyUpdateGadget(Workspace.ZoomWidget, force: true, include_children: true);

                _complete?.Invoke();
            });
        }, false);
    }

    /// <summary>
    /// Collapsed flags are written only when true, and ApplyLoadedLayout treats a missing flag as
    /// leaving that splitter as it is.
    /// </summary>
    public XmlDocument SaveLayout()
    {
        XmlDocument document = LayoutManager.CreateLayoutDocument();

        XmlElement layoutNode = LayoutManager.CreateLayoutNode(document, new LayoutID("DnDWorkspace"));

        Workspace.SaveLayout(document, layoutNode);
        m_story.SaveLayout(document, layoutNode);
        layoutNode.SetAttribute("toolbox_size", GridColumnLayout[(int)m_toolboxIndex].ToString());

        if (m_toolboxSplitter.IsCollapsed)
        {
            layoutNode.SetAttribute("toolbox_collapsed", true.ToString());
        }

        layoutNode.SetAttribute("toolbox_anchor", m_toolboxSplitter.Anchor.ToString());
        layoutNode.SetAttribute("story_size", m_workspaceGrid.GridColumnLayout[(int)STORY_INDEX].ToString());

        if (m_storySplitter.IsCollapsed)
        {
            layoutNode.SetAttribute("story_collapsed", true.ToString());
        }

        return document;
    }

    /// <summary>
    /// Without a layout document, the view can optionally pan to the first root node; with a
    /// document but no Layout element, nothing is applied.
    /// </summary>
    private void ApplyLoadedLayout(XmlDocument? _document, bool _panIfNoLayout)
    {
        if (_document is not null)
        {
            XmlNode layoutNode = _document.DocumentElement!.SelectSingleNode("Layout")!;

            if (layoutNode is not null)
            {
                Workspace.LoadLayout(layoutNode);
                m_story.LoadLayout(layoutNode.SelectSingleNode("Story"));

                if (layoutNode.Attributes is null)
                {
                    return;
                }

                // Enum.IsDefined with a string checks for an exact, case-sensitive member name, so
                // an unknown anchor text is skipped rather than throwing in Enum.Parse.
                if (layoutNode.Attributes["toolbox_anchor"] is { } anchor_node && Enum.IsDefined(typeof(eDockSplitterAnchor), anchor_node.Value))
                {
                    m_toolboxSplitter.Anchor = (eDockSplitterAnchor)Enum.Parse(typeof(eDockSplitterAnchor), anchor_node.Value);

                    // Top and Bottom anchors are stored but pass neither inner test, so they never
                    // move the toolbox column.
                    if (m_toolboxSplitter.Anchor is eDockSplitterAnchor.Left or eDockSplitterAnchor.Right or eDockSplitterAnchor.Top or eDockSplitterAnchor.Bottom)
                    {
                        // A Left or Right anchor flips the toolbox only when it is currently on
                        // the other side, so the column and the anchor agree.
                        if ((m_toolboxSplitter.Anchor is eDockSplitterAnchor.Left && m_toolboxIndex is not eLocation.Left) ||
                            (m_toolboxSplitter.Anchor is eDockSplitterAnchor.Right && m_toolboxIndex is not eLocation.Right))
                        {
                            FlipToolboxLocation();
                        }
                    }
                }

                if (layoutNode.Attributes["toolbox_size"] is { } toolbox_size)
                {
                    // Read after any flip above, so the saved size lands on the toolbox's current
                    // column.
                    GridColumnLayout[(int)m_toolboxIndex] = GridLayout.Parse(toolbox_size.Value);
                }

                if (layoutNode.Attributes.GetNamedItem("toolbox_collapsed") is XmlAttribute toolbox_node && bool.TryParse(toolbox_node.Value, out bool _toolbox_bool) && _toolbox_bool)
                {
                    m_toolboxSplitter.Collapse();
                }

                if (layoutNode.Attributes["story_size"] is { } story_size)
                {
                    m_workspaceGrid.GridColumnLayout[(int)STORY_INDEX] = GridLayout.Parse(story_size.Value);
                }

                if (layoutNode.Attributes.GetNamedItem("story_collapsed") is XmlAttribute story_node && bool.TryParse(story_node.Value, out bool _story_bool) && _story_bool)
                {
                    m_storySplitter.Collapse();
                }

                // Preferences are applied after the saved flags, so a collapse preference wins
                // over a layout saved with the panel expanded.
                if (DnDModule.Preferences.CollapseToolbox && DnDToolbox.FloatingToolboxes is not null)
                {
                    if (DnDToolbox.FloatingToolboxes.Any())
                    {
                        Collapse(eSite.Toolbox);
                    }
                }

                if (DnDModule.Preferences.CollapseStory)
                {
                    Collapse(eSite.Story);
                }
            }
        }
        else
        {
            if (_panIfNoLayout)
            {
                if (Workspace.RootChain.Nodes.Any())
                {
                    Workspace.PanToNode(Workspace.RootChain.Nodes.First(), false);
                }
            }
        }
    }

    /// <summary>
    /// Runs each process tick during a toolbox drag. If the grid is on another desktop than the
    /// mouse, or its workspace tab is not pressed, it returns early and keeps the previous dock
    /// location.
    /// </summary>
    private void OnProcessToolboxDrop(TimeSpan _delta)
    {
        if (m_lockedToolboxWindow is null)
        {
            return;
        }
        var old = m_dragDockLocation;

        int desktop = m_module.Package.WindowManager.FindContainingDesktop(this);
        TabItem tabitem = m_module.Package.WindowManager.FindContainingWorkspace(this);

        if (desktop < 0 || desktop != WindowManager.MouseOverDesktopID || !tabitem.Pressed)
        {
            return;
        }

        ipoint pt = DesktopManager.PointToClient(desktop, DesktopManager.ScreenMouse);

        rect rect = AbsoluteMouseInputRect;

        // Bounds are strict. With rect.left 0, rect.right 1000 and a 40-pixel dock area, x 20
        // gives Left, x 980 gives Right, and x 0, 40 or 500 gives None.
        if (pt.y > rect.top && pt.y < rect.bottom)
        {
            if (pt.x > rect.left && pt.x < rect.left + DockAreaSize.ToPixels(this))
            {
                m_dragDockLocation = eDragDockLocation.Left;
            }
            else if (pt.x < rect.right && pt.x > rect.right - DockAreaSize.ToPixels(this))
            {
                m_dragDockLocation = eDragDockLocation.Right;
            }
            else
            {
                m_dragDockLocation = eDragDockLocation.None;
            }
        }
        else
        {
            m_dragDockLocation = eDragDockLocation.None;
        }

        // Redraws only when the zone changes, not on every tick.
        if (old != m_dragDockLocation)
        {
            RequireRender = true;
        }
    }

    /// <summary>
    /// Starting tracking returns before the cleanup. Releasing the lock (null) attempts a drop
    /// first. Any other lock event, while tracking or not, falls through to the cleanup that clears
    /// the highlight, the render hook and the tick hook.
    /// </summary>
    private void OnGadgetLockedEvent(GUIBase? _lockedgadget)
    {
        if (m_lockedToolboxWindow is null)
        {
            if (_lockedgadget is TitleBar titlebar)
            {
                Window window = titlebar.GetParentWindow();

                // All is true for an empty child list, so a window whose client panel has no
                // children also starts tracking.
                if (window is not null && window.ClientPanel is not null && window.ClientPanel.ChildGadgets.All(_c => _c is DnDToolbox))
                {
                    m_lockedToolboxWindow = window;

                    OnPostRender.DoEveryTime(Grid_RenderDragDock);
                    m_registration_OnProcessToolboxDrop = WindowManager.OnProcess.DoEveryTime(OnProcessToolboxDrop);
                    return;
                }
            }
        }
        else if (_lockedgadget is null)
        {
            DropToolboxIntoGrid();
        }

        m_dragDockLocation = eDragDockLocation.None;
        OnPostRender.Remove(Grid_RenderDragDock);
        m_lockedToolboxWindow = null;
        RequireRender = true;
        m_registration_OnProcessToolboxDrop?.Remove();
    }

    /// <summary>
    /// The drop needs the same desktop and pressed-tab conditions as the tracker, checked again at
    /// release time.
    /// </summary>
    private void DropToolboxIntoGrid()
    {
        if (m_lockedToolboxWindow is null || m_dragDockLocation is eDragDockLocation.None)
        {
            return;
        }

        int desktop = m_module.Package.WindowManager.FindContainingDesktop(this);
        TabItem tabitem = m_module.Package.WindowManager.FindContainingWorkspace(this);

        if (desktop >= 0 && desktop == WindowManager.MouseOverDesktopID && tabitem.Pressed)
        {
            // The two enums share numeric values, so the cast compares the highlighted edge
            // directly with the toolbox column.
            if (m_dragDockLocation != (eDragDockLocation)m_toolboxIndex)
            {
                FlipToolboxLocation();
            }

            Expand(eSite.Toolbox);

            // The docked column takes the floating window's width, and the floating toolbox's
            // search query carries over before the window is destroyed.
            GridColumnLayout[(int)m_toolboxIndex] = new GridLayout(m_lockedToolboxWindow.Width);
            DirtyLayout();

            if (m_lockedToolboxWindow.ClientPanel is not null)
            {
                if (m_lockedToolboxWindow.ClientPanel.ChildGadgets.FirstOrDefault(_c => _c is DnDToolbox) is
                    DnDToolbox toolbox)
                {
                    m_toolbox.Search(toolbox.SearchBar.SearchQuery);
                }
            }

            m_lockedToolboxWindow.Destroy();
        }
    }

    private void Grid_RenderDragDock(TimeSpan _deltatime, rect _contentarea)
    {
        if (m_dragDockLocation == eDragDockLocation.None)
        {
            return;
        }

        // The highlight is a strip as wide as the dock area along the left or right edge of the
        // clip rectangle, matching the zones tested in OnProcessToolboxDrop.
        float w = DockAreaSize.ToPixels(this);
        rect clip = RelativeClipRect;
        switch (m_dragDockLocation)
        {
            case eDragDockLocation.Left:
                Scene.DrawQuad(clip.left, clip.top, w, clip.h, DockAreaColor);
                break;
            case eDragDockLocation.Right:
                Scene.DrawQuad(clip.right - w, clip.top, w, clip.h, DockAreaColor);
                break;
        }
    }

    private void PrefsChanged(List<string> _changed)
    {
        // Flips only when the toolbox location key is among the changed preferences and its new
        // value differs from the current column, so repeated notifications do not flip back.
        if (_changed.Any(_s => _s == "cloud.Languages.GMLVisual.Toolbox Location") &&
            (int)PreferencesManager.Get<DnDModule.DnDPreferences>().ToolboxLocation != (int)m_toolboxIndex)
        {
            FlipToolboxLocation();
        }
    }

    /// <summary>
    /// Adds the splitter of the story (in the workspace grid, beside the workspace) or of the toolbox (in this grid),
    /// collapsing toward the story's or the toolbox's side.
    /// </summary>
    private void AddSplitter(eSite _site)
    {
        var splitter = new DockSplitter();
        if (_site == eSite.Story)
        {
            splitter.Anchor = STORY_INDEX is eLocation.Left ? eDockSplitterAnchor.Left : eDockSplitterAnchor.Right;
            m_storySplitter = splitter;
            m_workspaceGrid.AddChildGadget(splitter);
        }
        else
        {
            splitter.Anchor = m_toolboxIndex is eLocation.Left ? eDockSplitterAnchor.Left : eDockSplitterAnchor.Right;
            m_toolboxSplitter = splitter;
            AddChildGadget(splitter);
        }
        // Any splitter move marks the workspace as modified, so the changed layout counts as an
        // edit.
        splitter.OnMoved.DoEveryTime(Splitter_Moved);
    }

    private void Splitter_Moved()
    {
        Workspace?.SetModified(false, false);
    }

    /// <summary>
    /// Redirects typing in the workspace into a toolbox search bar, unless left Control or LeftMenu
    /// is held.
    /// </summary>
    private void Workspace_Type(char _key)
    {
        if (KeyboardManager.IsKeyDown(Key.LeftControl) ||
            KeyboardManager.IsKeyDown(Key.LeftMenu))
        {
            return;
        }

        DnDToolbox toolbox;
        // With the docked toolbox collapsed, the first floating toolbox receives the keys instead.
        if (m_toolboxSplitter.IsCollapsed && DnDToolbox.FloatingToolboxes is not null &&
            DnDToolbox.FloatingToolboxes.Any())
        {
            toolbox = DnDToolbox.FloatingToolboxes[0];
        }
        else
        {
            toolbox = m_toolbox;
        }

        // A space is dropped when the query is empty or already ends in a space, which prevents
        // leading and doubled spaces.
        if (KeyboardManager.IsKeyDown(Key.Space))
        {
            if (string.IsNullOrEmpty(toolbox.SearchBar.SearchQuery) ||
                toolbox.SearchBar.SearchQuery.Last() == ' ')
            {
                return;
            }
        }

        m_module.Package.WindowManager.SetFocus(toolbox.SearchBar, true);
        toolbox.SearchBar.OnKeyPressed.Throw(_key);
    }

    /// <summary>
    /// Builds the "DnD_Workspace" layout and returns silently if it is empty or its first gadget is
    /// not a GUIBase. The new workspace is stored both here and on the module, then placed in
    /// column 1 of the inner grid.
    /// </summary>
    public void AddNewWorkspace(DnDModule _module)
    {
        IList<IGadget>? layout = m_module.Package.WindowManager.CreateLayout("DnD_Workspace");

        if (layout is null || !layout.Any())
        {
            return;
        }

        if (layout[0] is not GUIBase _workspace)
        {
            return;
        }

        Workspace = _module.Workspace = new DnDWorkspace(_module, this);
        _workspace.AddChildGadget(Workspace);
        Workspace.OnTypeInWorkspace.DoEveryTime(Workspace_Type);
        AddWorkspace(_workspace);
    }

    public void AddNewToolbox(eDnDMode _mode)
    {
        DnDToolbox _toolbox = new DnDToolbox(_mode, m_module, this, true, _isDialog: false, _parentWindow: null);
        AddToolbox(_toolbox);
    }

    public void AddNewStory()
    {
        Story = new DnDStory(m_module);
        AddStory(Story);
    }

    private void AddWorkspace(GUIBase _workspace)
    {
        m_workspaceGrid.AddChildGadget(_workspace, 0, 1);
    }

    /// <summary>
    /// Stores the toolbox that Workspace_Type, DropToolboxIntoGrid and RefreshToolboxAfterLayout
    /// use, and places it in the current toolbox column.
    /// </summary>
    private void AddToolbox(DnDToolbox _toolbox)
    {
        m_toolbox = _toolbox;
        m_toolbox.OnPoppedOut.DoEveryTime(Toolbox_PopOut);
        _toolbox.RequireRender = true;
        AddChildGadget(_toolbox, 0, (int)m_toolboxIndex);
    }

    private void AddStory(DnDStory _story)
    {
        m_story = _story;
        m_story.RequireRender = true;
        m_workspaceGrid.AddChildGadget(_story, 0, (int)STORY_INDEX);
    }

    /// <summary>
    /// The docked toolbox collapses even if no window layout is found. The floating copy keeps the
    /// query and the docked content width. Subtracting the grab offset keeps the grab point under
    /// the cursor: mouse x 500 with an offset of 30 gives left 470.
    /// </summary>
    private void Toolbox_PopOut(DnDToolbox _toolbox, float _relativeX, float _relativeY)
    {
        Collapse(eSite.Toolbox);

        Window? _window = GetNewToolboxWindow(m_module.Package);
        if (_window is null)
        {
            return;
        }

        DnDToolbox _floating_toolbox = new DnDToolbox(m_module.Mode, m_module, this, false, true, _window);

        _floating_toolbox.Search(_toolbox.SearchBar.SearchQuery);

        _window.AddChildGadget(_floating_toolbox, true);
        _window.Width = GUIMeasurement.NativePixels(_toolbox.RelativeContentRect.w);

        m_module.Package.WindowManager.AddWindow(_window);
        m_module.Package.WindowManager.SetFocus(_window, true);
        _window.Left = GUIMeasurement.NativePixels(WindowManager.MouseX - _relativeX);
        _window.Top = GUIMeasurement.NativePixels(WindowManager.MouseY - _relativeY);

        _window.DirtyLayout();
        _window.UpdateLayout(false);

        // Hands the current mouse interaction to the new window's title bar.
        m_module.Package.WindowManager.TransferGadgetMouseEvents(_window.WindowTitleBar);
    }

    /// <summary>
    /// Returns null with a warning when the layout is missing, and also, without a warning, when
    /// its first gadget is not a Window.
    /// </summary>
    public static Window? GetNewToolboxWindow(ModulePackage _package)
    {
        IList<IGadget>? layout = _package.WindowManager.CreateLayout("DnD_ToolboxWindow");

        if (layout is null || !layout.Any())
        {
            Log.WriteLine(eLog.Warn, "Missing layout DnD_ToolboxWindow");
            return null;
        }

        return layout[0] as Window;
    }

    private enum eSite
    {
        Toolbox,
        Story
    }

    private enum eDragDockLocation
    {
        // basically an extension of eLocation
        Left = eLocation.Left,
        Right = eLocation.Right,

        None = -1
    }

    private enum eLocation
    {
        Left,
        Right
    }

    /// <summary>
    /// Both indices toggle together. With the toolbox Right (1) and the workspace Left (0), the
    /// toolbox column moves from 1 to 0 and the splitter anchor becomes Left.
    /// </summary>
    private void FlipToolboxLocation()
    {
        int prev_index = (int)m_toolboxIndex;
        m_workspaceGridIndex = m_workspaceGridIndex is eLocation.Left ? eLocation.Right : eLocation.Left;
        m_toolboxIndex = m_toolboxIndex is eLocation.Left ? eLocation.Right : eLocation.Left;

        MoveColumn(prev_index, (int)m_toolboxIndex);
        RequireRender = true;

        m_toolboxSplitter.Anchor = m_toolboxIndex is eLocation.Left ? eDockSplitterAnchor.Left : eDockSplitterAnchor.Right;
    }

    /// <summary>
    /// Marks the workspace modified before the splitter changes, then dirties the layout so the
    /// column sizes are recomputed.
    /// </summary>
    private void Collapse(eSite _site)
    {
        Workspace?.SetModified(false, false);
        switch (_site)
        {
            case eSite.Toolbox:
                m_toolboxSplitter.Collapse();
                break;
            case eSite.Story:
                m_storySplitter.Collapse();
                break;
            default:
                return;
        }

        DirtyLayout();
    }

    private void Expand(eSite _site)
    {
        Workspace?.SetModified(false, false);
        switch (_site)
        {
            case eSite.Toolbox:
                m_toolboxSplitter.Expand();
                break;
            case eSite.Story:
                m_storySplitter.Expand();
                break;
            default:
                return;
        }

        DirtyLayout();
    }

    /// <summary>
    /// Chooses Collapse or Expand from the splitter's current state, so each call reverses the
    /// previous one.
    /// </summary>
    private void ToggleState(eSite _site)
    {
        bool collapsed;

        switch (_site)
        {
            case eSite.Toolbox:
                collapsed = m_toolboxSplitter.IsCollapsed;
                break;
            case eSite.Story:
                collapsed = m_storySplitter.IsCollapsed;
                break;
            default:
                return;
        }

        if (!collapsed)
        {
            Collapse(_site);
        }
        else
        {
            Expand(_site);
        }
    }

    /// <summary>
    /// Unregisters the preference handler after base teardown, so later preference changes no
    /// longer reach this grid.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        PreferencesManager.OnChange.Remove(PrefsChanged);
    }

    /// <summary>
    /// Defers the toolbox refresh until after the next window layout pass, and does nothing if no
    /// toolbox has been added.
    /// </summary>
    private void RefreshToolboxAfterLayout(bool _first)
    {
        WindowManager.OnPostLayout.DoOnce(() =>
        {
            m_toolbox?.RefreshGui(false);
        });
    }
}
