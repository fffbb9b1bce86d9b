/*
 * Wraps List<T> and Dictionary<TKey,TValue> so that mutating calls report themselves. Each
 * redeclared method does the base work, then Throw_Change tells the collection's own watchers and
 * forwards the same notice to Owner. The undo and redo hooks keep no state of their own and pass
 * straight to Owner. Only the methods redeclared here report a change. Calls made through a
 * List<T>, Dictionary or interface reference, the indexer setter and other base methods such as
 * AddRange change the items with no notice.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

// ResourceList<> and ResourceDictionary<,>:
// the collections a resource's properties hold. They serialise as JSON arrays and
// objects, keep their own change watchers (like GMRoomSettings), report a change when items are
// added or removed, and pass change notices and undo on to the resource that owns them (Owner).
namespace SolbeTec.Resources
{
    public class ResourceList<T> : List<T>, IChangeable
    {
        public ResourceList() { }
        public ResourceList(IEnumerable<T> _items) : base(_items) { }
        public ResourceList(int _capacity) : base(_capacity) { }

        /// <summary>
        /// Callbacks keyed by property name; they are added, removed and raised only through the
        /// Changeable helpers.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// When null, notices stay with the local watchers and the undo hooks do nothing.
        /// </summary>
        [JsonIgnore] public IChangeable Owner { get; set; }
        /// <summary>
        /// While set, Throw_Change returns at once, so neither the local watchers nor Owner hear of
        /// changes, though the items still change.
        /// </summary>
        [JsonIgnore] public bool EventsSuppressed { get; set; }

        public new void Add(T _item) { base.Add(_item); Throw_Change("Add", this); }
        public new void Insert(int _index, T _item) { base.Insert(_index, _item); Throw_Change("Insert", this); }
        /// <summary>
        /// Reports only when the item was found, so removing an absent item returns false with no
        /// notice.
        /// </summary>
        public new bool Remove(T _item) { bool removed = base.Remove(_item); if (removed) Throw_Change("Remove", this); return removed; }
        /// <summary>
        /// An index out of range throws in the base call, before any notice is sent.
        /// </summary>
        public new void RemoveAt(int _index) { base.RemoveAt(_index); Throw_Change("RemoveAt", this); }
        /// <summary>
        /// Reports even when the list was already empty.
        /// </summary>
        public new void Clear() { base.Clear(); Throw_Change("Clear", this); }

        /// <summary>
        /// The methods here pass _property explicitly rather than relying on the caller's name.
        /// _object defaults to the list, and _setDirty only reaches Owner.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (EventsSuppressed) return;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object ?? this);
            Owner?.Throw_Change(_property, _object ?? this, _setDirty);
        }
        public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        public void PreUndo() => Owner?.PreUndo();
        /// <summary>
        /// Returns the list itself, since the list keeps no undo data; commands go to Owner through
        /// StoreUndoCommand.
        /// </summary>
        public object Undo() => this;
        public void PostUndo() => Owner?.PostUndo();
        public void PreRedo() => Owner?.PreRedo();
        public object Redo() => this;
        public void PostRedo() => Owner?.PostRedo();
        /// <summary>
        /// Null commands are dropped, and with no Owner every command is dropped.
        /// </summary>
        public void StoreUndoCommand(IUndoCommand _command) { if (_command != null) Owner?.StoreUndoCommand(_command); }

        internal string DebugBrowserSummary => $"{Count} item(s)";
    }

    public static class ResourceListExtensions
    {
        /// <summary>Whether each item is in order with the next (by the comparison).</summary>
        public static bool IsOrdered<T>(this List<T> _items, Comparison<T> _comparison)
        {
            // Compares each item with the one before it, so equal neighbours pass and an empty or
            // one-item list counts as ordered. For [1, 3, 2] with an ascending comparison, 3
            // against 2 is positive and the result is false.
            for (int i = 1; i < _items.Count; i++)
                if (_comparison(_items[i - 1], _items[i]) > 0)
                    return false;
            return true;
        }

        /// <summary>
        /// The new list starts with no Owner and no watchers.
        /// </summary>
        public static ResourceList<T> ToResourceList<T>(this IEnumerable<T> _items) => new ResourceList<T>(_items);
    }

    public class ResourceDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IChangeable
    {
        public ResourceDictionary() { }
        public ResourceDictionary(IDictionary<TKey, TValue> _items) : base(_items) { }
        public ResourceDictionary(int _capacity) : base(_capacity) { }

        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        [JsonIgnore] public IChangeable Owner { get; set; }
        [JsonIgnore] public bool EventsSuppressed { get; set; }

        /// <summary>
        /// A duplicate key throws in the base call, so nothing is reported.
        /// </summary>
        public new void Add(TKey _key, TValue _value) { base.Add(_key, _value); Throw_Change("Add", this); }
        /// <summary>
        /// Reports only when the key was present.
        /// </summary>
        public new bool Remove(TKey _key) { bool removed = base.Remove(_key); if (removed) Throw_Change("Remove", this); return removed; }

        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (EventsSuppressed) return;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object ?? this);
            Owner?.Throw_Change(_property, _object ?? this, _setDirty);
        }
        public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null) => Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        public void PreUndo() => Owner?.PreUndo();
        public object Undo() => this;
        public void PostUndo() => Owner?.PostUndo();
        public void PreRedo() => Owner?.PreRedo();
        public object Redo() => this;
        public void PostRedo() => Owner?.PostRedo();
        public void StoreUndoCommand(IUndoCommand _command) { if (_command != null) Owner?.StoreUndoCommand(_command); }
    }
}
