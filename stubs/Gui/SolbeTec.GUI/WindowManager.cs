// Stands in for the IDE's window manager (SolbeTec.GUI.WindowManager), headless: one instance
// (IDE.WindowManager, ModulePackage.WindowManager) keeps the open windows, dialogs and desktop tabs in
// the order they opened; the static frame events run when the start calls Frame (after each line the
// user types); an OS file drop goes to the handlers added for drops that no gadget took.
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI
{
    public delegate void FocusChange(GUIBase _activeGadget, GUIBase _activeWindow);

    public class WindowManager : IWindowInterface
    {
        public static WindowManager Instance { get; } = new WindowManager();

        /// <summary>
        /// Set by the start once the IDE has loaded (after ide_loaded), just before OnIDELoaded is raised.
        /// </summary>
        public static bool IDELoaded { get; set; }

        /// <summary>The time the last frame took.</summary>
        public static TimeSpan DeltaTime { get; private set; }

        /// <summary>Raised when the focus moves: the gadget and the window that now have it.</summary>
        public static WeakEvent<FocusChange> OnFocusChange { get; } = new WeakEvent<FocusChange>();

        public static WeakEvent<EmptyCallback> OnIDELoaded { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>Raised once a frame, in this order: OnPreProcess, OnProcess, OnPostInput, OnPostLayout.</summary>
        public static SystemWeakEvent<PreProcessEvent> OnPreProcess { get; } = new SystemWeakEvent<PreProcessEvent>();
        public static SystemWeakEvent<ProcessEvent> OnProcess { get; } = new SystemWeakEvent<ProcessEvent>();
        public static SystemWeakEvent<PostInputEvent> OnPostInput { get; } = new SystemWeakEvent<PostInputEvent>();
        public static SystemWeakEvent<PostLayoutEvent> OnPostLayout { get; } = new SystemWeakEvent<PostLayoutEvent>();

        private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> ms_later = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        private static readonly WorkspaceArea ms_workspaceArea = new WorkspaceArea();

        private readonly List<GUIBase> m_windows = new List<GUIBase>();
        private readonly List<OSDndEvent> m_unhandledOsDrop = new List<OSDndEvent>();

        /// <summary>The open windows, dialogs and desktop tabs, oldest first.</summary>
        public IReadOnlyList<GUIBase> Windows => m_windows.ToList();

        public GUIBase ActiveWindow { get; private set; }

        private readonly List<WorkspaceChain> m_chains = new List<WorkspaceChain>();

        /// <summary>Opens the window as the first of a new chain in the workspace (the current one when none is given).</summary>
        public WorkspaceChain AddChainRoot(GUIBase _window, TabItem _workspace)
        {
            AddWindow(_window);
            var chain = new WorkspaceChain(_window, _workspace ?? CurrentWorkspace);
            m_chains.Add(chain);
            _window.OnDestroyed.DoOnce(_ => m_chains.Remove(chain));
            return chain;
        }

        /// <summary>Opens the window as the next link of the chain the gadget (or a gadget holding it) is in; alone when none is.</summary>
        public void AddChainLink(GUIBase _from, GUIBase _window)
        {
            AddWindow(_window);
            for (var gadget = _from; gadget != null; gadget = gadget.Parent)
            {
                var chain = FindParentChain(gadget);
                if (chain != null)
                {
                    chain.Windows.Add(_window);
                    _window.OnDestroyed.DoOnce(_ => chain.Windows.Remove(_window));
                    return;
                }
            }
        }

        /// <summary>The chain the window is in (none when it is in none).</summary>
        public WorkspaceChain FindParentChain(GUIBase _window) => m_chains.FirstOrDefault(c => c.Windows.Contains(_window));

        /// <summary>Scrolls the desktop to show the gadget (headless: nothing to scroll).</summary>
        public void PanToGadget(GUIBase _gadget)
        {
        }

        /// <summary>Shows (or hides) the gadgets of a desktop's toolbar.</summary>
        public static void ToggleGadgetsLoadClose(DesktopDetails _details, IList<GUIBase> _gadgets, bool _show)
        {
            foreach (var gadget in _gadgets)
                gadget.Visible = _show;
        }

        /// <summary>The gadget with the keyboard focus (it gets the keys the user types).</summary>
        public GUIBase ActiveGadget { get; private set; }

        private readonly Dictionary<eDockContainerType, DockContainer> m_docks = new();

        /// <summary>The dock on the side of the desktop (-1: the main one).</summary>
        public DockContainer GetDock(eDockContainerType _type, int _desktop = -1)
        {
            if (!m_docks.TryGetValue(_type, out var dock))
                m_docks[_type] = dock = new DockContainer(_type);
            return dock;
        }

        /// <summary>The dock of the type (a floating dock by its id; none is kept here, so null for one).</summary>
        public IDockContainer GetDock(eDockContainerType _type, int _desktop, Guid _floatingDock) => _floatingDock == Guid.Empty ? GetDock(_type, _desktop) : null;

        /// <summary>A floating dock (one of its own, not kept: the desktop has its side docks only).</summary>
        public IDockContainer CreateFloatingDock(FloatingDockInfo _info, int _desktop) => new DockContainer(eDockContainerType.None);

        /// <summary>The dock holding the window, its tab and cell (null when it is not docked).</summary>
        public IDockContainer FindContainingDock(GUIBase _window, out int _tab, out int _cell, out int _position)
        {
            _cell = 0;
            _position = 0;
            foreach (var dock in m_docks.Values)
            {
                _tab = dock.Docked.IndexOf(_window);
                if (_tab >= 0)
                    return dock;
            }
            _tab = -1;
            return null;
        }

        /// <summary>A new desktop window (the IDE keeps one desktop: its id).</summary>
        public int AddDesktop(int _x, int _y, int _width, int _height, string _name, bool _a) => DesktopManager.PrimaryDesktop;

        /// <summary>The menu bar the desktop shows while the gadget that registered it is in front (headless: the last
        /// one registered, shown beside the desktop's own).</summary>
        public void RegisterMenuBar(SolbeTec.GUI.Gadgets.MenuBar _bar) => RegisteredMenuBar = _bar;

        public SolbeTec.GUI.Gadgets.MenuBar RegisteredMenuBar { get; private set; }

        /// <summary>The window belongs to the IDE's main window.</summary>
        public void SetOwner(GUIBase _window)
        {
        }

        /// <summary>The desktop tab (workspace) holding the gadget, or null.</summary>
        public Gadgets.TabItem FindContainingWorkspace(GUIBase _gadget)
        {
            for (var g = _gadget; g != null; g = g.Parent)
                if (g is DesktopTab tab)
                    return tab;
            return CurrentWorkspace;
        }

        /// <summary>Links the second window to the first (they move and close together; kept headless).</summary>
        public void AddChainLink(Window _first, Window _second)
        {
            if (_second != null && !m_windows.Contains(_second))
                AddWindow(_second, true);
        }

        /// <summary>The mouse events of the gadget go to another from now (a drag handed over; nothing moves headless).</summary>
        public void TransferGadgetMouseEvents(GUIBase _gadget)
        {
        }

        /// <summary>Raised with the gadget the mouse locks (a title bar being dragged), null when it lets go.</summary>
        public static WeakEvent<Action<GUIBase>> OnGadgetLocked { get; } = new WeakEvent<Action<GUIBase>>();

        /// <summary>Opens a tab on the desktop (the IDE has one), titled by the localised string of the key.</summary>
        public DesktopTab OpenLocalisedDesktopTab(string _localisedName, bool _a, int _desktop) => OpenLocalisedDesktopTab(_localisedName, _a);

        /// <summary>Shows a docked window's tab and focuses it.</summary>
        public void ActivateDockedWindow(Window _window) => SetFocus(_window, true);

        /// <summary>Whether the mouse is over the gadget: the gadget the user moved it onto is it or one of its children.</summary>
        public static bool MouseIsOverGadget(GUIBase _gadget, int _x, int _y)
        {
            for (var g = Instance.Hovered; g != null; g = g.Parent)
                if (g == _gadget)
                    return true;
            return false;
        }

        /// <summary>The mouse and the desktop window, headless: the mouse rests at the origin, nothing is pressed.</summary>
        public static int MouseX => DesktopManager.MouseX;
        public static int MouseY => DesktopManager.MouseY;
        public static eMouseButtons MouseButtons => DesktopManager.MouseButtons;
        public static int Width => DesktopManager.CurrentDisplayWidth;
        public static int Height => DesktopManager.CurrentDisplayHeight;
        public static int MouseOverDesktopID => 0;

        public static WeakEvent<Action<TimeSpan, rect>> OnPostRender { get; } = new WeakEvent<Action<TimeSpan, rect>>();

        public static Desktop GetDesktop(int _id) => _id == 0 ? Desktop.Main : null;

        public void SetActiveGadget(GUIBase _gadget) => SetFocus(_gadget);

        /// <summary>The desktop the user works on (headless: the one).</summary>
        public static int CurrentDesktopID => DesktopManager.PrimaryDesktop;

        /// <summary>Raised when the code asks the user to sign in (with whether the older sign-in is asked for).</summary>
        public static WeakEvent<Action<bool>> OnLoginUser { get; } = new WeakEvent<Action<bool>>();

        public void LoginUser(bool _legacy) => OnLoginUser.Throw(_legacy);

        /// <summary>The gadget under the mouse (none headless: the mouse is over nothing).</summary>
        public GUIBase GetMouseOverGadget() => null;

        /// <summary>The desktop holding the gadget (the IDE has one, 0).</summary>
        public int FindContainingDesktop(GUIBase _gadget) => 0;


        public void Throw_MenuUpdated(DesktopDetails _details)
        {
        }

        /// <summary>The tab of the main desktop shown (the one opened last, until another is shown).</summary>
        public DesktopTab CurrentWorkspace => Gadgets.TabControl.Main.SelectedTab is DesktopTab shown && m_windows.Contains(shown) ? shown : m_windows.OfType<DesktopTab>().LastOrDefault();

        /// <summary>The workspaces (tabs) of the desktop, in the order they opened.</summary>
        public IEnumerable<Gadgets.TabItem> GetWorkspaces(int _desktopId) => m_windows.OfType<DesktopTab>();

        /// <summary>Opens a tab on the main desktop titled as given.</summary>
        public DesktopTab OpenDesktopTab(string _name, bool _activate)
        {
            var tab = new DesktopTab(_name);
            AddWindow(tab);
            if (_activate)
                tab.ActivateTab();
            return tab;
        }

        /// <summary>Closes the workspace tab (true when it closed).</summary>
        public bool CloseWorkspace(GUIBase _tab)
        {
            _tab?.Close();
            return _tab != null;
        }

        private int m_nextCursor = 1;

        /// <summary>Shows the mouse cursor (nothing headless); the id is what RemoveCursor takes.</summary>
        public int PushCursor(MouseCursor _cursor) => m_nextCursor++;

        public void RemoveCursor(int _id)
        {
        }

        /// <summary>Shows the mouse cursor of the name (nothing headless); the id is what RemoveCursor takes.</summary>
        public int AddCursor(string _cursor) => m_nextCursor++;

        /// <summary>Whether the IDE's menu bars take the user's input.</summary>
        public bool IDEMenuBarsEnabled { get; private set; }

        public void EnableIDEMenuBars(bool _enable) => IDEMenuBarsEnabled = _enable;

        /// <summary>Puts the gadgets of the layout in the gadget.</summary>
        public void AddLayout(GUIBase _gadget, LayoutID _layout) => LayoutManager.AddLayout(_gadget, _layout);

        /// <summary>The gadget under the mouse pointer.</summary>
        public GUIBase Hovered { get; private set; }

        /// <summary>The user moves the mouse pointer onto the gadget: the one it leaves gets OnLeave, the gadget OnEnter.</summary>
        public void MoveMouseTo(GUIBase _gadget)
        {
            if (_gadget == Hovered)
                return;
            var left = Hovered;
            Hovered = _gadget;
            left?.MouseLeave();
            _gadget?.MouseEnter();
        }

        /// <summary>The progress bars shown, by id: their value and caption.</summary>
        public Dictionary<string, (float Value, string Caption)> ProgressBars { get; } = new Dictionary<string, (float, string)>();

        public void UpdateProgressBar(string _id, float _value, bool _show, string _caption)
        {
            lock (ProgressBars)
                ProgressBars[_id] = (_value, _caption);
        }

        public void CompleteProgressBar(string _id, bool _failed) => CompleteProgressBar(_id);

        /// <summary>Shows (or moves on) the named progress bar; _marquee: no known end (its value -1).</summary>
        public void UpdateProgressBar(string _id, float _value, bool _marquee = false)
        {
            lock (ProgressBars)
                ProgressBars[_id] = (_marquee ? -1 : _value, ProgressBars.TryGetValue(_id, out var bar) ? bar.Caption : null);
        }

        public void CompleteProgressBar(string _id)
        {
            lock (ProgressBars)
                ProgressBars.Remove(_id);
        }

        /// <summary>Runs a frame: the actions queued for the main thread, then the frame events.</summary>
        private static readonly System.Diagnostics.Stopwatch ms_frameClock = System.Diagnostics.Stopwatch.StartNew();

        public static void Frame()
        {
            ms_mainThread = Environment.CurrentManagedThreadId;
            while (ms_later.TryDequeue(out var later))
                later();
            var delta = ms_frameClock.Elapsed;
            ms_frameClock.Restart();
            DeltaTime = delta;
            OnPreProcess.Throw(delta);
            OnProcess.Throw(delta);
            OnPostInput.Throw();
            OnPostLayout.Throw();
            foreach (var window in Instance.Windows)
                window.Render(delta);
        }

        public static void DoLaterOnMainThread(Action _action) => ms_later.Enqueue(_action);

        /// <summary>The thread the GUI runs on (the one that first ran a frame).</summary>
        private static int ms_mainThread = -1;

        /// <summary>Runs the action now on the GUI's thread; from another thread, at the next frame.</summary>
        public static void DoNowIfOnMainThreadOrDefer(PostLayoutEvent _action)
        {
            if (Environment.CurrentManagedThreadId == ms_mainThread)
                _action();
            else
                DoLaterOnMainThread(() => _action());
        }

        public static WorkspaceArea GetCurrentWorkspaceArea() => ms_workspaceArea;

        private static readonly Dictionary<int, DesktopDetails> ms_desktops = new Dictionary<int, DesktopDetails>();

        /// <summary>The desktop's details (its toolbar and chrome), made on first use.</summary>
        public DesktopDetails GetDesktopDetails(int _desktop)
        {
            lock (ms_desktops)
            {
                if (!ms_desktops.TryGetValue(_desktop, out var details))
                    ms_desktops[_desktop] = details = new DesktopDetails();
                return details;
            }
        }

        public void AddWindow(GUIBase _window, bool _modal = false, bool _centre = false, object _desktop = null)
        {
            if (_window != null && !m_windows.Contains(_window))
                m_windows.Add(_window);
        }

        public void RemoveWindow(GUIBase _window)
        {
            m_windows.Remove(_window);
            if (ActiveWindow == _window)
                ActiveWindow = null;
            if (ActiveGadget != null && (ActiveGadget == _window || ActiveGadget.Destroyed))
                ActiveGadget = null;
        }

        /// <summary>
        /// Gives the gadget the keyboard focus (the gadget that had it loses it); the window holding it becomes the
        /// active window.
        /// </summary>
        /// <summary>Puts the window in front of the others (the list's last), without focusing it.</summary>
        public void BringWindowToFront(GUIBase _window, bool _animate = false)
        {
            if (_window != null && m_windows.Remove(_window))
                m_windows.Add(_window);
        }

        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false)
        {
            var window = _gadget;
            while (window?.Parent != null)
                window = window.Parent;
            ActiveWindow = window is Gadgets.TabItem ? _gadget.GetParentWindow() : window;
            var previous = ActiveGadget;
            if (previous == _gadget)
                return;
            ActiveGadget = _gadget;
            previous?.OnFocus.Throw(false);
            _gadget?.OnFocus.Throw(true);
            OnFocusChange.Throw(_gadget, ActiveWindow);
        }

        /// <summary>Moves the keyboard's focus to the gadget (as the arrow keys do).</summary>
        public void MoveFlowTo(GUIBase _gadget, bool _a = false) => SetFocus(_gadget);

        /// <summary>
        /// Moves the keyboard's focus to the next (or previous) gadget of the active window that takes it (AcceptsFlow),
        /// in the window's order, going round at the end (as the arrow and Tab keys do).
        /// </summary>
        public void MoveFlow(eFlowDirection _direction)
        {
            var flow = ActiveWindow?.Descendants().Where(g => g.AcceptsFlow && g.Visible && !g.RequestDisabled).ToList();
            if (flow == null || flow.Count == 0)
                return;
            int at = -1;
            for (var g = ActiveGadget; g != null && at < 0; g = g.Parent)
                at = flow.IndexOf(g);
            int next = _direction == eFlowDirection.NEXT ? at + 1 : at - 1;
            if (at < 0)
            {
                // From a gadget holding flow gadgets, into its first; from outside the flow, to the first (or last).
                int inside = ActiveGadget == null ? -1 : flow.FindIndex(g => ActiveGadget.Descendants().Contains(g));
                next = inside >= 0 ? inside : _direction == eFlowDirection.NEXT ? 0 : flow.Count - 1;
            }
            SetFocus(flow[(next % flow.Count + flow.Count) % flow.Count]);
        }

        /// <summary>The gadgets of a layout that a plugin ships (see LayoutManager).</summary>
        public LayoutGadgets CreateLayout(string _name) => LayoutManager.CreateLayout(_name);

        /// <summary>The gadgets of a layout the id names (a plugin's, see LayoutManager; an XML one given is not read).</summary>
        public List<IGadget> CreateGadgets(System.Xml.XmlElement _layout, LayoutID _id) => LayoutManager.CreateLayout(_id?.Name);

        /// <summary>Lays every desktop out again at the DPI scale (in percent; nothing is laid out headless).</summary>
        public void LayoutAllDesktopsWithDpiOverrideChange(int _percentage) => Desktop.MasterDPIOverridePercentageInt = _percentage;

        /// <summary>Opens a tab on the main desktop, titled by the localised string of the key.</summary>
        public DesktopTab OpenLocalisedDesktopTab(string _localisedName, bool _a = false)
        {
            var tab = new DesktopTab(_localisedName);
            AddWindow(tab);
            return tab;
        }

        /// <summary>Opens a tab on the main desktop holding the content.</summary>
        public DesktopTab OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a)
        {
            var tab = OpenLocalisedDesktopTab(_localisedName);
            tab.TabPanel.AddGadget(_content);
            return tab;
        }

        Gadgets.TabItem IWindowInterface.OpenLocalisedDesktopTab(string _localisedName, bool _a) => OpenLocalisedDesktopTab(_localisedName, _a);

        Gadgets.TabItem IWindowInterface.OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a) => OpenLocalisedDesktopTab(_localisedName, _content, _a);

        public void AddUnhandledOsDropDelegate(OSDndEvent _handler) => m_unhandledOsDrop.Add(_handler);

        public void RemoveUnhandledOsDropDelegate(OSDndEvent _handler) => m_unhandledOsDrop.Remove(_handler);

        /// <summary>
        /// Files dropped on the IDE from the OS where no gadget takes them: each handler added for such drops gets
        /// them. Returns the number of handlers.
        /// </summary>
        public int DropFiles(IReadOnlyList<string> _files)
        {
            var handlers = m_unhandledOsDrop.ToList();
            foreach (var handler in handlers)
                handler(eOSDndEventType.FilesDropped, 0f, 0f, _files);
            return handlers.Count;
        }
    }
}
