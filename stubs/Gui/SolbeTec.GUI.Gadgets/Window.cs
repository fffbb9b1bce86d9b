// Stands in for the GUI toolkit's window (SolbeTec.GUI.Gadgets.Window): a top-level gadget that the window
// manager lists while it is open.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Window : GUIBase
    {
        public string Caption { get; set; }
        public string LocalisationCaption { get; set; }

        public WeakEvent<EmptyCallback> OnCloseBegin { get; } = new WeakEvent<EmptyCallback>();

        public override string DisplayText => Caption ?? (LocalisationCaption != null ? Language.GetString(LocalisationCaption, WindowTitleBar.LocalisationArguments ?? Array.Empty<object>()) : null);

        /// <summary>The title bar (its localisation arguments fill the caption's places).</summary>
        public Label WindowTitleBar { get; } = new Label();

        public void Close(eWindowCloseReason _reason) => Close();

        public override void Close()
        {
            OnCloseBegin.Throw();
            base.Close();
        }
    }
}
