/*
 * Undo and redo commands for edits made to objects that implement IChangeable: a dictionary entry
 * set or cleared, a list item added, removed, set or cleared, a plain property changed, and a
 * group of commands run together. Each command stores a ResourceLocator plus the old and new
 * values. On undo or redo it resolves the locator to the owning object and a PropertyInfo, then
 * reads or writes the property through reflection. Each single-edit command calls that object's
 * Pre and Post hooks around the change. Each command can also write itself to JSON and read itself
 * back with Newtonsoft.Json and the shared JSONSerialiseInfo settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Records one dictionary indexer assignment. Undo writes From under Key and Redo writes To
    /// under Key, so the dictionary must be reachable through the locator's property when either
    /// runs.
    /// </summary>
    [DataContract]
    public class DictionarySetUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        /// <summary>
        /// The entry key whose value changed. It is serialised with the command, so T must
        /// round-trip through JSON.
        /// </summary>
        [DataMember] private T Key;
        /// <summary>
        /// Value held under Key before the edit; Undo restores it.
        /// </summary>
        [DataMember] private U From;
        [DataMember] private U To;
        [DataMember] private ResourceLocator Locator;
        /// <summary>
        /// Resolved through the locator on every read rather than cached, so it follows the
        /// locator's current target.
        /// </summary>
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        /// <summary>
        /// Written into resourceVersion only when JSONSerialiseInfo.Downgrade is set.
        /// </summary>
        SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// Parameterless constructor used by Newtonsoft.Json when Deserialise builds a new
        /// instance; it leaves every field at its default.
        /// </summary>
        public DictionarySetUndoCommand() { }
        public DictionarySetUndoCommand(T _key, U _from, U _to, IChangeable _instance)
        {
            Key = _key;
            From = _from;
            To = _to;
            // The locator is built from the changed instance with an empty property string and
            // true. Both Undo and Redo later ask it for the owning object and the dictionary
            // property.
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object Undo()
        {
            // The locator must resolve to an IChangeable, because the cast gives null for any
            // other object and the PreUndo call on the next line would then throw.
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if(prop != null)
            {
                // The as-cast gives null when the property holds no dictionary or one with other
                // type arguments. In that case the entry write is skipped.
                var dict = prop.Item2.GetValue(prop.Item1) as IDictionary<T, U>;
                // The IDictionary indexer replaces an existing value or adds the key when it is
                // absent, so Undo also works after the entry was removed.
                if (dict != null)
                    dict[Key] = From;
                // The dictionary read above is assigned back to the property after the write, and
                // this runs even when the cast gave null.
                prop.Item2.SetValue(prop.Item1, dict); //in case the original is a value type dict
            }
            c.PostUndo();
            return c;
        }

        /// <summary>
        /// Mirror of Undo, writing To instead of From under the same key and bracketed by PreRedo
        /// and PostRedo.
        /// </summary>
        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if(prop != null)
            {
                var dict = prop.Item2.GetValue(prop.Item1) as IDictionary<T, U>;
                if (dict != null)
                    dict[Key] = To;
                prop.Item2.SetValue(prop.Item1, dict); //in case the original is a value type dict
            }
            c.PostRedo();
            return c;
        }

        public string Description
        {
            // The null-conditional calls turn a null key or value into an empty piece of text
            // instead of throwing.
            get { return "Modified item at Key " + Key?.ToString() + " with Value " + To?.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
        }

        public ResourceLocator PropertyLocator
        {
            get { return Locator; }
        }
            #region IJSONSerialise
        [DataMember]
        public string elementType
        {
            get
            {
                // Records both type arguments by simple name; for DictionarySetUndoCommand<string,
                // int> this yields "String,Int32".
                return typeof(T).Name + "," + typeof(U).Name;
            }
        }
        [DataMember]
        public string resourceVersion
        {
            // With Downgrade set, the string of the SerialiseVersion(1, 0) field is written;
            // otherwise the literal "2.0" is written. The empty setter discards any value read
            // from JSON.
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            // GetType().Name leaves out the type arguments, so DictionarySetUndoCommand<string,
            // int> is written as "DictionarySetUndoCommand`2", and elementType carries the
            // arguments.
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        /// <summary>
        /// Newtonsoft.Json looks for a method named ShouldSerialize plus the property name, so
        /// TypeTag is written only when Downgrade is off.
        /// </summary>
        public bool ShouldSerializeTypeTag() { return !JSONSerialiseInfo.Downgrade; }
        public string Serialise()
        {
            // Only members marked DataMember are written, because the class carries DataContract;
            // the private Key, From, To and Locator fields are therefore included.
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            // Returns a new command built from the text; this instance is not changed.
            return JsonConvert.DeserializeObject<DictionarySetUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // Fills this instance's fields in place, so any members set before a failure keep
                // their new values.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are not passed on; the message is shown through MessageIO and false
                // tells the caller the load failed.
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            // Parsing into a JObject and writing it out again keeps the content but reformats it
            // with the default settings. Text that is not valid JSON throws from Parse and is not
            // caught.
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            // Ordinal string comparison with a fresh serialisation. Any difference in whitespace,
            // member order or a Downgrade-dependent member gives false even when the data match.
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records clearing a whole dictionary. Datum holds the entries from before the clear, and Undo
    /// restores them by assigning Datum to the property instead of refilling the live dictionary.
    /// </summary>
    [DataContract]
    public class DictionaryClearUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        /// <summary>
        /// The saved contents; after Redo it refers to a copy, not to the dictionary the property
        /// holds.
        /// </summary>
        [DataMember] private IDictionary<T,U> Datum;
        [DataMember] private ResourceLocator Locator;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public DictionaryClearUndoCommand() { }
        public DictionaryClearUndoCommand(IDictionary<T, U> _datum, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            // The property then refers to Datum itself, so a later Redo sees the same reference
            // and copies it again before clearing.
            if (prop != null)
                prop.Item2.SetValue(prop.Item1, Datum);
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if(prop != null)
            { 
                // The live dictionary currently stored in the property, or null when it holds no
                // IDictionary<T, U>.
                var dict = prop.Item2.GetValue(prop.Item1) as IDictionary<T, U>; ;
                // When the command was built with the live dictionary, clearing it would also
                // empty the snapshot. Datum is therefore swapped for a copy made through a
                // constructor that takes the dictionary. With {a:1, b:2}, Datum becomes a new
                // two-entry dictionary and the live one drops to zero entries. The concrete type
                // needs such a constructor, or CreateInstance throws MissingMethodException.
                if (ReferenceEquals(dict, Datum))
                    Datum = (IDictionary<T, U>)Activator.CreateInstance(Datum.GetType(), Datum);
                // The clear happens only after the copy above, so the saved entries survive.
                if (dict != null)
                    dict.Clear();
                // The cleared dictionary is assigned back to the property.
                prop.Item2.SetValue(prop.Item1, dict); //in case the original is a value type dict
            }
            c.PostRedo();
            return c;
        }

            public string Description
            {
                get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }

            #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    return typeof(T).Name + "," + typeof(U).Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        /// <summary>
        /// Declared as a property rather than a method.
        /// </summary>
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            // The type arguments come from this class, so the text must hold values of those
            // types.
            return JsonConvert.DeserializeObject<DictionaryClearUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records removing one list element. Undo inserts Datum back at Index, and Redo removes it
    /// again by value.
    /// </summary>
    [DataContract]
    public class ListRemoveUndoCommand<T> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        /// <summary>
        /// The removed element, serialised so it can be put back after a reload.
        /// </summary>
        [DataMember] private T Datum;
        [DataMember] private ResourceLocator Locator;
        /// <summary>
        /// Position the element had before removal, used only by Undo and by the description.
        /// </summary>
        [DataMember] private int Index;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public ListRemoveUndoCommand() { }
        public ListRemoveUndoCommand(T _datum, int _index, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
            Index = _index;
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            // Insert throws ArgumentOutOfRangeException for a List<T> when Index is above the
            // current count. The ?. skips the insert when the property holds no IList<T>.
            if (prop != null)
            {
                (prop.Item2.GetValue(prop.Item1) as IList<T>)?.Insert(Index, Datum);
                // The list was changed in place with no property assignment, so the owner is told
                // directly with the property's name.
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            // Remove drops the first element equal to Datum, which is the one at Index only when
            // no earlier element compares equal. In [x, y, x] with Index 2, Redo removes position
            // 0.
            if (prop != null)
            {
                (prop.Item2.GetValue(prop.Item1) as IList<T>)?.Remove(Datum);
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostRedo();
            return c;
        }

            public string Description
            {
                get { return "Removed item at index " + Index.ToString() + " from " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }

            #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    return typeof(T).Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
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
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records adding one list element, either appended or inserted at a position. Undo removes it
    /// by value.
    /// </summary>
    [DataContract]
    public class ListAddUndoCommand<T> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        [DataMember] private T Datum;
        [DataMember] private ResourceLocator Locator;
        /// <summary>
        /// -1 means the element was appended; any other value is the insert position.
        /// </summary>
        [DataMember] private int Index;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public ListAddUndoCommand() { }
        /// <summary>
        /// Leaving out the index gives the -1 append marker.
        /// </summary>
        public ListAddUndoCommand(T _datum, IChangeable _instance, int _index = -1)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
            Index = _index;
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            // Removes the first element equal to Datum, which can be an earlier equal element
            // rather than the one that was added.
            if (prop != null)
            {
                (prop.Item2.GetValue(prop.Item1) as IList<T>)?.Remove(Datum);
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if (prop != null)
            {
                var list = prop.Item2.GetValue(prop.Item1) as IList<T>; 
                // Follows the constructor's marker: -1 appends, so after a clear-and-refill the
                // element lands at the end whatever the count. Other values insert at that exact
                // position.
                if (-1 == Index)
                {
                    list?.Add(Datum);
                }
                else
                {
                    list?.Insert(Index, Datum);
                }
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }

            c.PostRedo();
            return c;
        }

            public string Description
            {
                // For appended items the text shows index -1.
                get { return "Added item at index " + Index.ToString() + " to " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }

            #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    return typeof(T).Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<ListAddUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records replacing the list element at one position. Undo and Redo write From or To back
    /// through the indexer at Index.
    /// </summary>
    [DataContract]
    public class ListSetUndoCommand<T> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        [DataMember] private T From;
        [DataMember] private T To;
        [DataMember] private int Index;
        [DataMember] private ResourceLocator Locator;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public ListSetUndoCommand() { }
        public ListSetUndoCommand(T _from, T _to, int _index, IChangeable _instance)
        {
            From = _from;
            To = _to;
            Index = _index;
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if (prop != null)
            {
                // The pattern match skips the write when the property holds null or no IList<T>.
                // An Index outside 0 to Count-1 throws from the indexer.
                if (prop.Item2.GetValue(prop.Item1) is IList<T> list)
                    list[Index] = From;
                // The change notice is sent even when the write was skipped, as long as the owner
                // is an IChangeable.
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if (prop != null)
            {
                if (prop.Item2.GetValue(prop.Item1) is IList<T> list)
                    list[Index] = To;
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }

            c.PostRedo();
            return c;
        }

            public string Description
            {
                get { return "Modified item at index " + Index.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }

            #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    return typeof(T).Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            // The command rebuilt from JSON holds the same Index.
            return JsonConvert.DeserializeObject<ListSetUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records clearing a list. Like the dictionary clear, it restores by assigning the saved list
    /// to the property.
    /// </summary>
    [DataContract]
    public class ListClearUndoCommand<T> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        /// <summary>
        /// Snapshot of the elements from before the clear.
        /// </summary>
        [DataMember]
        private IList<T> Datum;
        [DataMember]
        private ResourceLocator Locator;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public ListClearUndoCommand() { }
        public ListClearUndoCommand(IList<T> _datum, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if (prop != null)
            {
                // The property is handed the Datum reference itself, and a change notice follows
                // because observers would not see the assignment otherwise.
                prop.Item2.SetValue(prop.Item1, Datum);
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Tuple<object, PropertyInfo> prop = Locator.GetProperty();
            if (prop != null)
            {
                if (prop.Item2.GetValue(prop.Item1) is IList<T> list)
                {
                    // The same snapshot guard as for dictionaries. The concrete list type must
                    // have a constructor taking the old list, which List<T> has through its
                    // IEnumerable<T> overload. For a three-item list, Datum becomes a separate
                    // three-item copy and the live list drops to zero items.
                    if (ReferenceEquals(list, Datum))
                        Datum = (IList<T>)Activator.CreateInstance(Datum.GetType(), Datum);
                    list.Clear();
                }
                if (prop.Item1 is IChangeable ch)
                    ch.Throw_Change(Locator.GetPropertyName());
            }
            c.PostRedo();
            return c;
        }

            public string Description
            {
                get { return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }

            #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    return typeof(T).Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<ListClearUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Groups several commands into one undo step with a single description.
    /// </summary>
    [DataContract]
    public class MultiUndoRedoCommand : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        /// <summary>
        /// Member order matters: Redo runs them first to last, and Undo runs them last to first.
        /// </summary>
        [DataMember]
        public IList<IUndoRedoCommand> Commands;
        [DataMember] public string Desc;
        public ResourceBase Context
        {
            // Taken from the first command only; an empty list gives null.
            get { return Commands.FirstOrDefault()?.Context; }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);
        public MultiUndoRedoCommand() { }
        public MultiUndoRedoCommand(IList<IUndoRedoCommand> _commands, string _undoDescription)
        {
            Commands = _commands;
            Desc = _undoDescription;
        }

        public object Undo()
        {
            // Reverse order, so each step is undone while the state it produced is still in place.
            // With commands A then B, Undo runs B.Undo and then A.Undo.
            for (int i = Commands.Count - 1; i >= 0; i--)
            {
                Commands[i].Undo();
            }
            // Returns null instead of a changed object, so callers must not expect the owner back
            // from a grouped step.
            return null;
        }

        public object Redo()
        {
            // Forward order repeats the edits as they first happened.
            foreach (IUndoRedoCommand c in Commands)
            {
                c.Redo();
            }
            return null;
        }

            public string Description
            {
                get { return Desc; }
            }

            public ResourceLocator PropertyLocator
            {
                // A group has no single target property.
                get { return null; }
            }

            #region IJSONSerialise
            /// <summary>
            /// Always written as an empty string, and incoming values are discarded.
            /// </summary>
            [DataMember] public string elementType { get { return ""; } set { } } //ignored. var type is hard coded in this class, no need for public deserialisation.
        [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        public bool ShouldSerializeTypeTag { get { return !JSONSerialiseInfo.Downgrade; } }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<MultiUndoRedoCommand>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }

    /// <summary>
    /// Records one property change from From to To. Create checks first that the property can be
    /// both read and written and is not marked UndoDisable.
    /// </summary>
    [DataContract]
    public class PropertyUndoCommand<T> : IPropertyUndoCommand, IJSONSerialiseGeneric
    {
        [DataMember] private T From;
        [DataMember] private T To;
        [DataMember] private ResourceLocator Locator;
        public ResourceBase Context
        {
            get { return Locator.GetResource(); }
        }
        SerialiseVersion version = new SerialiseVersion(1, 0);

        /// <summary>
        /// Private, so Create is the only public way to build a command.
        /// </summary>
        private PropertyUndoCommand()
        {
        }
        /// <summary>
        /// Returns null when the property cannot be found, carries UndoDisableAttribute, or lacks a
        /// getter or setter, so every caller must check for null before recording it.
        /// </summary>
        public static PropertyUndoCommand<T> Create(T _from, T _to, IChangeable _changeable, string _property)
        {
            var locator = new ResourceLocator(_changeable, _property, true);
            var p = locator.GetProperty();
            // Both GetMethod and SetMethod must exist, because Undo and Redo write the property
            // and the edit has to be readable.
            if (p != null && !p.Item2.IsDefined(typeof(UndoDisableAttribute)) && null != p.Item2.GetMethod && null != p.Item2.SetMethod)
                return new PropertyUndoCommand<T>(_from, _to, locator);
            return null;
        }
        private PropertyUndoCommand(T _from, T _to, ResourceLocator _locator)
        {
            From = _from;
            To = _to;
            Locator = _locator;
        }

        public object Undo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreUndo();
            // The value is set on the resolved object c, not on the tuple's Item1. The ?. skips
            // the write when the property can no longer be found, while the hooks still run.
            Locator.GetProperty()?.Item2.SetValue(c, From);
            c.PostUndo();
            return c;
        }

        public object Redo()
        {
            IChangeable c = Locator.GetObject() as IChangeable;
            c.PreRedo();
            Locator.GetProperty()?.Item2.SetValue(c, To);
            c.PostRedo();
            return c;
        }

            public string Description
            {
                get { return "Modified " + Locator.GetPropertyName() + " on " + Locator.GetAnchorName(); }
            }

            public ResourceLocator PropertyLocator
            {
                get { return Locator; }
            }
        #region IPropertyUndoCommand
            /// <summary>
            /// Untyped access for code that only knows IPropertyUndoCommand. The setter casts to T,
            /// so a value of another type throws InvalidCastException, and null throws when T is a
            /// value type.
            /// </summary>
            public object IFrom
            {
                get { return From; }
                set { From = (T)value; }
            }
            public object ITo
            {
                get { return To; }
                set { To = (T)value; }
            }
            #endregion

        #region IJSONSerialise
            [DataMember]
            public string elementType
            {
                get
                {
                    // Generic types get their arguments appended by simple name: List<int> gives
                    // "List`1,Int32" and Dictionary<string, int> gives
                    // "Dictionary`2,String,Int32". Nested arguments keep only their outer name, so
                    // List<List<int>> gives "List`1,List`1".
                    Type t = typeof(T);
                    if (t.IsGenericType)
                    {
                        Type[] arg = t.GetGenericArguments();
                        string args = "";
                        for (int i = 0; i < arg.Length; ++i)
                        {
                            args += "," + arg[i].Name;
                        }
                        return t.Name + args;
                    }
                    return t.Name;
                }
            }
            [DataMember]
        public string resourceVersion
        {
            get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
            set { } //ignored
        }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType
        {
            get { return this.GetType().Name; }
            set { } //ignored
        }
        [DataMember] public string TypeTag
        {
            get { return ""; }
        }
        /// <summary>
        /// A method, so Newtonsoft.Json applies it and writes TypeTag only when Downgrade is off.
        /// </summary>
        public bool ShouldSerializeTypeTag() { return !JSONSerialiseInfo.Downgrade; }
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<PropertyUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object) //return _object as is.
        {
            JObject o = JObject.Parse(_object);
            return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Verify(string _object)
        {
            // Same ordinal comparison as the other commands: From and To must serialise the same
            // way each time for Verify to succeed.
            string s = this.Serialise();
            return _object == s;
        }
        #endregion
    }
}
