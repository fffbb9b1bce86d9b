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

        /// <summary>The localised title's arguments.</summary>
        public string[] LocaliseArgs { get; set; }
        /// <summary>The window's client area (its gadgets are the window's own).</summary>
        public GUIBase ClientPanel => this;

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();
        /// <summary>Raised with true when the window becomes active, false when it stops being.</summary>
        public WeakEvent<Action<bool>> OnActiveStateChange { get; } = new WeakEvent<Action<bool>>();
        /// <summary>Raised once the window has closed.</summary>
        public WeakEvent<EmptyCallback> OnCloseComplete { get; } = new WeakEvent<EmptyCallback>();

        public Window()
        {
        }

        public Window(eWindowFlags _flags)
        {
            Flags = _flags;
        }

        public override string DisplayText => Title ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocaliseArgs ?? Array.Empty<object>()) : null);

        public void Close(eWindowCloseReason _reason) => Close();

        public override void Close()
        {
            OnCloseBegin.Throw();
            base.Close();
            OnCloseComplete.Throw();
        }
    }
}
