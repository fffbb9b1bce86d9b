// Stands in for the GUI toolkit's window (SolbeTec.GUI.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void ResizeEvent(GUIMeasurement[] _anchors, GUIMeasurement _width, GUIMeasurement _height);

    public class Window : GUIBase
    {
        public string Title { get; set; }
        /// <summary>The caption shown (the title).</summary>
        public string Caption { get => Title; set => Title = value; }
        public string LocalisationCaption { get; set; }
        public eWindowFlags Flags => WindowFlags;

        /// <summary>The localised title's arguments.</summary>
        public string[] LocaliseArgs { get; set; }

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();
        /// <summary>Raised once the window has closed.</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();
        public WeakEvent<ResizeEvent> OnResize { get; } = new WeakEvent<ResizeEvent>();

        /// <summary>The title bar (the window's own part) and the client area (its gadgets are the window's own).</summary>
        public Gadgets.TitleBar WindowTitleBar { get; } = new Gadgets.TitleBar { LayoutID = new LayoutID("titlebar") };
        public GUIBase ClientPanel => this;

        /// <summary>The title's localisation key.</summary>
        public virtual string LocaliseTitle { get => LocalisationCaption; set => LocalisationCaption = value; }
        /// <summary>Whether the window sits in a dock (WindowManager.GetDock) rather than floating.</summary>
        public bool Docked { get; set; }
        public eWindowFlags WindowFlags { get; set; }
        /// <summary>The button Enter clicks.</summary>
        public string AcceptButtonID { get; set; }
        /// <summary>The localisation key of the title of the dock tab the window is docked in.</summary>
        public string DockTitle { get; set; }
        /// <summary>The manual's topic the help key opens for the window.</summary>
        public string HelpTag { get; set; }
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

        public override string DisplayText => Title ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocaliseArgs ?? Array.Empty<object>()) : null);

        public override void Close()
        {
            OnCloseBegin.Throw();
            base.Close();
            OnCloseComplete.Throw();
        }
    }
}
