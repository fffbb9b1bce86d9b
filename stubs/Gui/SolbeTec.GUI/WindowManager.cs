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
    public class WindowManager : IWindowInterface
    {
        public static WindowManager Instance { get; } = new WindowManager();

        /// <summary>
        /// Set by the start once the IDE has loaded (after ide_loaded), just before OnIDELoaded is raised.
        /// </summary>
        public static bool IDELoaded { get; set; }

        public static WeakEvent<EmptyCallback> OnIDELoaded { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>Raised once a frame, in this order: OnPreProcess, OnProcess, OnPostInput, OnPostLayout.</summary>
        public static WeakEvent<ProcessEvent> OnPreProcess { get; } = new WeakEvent<ProcessEvent>();
        public static WeakEvent<ProcessEvent> OnProcess { get; } = new WeakEvent<ProcessEvent>();
        public static WeakEvent<EmptyCallback> OnPostInput { get; } = new WeakEvent<EmptyCallback>();
        public static WeakEvent<PostLayoutEvent> OnPostLayout { get; } = new WeakEvent<PostLayoutEvent>();

        private static readonly Queue<Action> ms_later = new Queue<Action>();
        private static readonly WorkspaceArea ms_workspaceArea = new WorkspaceArea();

        private readonly List<GUIBase> m_windows = new List<GUIBase>();
        private readonly List<OSDndEvent> m_unhandledOsDrop = new List<OSDndEvent>();

        /// <summary>The open windows, dialogs and desktop tabs, oldest first.</summary>
        public IReadOnlyList<GUIBase> Windows => m_windows.ToList();

        public GUIBase ActiveWindow { get; private set; }

        /// <summary>The gadget with the focus (the window given focus last).</summary>
        public GUIBase ActiveGadget => ActiveWindow;

        /// <summary>The size of the IDE's main window (headless: a desktop's).</summary>
        public static float Width => 1280;
        public static float Height => 720;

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

        /// <summary>Runs a frame: the actions queued for the main thread, then the frame events.</summary>
        public static void Frame()
        {
            ms_mainThread = Environment.CurrentManagedThreadId;
            while (true)
            {
                Action later;
                lock (ms_later)
                {
                    if (ms_later.Count == 0)
                        break;
                    later = ms_later.Dequeue();
                }
                later();
            }
            DateTime now = DateTime.UtcNow;
            TimeSpan elapsed = ms_lastFrame == default ? TimeSpan.Zero : now - ms_lastFrame;
            ms_lastFrame = now;
            OnPreProcess.Throw(elapsed);
            OnProcess.Throw(elapsed);
            OnPostInput.Throw();
            OnPostLayout.Throw();
        }

        private static DateTime ms_lastFrame;

        public static void DoLaterOnMainThread(Action _action)
        {
            lock (ms_later)
                ms_later.Enqueue(_action);
        }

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
        }

        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false)
        {
            ActiveWindow = _gadget;
        }

        /// <summary>The gadgets of a layout that a plugin ships (see LayoutManager).</summary>
        public List<IGadget> CreateLayout(string _name) => LayoutManager.CreateLayout(_name).Cast<IGadget>().ToList();

        /// <summary>The progress bars shown (their name, how far they are; -1 while they have no known end).</summary>
        public Dictionary<string, float> ProgressBars { get; } = new Dictionary<string, float>();

        public void UpdateProgressBar(string _name, float _progress, bool _marquee = false)
        {
            lock (ProgressBars)
                ProgressBars[_name] = _marquee ? -1 : _progress;
        }

        public void CompleteProgressBar(string _name, bool _success) => CompleteProgressBar(_name);

        public void CompleteProgressBar(string _name)
        {
            lock (ProgressBars)
                ProgressBars.Remove(_name);
        }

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
