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
        public static WeakEvent<PreProcessEvent> OnPreProcess { get; } = new WeakEvent<PreProcessEvent>();
        public static WeakEvent<ProcessEvent> OnProcess { get; } = new WeakEvent<ProcessEvent>();
        public static WeakEvent<PostInputEvent> OnPostInput { get; } = new WeakEvent<PostInputEvent>();
        public static WeakEvent<EmptyCallback> OnPostLayout { get; } = new WeakEvent<EmptyCallback>();

        private static readonly Queue<Action> ms_later = new Queue<Action>();
        private static DateTime ms_lastFrame;
        private static readonly WorkspaceArea ms_workspaceArea = new WorkspaceArea();

        private readonly List<GUIBase> m_windows = new List<GUIBase>();
        private readonly List<OSDndEvent> m_unhandledOsDrop = new List<OSDndEvent>();

        /// <summary>The open windows, dialogs and desktop tabs, oldest first.</summary>
        public IReadOnlyList<GUIBase> Windows => m_windows.ToList();

        public GUIBase ActiveWindow { get; private set; }
        /// <summary>The gadget that has the input focus.</summary>
        public GUIBase ActiveGadget { get; private set; }

        /// <summary>The workspace tab in front, where editors open.</summary>
        public TabItem CurrentWorkspace { get; } = new TabItem("workspace");

        private readonly List<WorkspaceChain> m_chains = new List<WorkspaceChain>();

        /// <summary>Runs a frame: the actions queued for the main thread, then the frame events.</summary>
        public static void Frame()
        {
            while (ms_later.Count > 0)
                ms_later.Dequeue()();
            var now = DateTime.Now;
            var delta = ms_lastFrame == default ? TimeSpan.Zero : now - ms_lastFrame;
            ms_lastFrame = now;
            OnPreProcess.Throw(delta);
            OnProcess.Throw(delta);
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
            ActiveGadget = _gadget;
        }

        /// <summary>Opens the editor window as the root of a new chain in the workspace.</summary>
        public WorkspaceChain AddChainRoot(GUIBase _window, TabItem _workspace)
        {
            AddWindow(_window);
            var chain = new WorkspaceChain(_window, _workspace ?? CurrentWorkspace);
            m_chains.Add(chain);
            _window.OnDestroyed.DoOnce(_ => m_chains.Remove(chain));
            return chain;
        }

        public WorkspaceChain FindParentChain(GUIBase _window) => m_chains.FirstOrDefault(c => c.Windows.Contains(_window));

        /// <summary>Scrolls the workspace to show the gadget (headless: nothing to scroll).</summary>
        public void PanToGadget(GUIBase _gadget)
        {
        }

        /// <summary>The gadgets of a layout that a plugin ships (see LayoutManager).</summary>
        public List<IGadget> CreateLayout(string _name) => LayoutManager.CreateLayout(_name).Cast<IGadget>().ToList();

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
