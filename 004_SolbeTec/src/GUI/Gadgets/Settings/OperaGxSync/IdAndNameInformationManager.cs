/*
 * A base for managers that hold a list of selection items, the user's chosen item and the item
 * named by the current project's options. Subclasses fill items by converting OperaGxIdNamePair
 * data through ToSelectionItem, and they supply GetItems and CurrentItemInGameOptions. Initialize
 * subscribes Reset to project close. Reset clears the list and the selection, then lets subclasses
 * clear more through AdditionalReset.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Plugins.Build;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public abstract class IdAndNameInformationManager : IIdAndNameInforamitonManager
    {
        protected List<ISelectionItem> items { get; set; } = new List<ISelectionItem>();

        public abstract ISelectionItem CurrentItemInGameOptions { get; }

        public ISelectionItem SelectedItem { get; set; }
        public string SelectedItemId => SelectedItem?.Id;
        public string SelectedItemName => SelectedItem?.Name;

        public abstract IReadOnlyList<ISelectionItem> GetItems();
        public void Initialize()
        {
            IDE.OnProjectClosed.DoEveryTime(Reset);
        }
        protected abstract ISelectionItem ToSelectionItem(OperaGxIdNamePair data);

        protected GMOperaGXOptions GetOptions()
        {
            return ProjectInfo.Current.GetOptions<GMOperaGXOptions>();
        }

        protected bool CurrentItemIsInList()
        {
            // Compares by Id and reads CurrentItemInGameOptions once for each item checked.
            return items.Any(group => group.Id == this.CurrentItemInGameOptions.Id);
        }

        public void Reset()
        {
            items.Clear();
            SelectedItem = null;
            AdditionalReset();
        }

        protected List<ISelectionItem> ToSelectionItems(List<OperaGxIdNamePair> itemsDataCollection)
        {
            return itemsDataCollection.Select(ToSelectionItem).ToList();
        }

        protected virtual void AdditionalReset()
        {
        }
    }
}
