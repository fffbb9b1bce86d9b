// Stands in for the GUI toolkit's window (SolbeTec.GUI.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public class Window : GUIBase
    {
        public string Title { get; set; }
        public string LocalisationCaption { get; set; }
        public eWindowFlags Flags { get; }

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();
        /// <summary>Raised once the window has closed.</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();

        public Window()
        {
        }

        public Window(eWindowFlags _flags)
        {
            Flags = _flags;
        }

        public override string DisplayText => Title ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption) : null);

        public override void Close()
        {
            OnCloseBegin.Throw();
            base.Close();
            OnCloseComplete.Throw();
        }
    }
}
