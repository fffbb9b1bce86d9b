/*
 * Contracts for picking among id and name items: each item has an id, a name, a display name and
 * an empty flag, and the manager lists items and tracks the selected one and the one currently in
 * game options.
 */
using System.Collections.Generic;
using SolbeTec.Plugins.Build;

namespace SolbeTec.GUI.Gadgets.Settings.OperaGxSync
{
    public interface ISelectionItem
    {
        string Name { get; }
        string DisplayedName { get; }
        string Id { get; }
        bool IsEmpty { get; }
    }

    public interface IIdAndNameInforamitonManager
    {
        ISelectionItem CurrentItemInGameOptions { get; }
        IReadOnlyList<ISelectionItem> GetItems();
        ISelectionItem SelectedItem { get; set; }
        string SelectedItemId { get; }
        string SelectedItemName { get; }
    }
}
