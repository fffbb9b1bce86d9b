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
    /// <summary>A frame's first event, with the time since the last frame.</summary>
    public delegate void PreProcessEvent(TimeSpan _deltaTime);

    public delegate void PostLayoutEvent();

    public class WindowManager : IWindowInterface
    {
        public static WindowManager Instance { get; } = new WindowManager();

        /// <summary>
        /// Set by the start once the IDE has loaded (after ide_loaded), just before OnIDELoaded is raised.
        /// </summary>
        public static bool IDELoaded { get; set; }

        /// <summary>The time since the frame before the last (zero at the first).</summary>
        public static TimeSpan DeltaTime { get; private set; }

        /// <summary>The size of the IDE's main window (headless: a fixed size).</summary>
        public static float Width => 1920f;
        public static float Height => 1080f;

        public static WeakEvent<EmptyCallback> OnIDELoaded { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>Raised once a frame, in this order: OnPreProcess, OnProcess, OnPostInput, OnPostLayout.</summary>
        public static WeakEvent<PreProcessEvent> OnPreProcess { get; } = new WeakEvent<PreProcessEvent>();
        public static WeakEvent<EmptyCallback> OnProcess { get; } = new WeakEvent<EmptyCallback>();
        public static WeakEvent<EmptyCallback> OnPostInput { get; } = new WeakEvent<EmptyCallback>();
        public static WeakEvent<PostLayoutEvent> OnPostLayout { get; } = new WeakEvent<PostLayoutEvent>();

        private static readonly Queue<Action> ms_later = new Queue<Action>();
        private static DateTime ms_lastFrame;
        private static readonly WorkspaceArea ms_workspaceArea = new WorkspaceArea();

        private readonly List<GUIBase> m_windows = new List<GUIBase>();
        private static readonly DesktopDetails ms_desktop = new DesktopDetails();
        private readonly Dictionary<string, float> m_progressBars = new Dictionary<string, float>();
        private readonly List<OSDndEvent> m_unhandledOsDrop = new List<OSDndEvent>();

        /// <summary>The open windows, dialogs and desktop tabs, oldest first.</summary>
        public IReadOnlyList<GUIBase> Windows => m_windows.ToList();

        public GUIBase ActiveWindow { get; private set; }

        /// <summary>Runs a frame: the actions queued for the main thread, then the frame events.</summary>
        public static void Frame()
        {
            while (ms_later.Count > 0)
                ms_later.Dequeue()();
            var now = DateTime.UtcNow;
            DeltaTime = ms_lastFrame == default ? TimeSpan.Zero : now - ms_lastFrame;
            OnPreProcess.Throw(DeltaTime);
            ms_lastFrame = now;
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
        }

        public void SetFocus(GUIBase _gadget, bool _bringToFront = true, bool _a = false, bool _b = false)
        {
            ActiveWindow = _gadget;
        }

        /// <summary>The gadgets of a layout that a plugin ships (see LayoutManager).</summary>
        public List<GUIBase> CreateLayout(string _name) => LayoutManager.CreateLayout(_name);

        List<IGadget> IWindowInterface.CreateLayout(string _name) => CreateLayout(_name).Cast<IGadget>().ToList();

        /// <summary>Opens a tab on the main desktop, titled by the localised string of the key.</summary>
        public TabItem OpenLocalisedDesktopTab(string _localisedName, bool _a = false)
        {
            var tab = new TabItem(_localisedName);
            AddWindow(tab);
            return tab;
        }

        /// <summary>Opens a tab on the main desktop holding the content.</summary>
        public TabItem OpenLocalisedDesktopTab(string _localisedName, GUIBase _content, bool _a)
        {
            var tab = OpenLocalisedDesktopTab(_localisedName);
            tab.TabPanel.AddGadget(_content);
            return tab;
        }

        public DesktopDetails GetDesktopDetails(int _desktopId) => ms_desktop;

        /// <summary>The progress bars shown (id and progress 0..1; below 0 while it only spins).</summary>
        public IReadOnlyDictionary<string, float> ProgressBars => new Dictionary<string, float>(m_progressBars);

        public void UpdateProgressBar(string _id, float _progress, bool _show) => m_progressBars[_id] = _progress;

        public void CompleteProgressBar(string _id, bool _a = false) => m_progressBars.Remove(_id);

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
