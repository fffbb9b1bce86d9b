// Stands in for the GUI toolkit's window (SolbeTec.GUI.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void ResizeEvent(GUIMeasurement[] _anchors, GUIMeasurement _width, GUIMeasurement _height);

    public class Window : GUIBase
    {
        public string Caption { get; set; }
        /// <summary>The title (as Caption).</summary>
        public string Title { get => Caption; set => Caption = value; }
        public string LocalisationCaption { get; set; }
        public eWindowFlags Flags => WindowFlags;

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();
        /// <summary>Raised once the window has closed.</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();
        public WeakEvent<ResizeEvent> OnResize { get; } = new WeakEvent<ResizeEvent>();

        /// <summary>The title bar and the client area (the window's own parts).</summary>
        public GUIBase WindowTitleBar { get; } = new GUIBase("titlebar");
        public GUIBase ClientPanel { get; } = new GUIBase("client");

        /// <summary>The title's localisation key.</summary>
        public string LocaliseTitle { get => LocalisationCaption; set => LocalisationCaption = value; }
        /// <summary>Whether the window sits in a dock (WindowManager.GetDock) rather than floating.</summary>
        public bool Docked { get; set; }
        public eWindowFlags WindowFlags { get; set; }
        /// <summary>The button Enter clicks.</summary>
        public string AcceptButtonID { get; set; }
        public bool Minimized { get; set; }

        /// <summary>Lays the window's gadgets out again (headless: nothing is laid out).</summary>
        public void UpdateLayout()
        {
        }
        /// <summary>The localisation keys of the tooltips of a dialog's yes/no/cancel buttons.</summary>
        public string ButtonTipMessage_Yes { get; set; }
        public string ButtonTipMessage_No { get; set; }
        public string ButtonTipMessage_Cancel { get; set; }

        public Window()
        {
        }

        public Window(eWindowFlags _flags)
        {
            WindowFlags = _flags;
        }

        public override string DisplayText => Caption ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption) : null);

        public override void Close()
        {
            OnCloseBegin.Throw();
            base.Close();
            OnCloseComplete.Throw();
        }
    }
}
