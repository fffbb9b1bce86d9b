// Stands in for the GUI toolkit's asset explorer popup (SolbeTec.GUI.Gadgets.Explorer.AssetExplorer): a popup listing
// items (resources); the user's click on one raises OnItemSelected with it and closes the popup.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.Explorer
{
    public class AssetExplorer : PopupWindow
    {
        public delegate void ItemSelected(GUIBase _item);

        public WeakEvent<ItemSelected> OnItemSelected { get; } = new WeakEvent<ItemSelected>();

        public AssetExplorer()
        {
        }

        /// <summary>A picker for the module (_owner), titled by the localisation key.</summary>
        public AssetExplorer(object _owner, string _title)
        {
            LayoutID = new LayoutID("AssetExplorer");
            LocalisationCaption = _title;
        }

        /// <summary>Adds an item; a selectable one is picked by the user's click.</summary>
        public void AddChildGadget(GUIBase _item, bool _selectable = true)
        {
            AddGadget(_item);
            if (_selectable)
                _item.OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
                {
                    OnItemSelected.Throw(_item);
                    DeactivatePopup();
                });
        }

        /// <summary>Opens the popup where the mouse is.</summary>
        public void ActivateAtMouse() => ActivatePopup();

        /// <summary>Gadgets shown under the list (e.g. an expression to pick instead).</summary>
        public void SetExtraGUI(GUIBase _gadget) => AddGadget(_gadget);

        /// <summary>Asked before the explorer closes: false keeps it open.</summary>
        public Func<bool> TestCanClose { get; set; }
    }
}
