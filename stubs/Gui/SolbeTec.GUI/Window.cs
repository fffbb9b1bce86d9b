// Stands in for the GUI toolkit's window (SolbeTec.GUI.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public delegate void ResizeEvent(GUIMeasurement[] _anchors, GUIMeasurement _width, GUIMeasurement _height);

    public class Window : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();
        public WeakEvent<ResizeEvent> OnResize { get; } = new WeakEvent<ResizeEvent>();

        /// <summary>The title bar and the client area (the window's own parts).</summary>
        public Gadgets.Label WindowTitleBar { get; } = new Gadgets.Label { LayoutID = new LayoutID("titlebar") };
        public GUIBase ClientPanel { get; } = new GUIBase("client");

        /// <summary>The title's localisation key.</summary>
        public string LocaliseTitle { get => LocalisationCaption; set => LocalisationCaption = value; }
        public eWindowFlags WindowFlags { get; set; }
        /// <summary>The button Enter clicks.</summary>
        public string AcceptButtonID { get; set; }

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
        }
    }
}
