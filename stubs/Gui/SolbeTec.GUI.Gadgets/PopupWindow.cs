// Stands in for the GUI toolkit's popup window (SolbeTec.GUI.Gadgets.PopupWindow): a window shown at a point (listed
// by the window manager while it is active); nothing is drawn.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class PopupWindow : Window
    {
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

        public void AddLayout(System.Xml.XmlElement _layout, LayoutInstanceID _instance = null)
        {
        }

        /// <summary>Shows the popup at the point (the window manager lists it).</summary>
        public void ActivateAt(point _position, object _size = null, bool animate = false, bool focus = false, int _desktop = 0, bool _c = false)
        {
            Position = _position;
            Active = true;
            WindowManager.Instance.AddWindow(this);
            OnActiveStateChange.Throw(true);
        }

        public void SetPosition(point _position, bool animate = false, bool _b = false) => Position = _position;

        public void DeactivatePopup()
        {
            if (!Active)
                return;
            Active = false;
            WindowManager.Instance.RemoveWindow(this);
            OnActiveStateChange.Throw(false);
        }
    }
}
