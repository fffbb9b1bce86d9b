// Stands in for the GUI toolkit's asset picker (SolbeTec.GUI.Gadgets.Explorer.AssetExplorer): a popup listing
// items; the user's click on one raises OnItemSelected with it and closes the popup.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.Explorer
{
    public class AssetExplorer : Window
    {
        public delegate void ItemSelected(GUIBase _item);

        public WeakEvent<ItemSelected> OnItemSelected { get; } = new WeakEvent<ItemSelected>();

        /// <summary>A picker for the module (_owner), titled by the localisation key.</summary>
        public AssetExplorer(object _owner, string _title)
        {
            LayoutID = new LayoutID("AssetExplorer");
            LocalisationCaption = _title;
        }

        public void AddChildGadget(GUIBase _item, bool _selectable)
        {
            AddGadget(_item);
            if (_selectable)
                _item.OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
                {
                    OnItemSelected.Throw(_item);
                    Close();
                });
        }

        /// <summary>Opens the popup where the mouse is.</summary>
        public void ActivateAtMouse() => WindowManager.Instance.AddWindow(this);
    }
}
