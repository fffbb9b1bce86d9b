// Stands in for the GUI toolkit's expandable category (SolbeTec.GUI.Gadgets.ExpandableCategory): a header the user clicks
// to show or hide what is under it; its caption, header height and whether it is collapsed.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ExpandableCategory : GUIBase
    {
        public string LocalisationCaption { get; set; }
        public GUIMeasurement HeaderHeight { get; set; } = GUIMeasurement.DpiPixels(24);
        public bool AllowExpand { get; set; } = true;
        public bool IsCollapsed { get; private set; }

        /// <summary>A mouse press on the header.</summary>
        public WeakEvent<MouseEvent> OnHeaderMouseDown { get; } = new WeakEvent<MouseEvent>();

        public override string DisplayText => LocalisationCaption;

        /// <summary>Collapses or expands the category (when it may expand).</summary>
        public void ToggleCollapseCategory(bool _collapse)
        {
            IsCollapsed = _collapse || !AllowExpand;
            UpdateHeight(true);
        }

        /// <summary>Fits the category's height to what it shows; whether it changed.</summary>
        public virtual bool UpdateHeight(bool _force = false) => false;

        /// <summary>The category's page is as wide as it is set to be (its Width).</summary>
        public override float HorizontalPageSize => Width?.ToPixels(this) ?? 0f;
    }
}
