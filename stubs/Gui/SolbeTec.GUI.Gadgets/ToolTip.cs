// Stands in for the GUI toolkit's tool tip (SolbeTec.GUI.Gadgets.ToolTip): its caption, shown or not.
namespace SolbeTec.GUI.Gadgets
{
    public class ToolTip : GUIBase
    {
        public string Caption { get; set; }
        public bool ShowAnimation { get; set; } = true;
        public bool Shown { get; private set; }

        public override string DisplayText => Caption;

        public void ActivateToolTip() => Shown = true;

        public void DeactivateToolTip(bool _immediate) => Shown = false;

        /// <summary>The gadget the tool tip shows for (while it is shown).</summary>
        protected GUIBase m_attachedGadget;

        /// <summary>Lays the tool tip out for its gadget before it shows.</summary>
        public virtual void SetupLayout(ToolTipInfo _info)
        {
        }

        /// <summary>The gadget shows its tool tip (of its custom class) when hovered.</summary>
        public static void AttachToGadget(GUIBase _gadget, ToolTipInfo _info) => _info.Attached = true;

        public static void DetachFromGadget(GUIBase _gadget, ToolTipInfo _info) => _info.Attached = false;

        /// <summary>The caption and description, as language keys.</summary>
        public string LocalisationCaption { get; set; }
        public string LocalisationDescription { get; set; }
    }
}
