/*
 * Records single edits to dictionaries and lists held in a property of an IChangeable object, so
 * the edits can be undone, redone and saved as JSON. Each command keeps a ResourceLocator built
 * from the changed instance. Undo and Redo ask the locator for that object and for an (owner,
 * property) pair, read the collection through the property, change it, and then either write it
 * back through the setter (dictionaries) or call Throw_Change on the owner (lists). Every Undo and
 * Redo runs between the instance's PreUndo/PostUndo or PreRedo/PostRedo calls. The serialisation
 * members are alike in each class and go through Json.NET with JSONSerialiseInfo.DefaultSettings.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Runtime.Serialization;
using SolbeTec.Resources;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Reverses or reapplies one dictionary[Key] assignment, keeping the value before (From) and
    /// after (To). Both directions write through the indexer, so the entry is added if the key is
    /// absent and overwritten if it is present.
    /// </summary>
    [DataContract]
    public class DictionarySetUndoCommand<T,U> : IUndoRedoCommand
    {
        [DataMember]
        T Key;

        [DataMember]
        U From;

        [DataMember]
        U To;

        /// <summary>
        /// Context, Description, Undo and Redo all go through this locator. It is set only by the
        /// four-argument constructor or by deserialisation.
        /// </summary>
        [DataMember]
        ResourceLocator Locator;
        public ResourceBase Context { get => Locator.GetResource(); }

        /// <summary>
        /// Exposed as text through resourceVersion. loadedVersion is a separate property and is
        /// only stored here.
        /// </summary>
        private SerialiseVersion version = new SerialiseVersion(1,0);

        /// <summary>
        /// Leaves every field at its default. Deserialise relies on it, and Json.NET then fills the
        /// members from the JSON.
        /// </summary>
        public DictionarySetUndoCommand()
        {

        }

        /// <summary>
        /// The instance goes to the locator with an empty property name and a true flag. From and
        /// To are stored as given, so for a reference-type U they are the caller's objects, not
        /// copies.
        /// </summary>
        public DictionarySetUndoCommand(T _key, U _from, U _to, IChangeable _instance)
        {
            Key = _key;
            From = _from;
            To = _to;
            Locator = new ResourceLocator(_instance, "", true);            
        }

        public object?  Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            // Item1 of the pair is the object that owns the property and Item2 is the property
            // itself. If the locator returns no pair, only the Pre/Post calls happen.
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var dictionary = anchor.Item2.GetValue(anchor.Item1) as IDictionary<T, U>;
                if(dictionary != null)
                {
                    // When the property does not hold an IDictionary<T,U>, this write is skipped,
                    // but the setter below still runs, with null.
                    dictionary[Key] = From;
                }
                // The same dictionary is assigned back through the property's setter after being
                // changed in place, so any logic in that setter runs for the change. The list
                // commands call Throw_Change instead.
                anchor.Item2.SetValue(anchor.Item1, dictionary);
            }
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var dictionary= anchor.Item2.GetValue(anchor.Item1) as IDictionary<T, U>;
                if (dictionary != null)
                {
                    // Mirrors Undo with To in place of From, so Undo followed by Redo leaves
                    // dictionary[Key] equal to To.
                    dictionary[Key] = To;
                }
                anchor.Item2.SetValue(anchor.Item1, dictionary);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            // For example, Key 3 and To "x" give "Modified item at Key 3 with Value x on "
            // followed by the anchor name and the property name. A null key or value adds nothing
            // to the text.
            get { return "Modified item at Key " + Key?.ToString() + " with Value " + To?.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator ; }

        /// <summary>
        /// For T string and U int this is "String,Int32". The property has no setter, so it is
        /// written out but ignored when reading back.
        /// </summary>
        [DataMember]
        public string elementType { get => typeof(T).Name + "," +typeof(U).Name; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }

        /// <summary>
        /// The Order of -10540 puts this member ahead of those left at the default order. The value
        /// is always the runtime class name, for example "DictionarySetUndoCommand`2", and the
        /// setter discards what it is given.
        /// </summary>
        [JsonProperty(Order = -10540), DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }

        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Builds and returns a new command from the text; this instance is not changed.
            return JsonConvert.DeserializeObject<DictionarySetUndoCommand<T,U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Overwrites this instance's members from the JSON. On any exception the message goes to
        /// MessageIO.ShowError and false is returned, and members set before the failure may keep
        /// their new values.
        /// </summary>
        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the text and serialises it again with the default settings without altering its
        /// content, so only the formatting can differ from the input.
        /// </summary>
        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// True only when the text equals this instance's own Serialise output character for
        /// character, so a difference in whitespace, member order or any value gives false.
        /// </summary>
        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }

    /// <summary>
    /// Clears a dictionary property on Redo. On Undo it puts back Datum, a dictionary that replaces
    /// the property's value as a whole rather than being merged into it.
    /// </summary>
    [DataContract]
    public class DictionaryClearUndoCommand<T,U> : IUndoRedoCommand
    {
        /// <summary>
        /// The snapshot that Undo assigns back. Redo swaps it for a copy whenever it is the very
        /// object about to be cleared.
        /// </summary>
        [DataMember]
        IDictionary<T,U> Datum;

        [DataMember]
        ResourceLocator Locator;
        public ResourceBase Context { get => Locator.GetResource(); }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public DictionaryClearUndoCommand()
        {

        }

        /// <summary>
        /// _datum is stored by reference, not copied here. Redo handles the case where it is also
        /// the dictionary being cleared.
        /// </summary>
        public DictionaryClearUndoCommand(IDictionary<T,U> _datum, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object?  Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {                
                // Assigns Datum itself, not a copy, so after Undo the property and Datum are the
                // same object again.
                anchor.Item2.SetValue(anchor.Item1, Datum);
            }           
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var dictionary = anchor.Item2.GetValue(anchor.Item1) as IDictionary<T,U>;
                if(dictionary != null)
                {
                    // Clearing the dictionary while it is Datum would empty the snapshot too, so
                    // Datum first becomes a new instance of the same concrete type built from its
                    // contents. That type needs a public constructor taking the dictionary, or
                    // Activator.CreateInstance throws. For example, after Undo puts {a:1} back, a
                    // second Redo finds the same reference, copies {a:1} into a new Datum, and
                    // only then clears the property's dictionary.
                    if (ReferenceEquals(dictionary, Datum))
                    {
                        Datum = (IDictionary<T,U>)Activator.CreateInstance(Datum.GetType(), Datum);
                    }
                    dictionary.Clear();
                }

                // Runs the setter with the now-empty dictionary, as DictionarySetUndoCommand does,
                // or with null if the property did not hold an IDictionary<T,U>.
                anchor.Item2.SetValue(anchor.Item1, dictionary);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            // Unlike the set command, this text names no key or value, because the whole
            // dictionary is affected.
            get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }

        /// <summary>
        /// Lists both type arguments by their short names, with no namespace.
        /// </summary>
        [DataMember]
        public string elementType { get => typeof(T).Name + "," + typeof(U).Name; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }
        [JsonProperty(Order = -10540), DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }

        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Reads back into a new DictionaryClearUndoCommand<T,U>. Datum is rebuilt from JSON,
            // so it is a different object from any dictionary in the live resource.
            return JsonConvert.DeserializeObject<DictionaryClearUndoCommand<T,U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // On failure, members read before the exception may already be replaced.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }

    //--------------------------------------------------------------------------------------------------------------------------
    // Generic Lists

    [DataContract]
    public class ListRemoveUndoCommand<T> : IUndoRedoCommand
    {

        /// <summary>
        /// Reverses removal of one list item by inserting Datum back at Index, and repeats it by
        /// removing Datum again. This field holds the removed item.
        /// </summary>
        [DataMember] 
        T Datum;

        [DataMember]
        ResourceLocator Locator; 
        
        /// <summary>
        /// The position the item had when it was removed. Only Undo uses it.
        /// </summary>
        [DataMember]
        int Index;

        public ResourceBase Context { get => Locator.GetResource(); }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public ListRemoveUndoCommand()
        {

        }
        /// <summary>
        /// When Undo runs, Index must lie between 0 and the list's Count, or IList.Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ListRemoveUndoCommand(T _datum, int _index, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
            Index = _index;
        }

        public object? Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var anchor = Locator.GetProperty();
            // Throw_Change is called on the owner with the property name after the insert, and the
            // property setter is not run. If the value is not an IList<T>, the insert is skipped
            // but Throw_Change still fires.
            if (anchor != null)
            {
                (anchor.Item2.GetValue(anchor.Item1) as IList<T>)?.Insert(Index, Datum);
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            // IList.Remove finds the item by equality and takes the first element equal to Datum;
            // Index is not consulted.
            if (anchor != null)
            {
                (anchor.Item2.GetValue(anchor.Item1) as IList<T>)?.Remove(Datum);
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            // Reports the stored Index, for example "Removed item at index 2 from " followed by
            // the anchor and property names.
            get { return "Removed item at index " + Index.ToString() + " from " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }

        /// <summary>
        /// Only the short name of T, such as "Int32", with no generic arguments, unlike
        /// PropertyUndoCommand.
        /// </summary>
        [DataMember]
        public string elementType { get => typeof(T).Name ; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }
        [JsonProperty(Order = -10540), DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }
        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<ListRemoveUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // Fills Datum, Locator and Index from the JSON, replacing their current values.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }

    /// <summary>
    /// Reverses adding one item by removing Datum, and repeats it by adding Datum at the end or
    /// inserting it at Index.
    /// </summary>
    [DataContract]
    public class ListAddUndoCommand<T> : IUndoRedoCommand
    {

        [DataMember]
        T Datum;

        [DataMember]
        ResourceLocator Locator;

        /// <summary>
        /// -1, the constructor's default, means append at the end. Any other value is an insert
        /// position.
        /// </summary>
        [DataMember]
        int Index;

        public ResourceBase Context { get => Locator.GetResource(); }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public ListAddUndoCommand()
        {

        }

        public ListAddUndoCommand(T _datum, IChangeable _instance, int _index = -1)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
            Index = _index;
        }

        /// <summary>
        /// Removal is by equality: the first element equal to Datum goes, even if it is not the one
        /// that was added.
        /// </summary>
        public object? Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                (anchor.Item2.GetValue(anchor.Item1) as IList<T>)?.Remove(Datum);
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var list = (anchor.Item2.GetValue(anchor.Item1) as IList<T>);
                // -1 selects Add. Any other value goes to Insert, which throws if it lies outside
                // 0..Count; for example, Index 2 on [a, b, c] gives [a, b, Datum, c].
                if (-1 == Index)
                {
                    list?.Add(Datum);
                }
                else
                {
                    list?.Insert(Index, Datum);
                }
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            // With the default index this reads "Added item at index -1 to ...".
            get { return "Added item at index "+Index.ToString()+" to " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }

        [DataMember]
        public string elementType { get => typeof(T).Name; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }
        [JsonProperty(Order = -10540),
    DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }

        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // The result is a new command whose Datum comes from the JSON, not from the live list.
            return JsonConvert.DeserializeObject<ListAddUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }

    /// <summary>
    /// Reverses or reapplies the replacement of the list element at Index, From being the old value
    /// and To the new one.
    /// </summary>
    [DataContract]
    public class ListSetUndoCommand<T> : IUndoRedoCommand
    {

        [DataMember]
        T From;

        [DataMember]
        T To;

        /// <summary>
        /// Must be below the list's Count when Undo or Redo runs, or the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [DataMember]
        int Index;

        [DataMember]
        ResourceLocator Locator;
        public ResourceBase Context { get => Locator.GetResource(); }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public ListSetUndoCommand()
        {

        }

        public ListSetUndoCommand(T _from, T _to, int _index, IChangeable _instance)
        {
            From = _from;
            To = _to;
            Index = _index;
            Locator = new ResourceLocator(_instance, "", true);            
        }

        public object? Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var list = anchor.Item2.GetValue(anchor.Item1) as IList<T>;
                if(list != null)
                {
                    // Writes by position, not by equality, so whatever now sits at Index is
                    // overwritten with From.
                    list[Index] = From;
                }
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var list = anchor.Item2.GetValue(anchor.Item1) as IList<T>;
                if (list != null)
                {
                    // Same position write with To, after which Throw_Change is raised on the
                    // owner.
                    list[Index] = To;
                }
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            // Names only the index. Neither value is shown.
            get { return "Modified item at index " + Index.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }

        [DataMember]
        public string elementType { get => typeof(T).Name; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }
        [JsonProperty(Order = -10540), DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }

        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<ListSetUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }

    /// <summary>
    /// Clears a list property on Redo and, on Undo, assigns Datum back as the property's whole
    /// value.
    /// </summary>
    [DataContract]
    public class ListClearUndoCommand<T> : IUndoRedoCommand
    {
        [DataMember]
        IList<T> Datum;

        [DataMember]
        ResourceLocator Locator;
        public ResourceBase Context { get => Locator.GetResource(); }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public ListClearUndoCommand()
        {

        }

        /// <summary>
        /// Datum is kept as the reference that is passed in. If the caller then clears that same
        /// list object, Undo has nothing left to restore, so the caller should pass a separate
        /// collection holding the prior contents.
        /// </summary>
        public ListClearUndoCommand(IList<T> _datum, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);            
        }

        public object? Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {                
                // Datum itself becomes the property value, so the property and the snapshot are
                // one object until the next Redo copies it.
                anchor.Item2.SetValue(anchor.Item1, Datum);
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var anchor = Locator.GetProperty();
            if (anchor != null)
            {
                var list = anchor.Item2.GetValue(anchor.Item1) as IList<T>;
                // When the property holds Datum itself, Datum is replaced before clearing by a new
                // instance of its concrete type built from its contents; for List<T>, the
                // constructor taking an IEnumerable<T> serves. A type without such a constructor
                // makes Activator.CreateInstance throw.
                if (list != null && ReferenceEquals(list, Datum))
                {
                    Datum = (IList<T>)Activator.CreateInstance(Datum.GetType(), Datum);
                }
                // Clears whatever list the property holds. If the value is not an IList<T>,
                // nothing is cleared, but Throw_Change still fires.
                list?.Clear();
                (anchor.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName(), null, true);
            }
            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }

        [DataMember]
        public string elementType { get => typeof(T).Name; }

        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }
        [JsonProperty(Order = -10540), DataMember]
        public string resourceType { get => GetType().Name; set => value = ""; }

        #region Serialisation

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Datum read back from JSON is a fresh list, separate from the live one.
            return JsonConvert.DeserializeObject<ListClearUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
            return true;
        }

        public string Upgrade(string _object)
        {
            JObject jsonRequest = JObject.Parse(_object);
            return JsonConvert.SerializeObject(jsonRequest, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Any change to Datum's contents since the text was produced makes the comparison fail.
        /// </summary>
        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }
}
