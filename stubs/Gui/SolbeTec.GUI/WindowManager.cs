// Stands in for the IDE's window manager (SolbeTec.GUI.WindowManager), headless: one instance
// (IDE.WindowManager, ModulePackage.WindowManager) keeps the open windows, dialogs and desktop tabs in
// the order they opened; the static frame events run when the start calls Frame (after each line the
// user types); an OS file drop goes to the handlers added for drops that no gadget took.
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets.Containers;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI
{
    public class WindowManager
    {
        public static WindowManager Instance { get; } = new WindowManager();

        /// <summary>
        /// Set by the start once the IDE has loaded (after ide_loaded), just before OnIDELoaded is raised.
        /// </summary>
        public static bool IDELoaded { get; set; }

        public static WeakEvent<EmptyCallback> OnIDELoaded { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>Raised once a frame, in this order: OnPreProcess, OnProcess, OnPostInput, OnPostLayout.</summary>
        public static SystemWeakEvent<PreProcessEvent> OnPreProcess { get; } = new SystemWeakEvent<PreProcessEvent>();
        public static WeakEvent<EmptyCallback> OnProcess { get; } = new WeakEvent<EmptyCallback>();
        public static WeakEvent<EmptyCallback> OnPostInput { get; } = new WeakEvent<EmptyCallback>();
        public static WeakEvent<EmptyCallback> OnPostLayout { get; } = new WeakEvent<EmptyCallback>();

        private static readonly Queue<Action> ms_later = new Queue<Action>();
        private static readonly WorkspaceArea ms_workspaceArea = new WorkspaceArea();

        private readonly List<GUIBase> m_windows = new List<GUIBase>();
        private readonly List<OSDndEvent> m_unhandledOsDrop = new List<OSDndEvent>();

        /// <summary>The open windows, dialogs and desktop tabs, oldest first.</summary>
        public IReadOnlyList<GUIBase> Windows => m_windows.ToList();

        public GUIBase ActiveWindow { get; private set; }

        /// <summary>The gadget with the keyboard focus (it gets the keys the user types).</summary>
        public GUIBase ActiveGadget { get; private set; }

        /// <summary>The mouse and the desktop window, headless: the mouse rests at the origin, nothing is pressed.</summary>
        private readonly Dictionary<eDockContainerType, DockContainer> m_docks = new();

        /// <summary>The dock on the side of the desktop (-1: the main one).</summary>
        public DockContainer GetDock(eDockContainerType _type, int _desktop = -1)
        {
            if (!m_docks.TryGetValue(_type, out var dock))
                m_docks[_type] = dock = new DockContainer(_type);
            return dock;
        }

        /// <summary>Shows a docked window's tab and focuses it.</summary>
        public void ActivateDockedWindow(Window _window) => SetFocus(_window, true);

        /// <summary>Whether the point is over the gadget (headless: the mouse is over nothing).</summary>
        public static bool MouseIsOverGadget(GUIBase _gadget, int _x, int _y) => false;

        public static int MouseX => DesktopManager.MouseX;
        public static int MouseY => DesktopManager.MouseY;
        public static eMouseButtons MouseButtons => DesktopManager.MouseButtons;
        public static int Width => DesktopManager.CurrentDisplayWidth;
        public static int Height => DesktopManager.CurrentDisplayHeight;
        public static int MouseOverDesktopID => 0;

        /// <summary>Raised when the keyboard focus moves: the gadget that has it, the one that had it.</summary>
        public static WeakEvent<Action<GUIBase, GUIBase>> OnFocusChange { get; } = new WeakEvent<Action<GUIBase, GUIBase>>();
        public static WeakEvent<Action<TimeSpan, rect>> OnPostRender { get; } = new WeakEvent<Action<TimeSpan, rect>>();

        public static Desktop GetDesktop(int _id) => _id == 0 ? Desktop.Main : null;

        public void SetActiveGadget(GUIBase _gadget) => SetFocus(_gadget);

        /// <summary>The gadget under the mouse (none headless: the mouse is over nothing).</summary>
        public GUIBase GetMouseOverGadget() => null;

        /// <summary>The desktop holding the gadget (the IDE has one, 0).</summary>
        public int FindContainingDesktop(GUIBase _gadget) => 0;

        /// <summary>The details of a desktop's window chrome: none headless (no menu bar).</summary>
        public DesktopDetails GetDesktopDetails(int _id) => null;

        public void Throw_MenuUpdated(DesktopDetails _details)
        {
        }

        /// <summary>The tab of the main desktop shown last.</summary>
        public DesktopTab CurrentWorkspace => m_windows.OfType<DesktopTab>().LastOrDefault();

        /// <summary>Opens a tab on the main desktop titled as given.</summary>
        public DesktopTab OpenDesktopTab(string _name, bool _activate)
        {
            var tab = new DesktopTab(_name);
            AddWindow(tab);
            if (_activate)
                tab.ActivateTab();
            return tab;
        }

        public void CloseWorkspace(GUIBase _tab) => _tab?.Close();

        private int m_nextCursor = 1;

        /// <summary>Shows the mouse cursor (nothing headless); the id is what RemoveCursor takes.</summary>
        public int PushCursor(MouseCursor _cursor) => m_nextCursor++;

        public void RemoveCursor(int _id)
        {
        }

        /// <summary>The progress bars shown, by id: their value and caption.</summary>
        public Dictionary<string, (float Value, string Caption)> ProgressBars { get; } = new Dictionary<string, (float, string)>();

        public void UpdateProgressBar(string _id, float _value, bool _show, string _caption) => ProgressBars[_id] = (_value, _caption);

        public void CompleteProgressBar(string _id, bool _failed) => ProgressBars.Remove(_id);

        /// <summary>Runs a frame: the actions queued for the main thread, then the frame events.</summary>
        private static readonly System.Diagnostics.Stopwatch ms_frameClock = System.Diagnostics.Stopwatch.StartNew();

        public static void Frame()
        {
            while (ms_later.Count > 0)
                ms_later.Dequeue()();
            var delta = ms_frameClock.Elapsed;
            ms_frameClock.Restart();
            OnPreProcess.Throw(delta);
            OnProcess.Throw();
            OnPostInput.Throw();
            OnPostLayout.Throw();
        }

        public static void DoLaterOnMainThread(Action _action) => ms_later.Enqueue(_action);

        public static WorkspaceArea GetCurrentWorkspaceArea() => ms_workspaceArea;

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
        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false)
        {
            var window = _gadget;
            while (window?.Parent != null)
                window = window.Parent;
            ActiveWindow = window;
            var previous = ActiveGadget;
            if (previous == _gadget)
                return;
            ActiveGadget = _gadget;
            previous?.OnFocus.Throw(false);
            _gadget?.OnFocus.Throw(true);
            OnFocusChange.Throw(_gadget, previous);
        }

        /// <summary>The gadgets of a layout that a plugin ships (see LayoutManager).</summary>
        public List<IGadget> CreateLayout(string _name) => LayoutManager.CreateLayout(_name);

        /// <summary>Opens a tab on the main desktop, titled by the localised string of the key.</summary>
        public DesktopTab OpenLocalisedDesktopTab(string _localisedName, bool _a = false)
        {
            var tab = new DesktopTab(_localisedName);
            AddWindow(tab);
            return tab;
        }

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
