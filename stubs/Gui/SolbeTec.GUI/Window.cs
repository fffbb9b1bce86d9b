// Stands in for the GUI toolkit's window (SolbeTec.GUI.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public class Window : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>The title's localisation key.</summary>
        public string LocaliseTitle { get => LocalisationCaption; set => LocalisationCaption = value; }
        /// <summary>Whether the window sits in a dock (WindowManager.GetDock) rather than floating.</summary>
        public bool Docked { get; set; }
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
