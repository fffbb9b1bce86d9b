/*
 * Adds a sequence to an observable collection one item at a time, raising one Add notification per
 * item.
 */
using System.Collections.Generic;

namespace SolbeTec.Plugins.GMLVisual.Gadgets.Toolbox;

internal static class ObservableCollectionExtensions
{
    public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> _collection, IEnumerable<T> _add)
    {
        foreach(var entry in _add)
        {
            _collection.Add(entry);
        }
    }
}
