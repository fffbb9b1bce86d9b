// Stands in for the GUI toolkit's popup window (SolbeTec.GUI.Gadgets.PopupWindow): a window (laid out as a grid, or
// from a layout) that opens over the IDE (ActivatePopup, ActivateAt) and closes again; the window manager lists it
// while it is open; nothing is drawn.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class PopupWindow : Window
    {
        private Grid m_grid;

        public bool ClampToView { get; set; } = true;
        public bool CloseOnFocusLost { get; set; } = true;
        public bool DisableCloseAnimation { get; set; }
        public bool AddToWorkspace { get; set; }
        public bool AllowRender { get; set; } = true;
        public GUIContentFlags ContentFlags { get; set; }
        public GUIBase FocusParent { get; set; }
        public eResizeFlags Resizing { get; set; }
        public bool Active { get; private set; }
        public point Position { get; private set; }

        public WeakEvent<ActiveStateChangeEvent> OnActiveStateChange { get; } = new WeakEvent<ActiveStateChangeEvent>();
        public WeakEvent<Action<GUIMeasurement[], GUIMeasurement, GUIMeasurement>> OnResize { get; } = new WeakEvent<Action<GUIMeasurement[], GUIMeasurement, GUIMeasurement>>();

        /// <summary>The grid the popup is laid out in (made on first use).</summary>
        public Grid Grid
        {
            get
            {
                if (m_grid == null)
                {
                    m_grid = new Grid();
                    AddGadget(m_grid);
                }
                return m_grid;
            }
        }

        public GridLayout[] GridColumnLayout
        {
            get => Grid.GridColumnLayout;
            set => Grid.GridColumnLayout = value;
        }

        public void AddChildGadget(GUIBase _gadget, int _row, int _column, int _rowSpan, int _columnSpan) => Grid.AddChildGadget(_gadget, _row, _column, _rowSpan, _columnSpan);

        /// <summary>Lays the popup out again (headless: nothing to lay out).</summary>
        public void UpdateLayout()
        {
        }

        public void UpdateLayout(bool _a, bool _b, rect _area, rect _clip, rect _screen, float _scale, float _x, float _y)
        {
        }

        public void ActivatePopup(bool _focus) => ActivatePopup();

        public void ActivatePopup()
        {
            if (Active)
                return;
            Active = true;
            WindowManager.Instance.AddWindow(this);
            OnActiveStateChange.Throw(true);
        }

        /// <summary>Shows the popup at the point (the window manager lists it).</summary>
        public void ActivateAt(point _position, object _size = null, bool animate = false, bool focus = false, int _desktop = 0, bool _c = false)
        {
            Position = _position;
            ActivatePopup();
        }

        /// <summary>Destroyed, not only hidden, when it closes.</summary>
        public bool DestroyOnClose { get; set; }

        /// <summary>Shows the popup where the mouse is.</summary>
        public void ActivateAtMouse(object _gadget = null, bool _a = true, int _desktop = -1) => ActivateAt(new point(DesktopManager.MouseX, DesktopManager.MouseY));

        public void SetPosition(point _position, bool animate = false, bool _b = false) => Position = _position;

        public void DeactivatePopup()
        {
            if (!Active)
                return;
            Active = false;
            WindowManager.Instance.RemoveWindow(this);
            OnActiveStateChange.Throw(false);
            if (DestroyOnClose)
                Destroy();
        }
    }
}
