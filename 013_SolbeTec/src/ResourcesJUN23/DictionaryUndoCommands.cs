/*
 * Records one change to a dictionary held in an object's property so that the change can be undone
 * and redone. There are two kinds: setting one key from an old value to a new one, and clearing
 * the whole dictionary. Each command keeps a ResourceLocator built from the changed instance. On
 * every Undo or Redo it resolves the live object and property through that locator, reads the
 * dictionary by reflection, changes it and runs the object's Pre and Post hooks around the work.
 * The set command stores the key with its old and new values, the clear command stores the old
 * dictionary itself, and both read and write themselves as JSON with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using System.Runtime.Serialization;


/// <summary>
///    Undo/Redo Command for a DICTIONARY Set
/// </summary>
namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// undo/redo command for when changing a dictionary
    /// </summary>
    /// <typeparam name="T"> element type </typeparam>
    [DataContract]
    public class DictionarySetUndoCommand<T, U> : IUndoRedoCommand
    {
        /// <summary>
        /// The key whose value changed; it is written to JSON along with From, To and Locator so
        /// the command can be rebuilt later.
        /// </summary>
        [DataMember]
        T Key;
        [DataMember]
        U From;
        [DataMember]
        U To;
        [DataMember]
        ResourceLocator Locator;
        /// <summary>
        /// Resolved through the locator on each read rather than stored, so it follows whatever
        /// resource the locator finds at that moment.
        /// </summary>
        public ResourceBase Context
        {
            get
            {
                return Locator.GetResource();
            }
        }

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);

        // parameterless constructor for serialising
        public DictionarySetUndoCommand()
        {
        }

        /// <summary>
        /// The locator is built from the instance whose property holds the dictionary, not from the
        /// dictionary itself.
        /// </summary>
        public DictionarySetUndoCommand(T _key, U _from, U _to, IChangeable _instance)
        {
            Key = _key;
            From = _from;
            To = _to;
            Locator = new ResourceLocator(_instance);
        }

        public object Undo()
        {
            // The located object must implement IChangeable; otherwise the as-cast gives null and
            // the PreUndo call throws.
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                // A property holding a dictionary with other type arguments casts to null, and its
                // contents are left untouched.
                IDictionary<T, U> count = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
                if (count != null)
                {
                    // The indexer overwrites Key when it is present and adds it when it is absent.
                    count[Key] = From;
                }
                // The same instance, already changed in place, is assigned back through the
                // property setter before PostUndo runs.
                property.Item2.SetValue(property.Item1, count);
            }

            changeable.PostUndo();
            return changeable;
        }

        public object Redo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreRedo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                IDictionary<T, U> count = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
                if (count != null)
                {
                    // Mirror of Undo, writing To under Key instead of From.
                    count[Key] = To;
                }
                property.Item2.SetValue(property.Item1, count);
            }

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                // The null-conditional calls turn a null key or value into empty text; for
                // example, key "a" with To 5 reads "Modified item at Key a with Value 5 on ...".
                return "Modified item at Key " + Key?.ToString() + " with Value " + To?.ToString() + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName();
            }
        }

        public ResourceLocator PropertyLocator
        {
            get
            {
                return Locator;
            }
        }

        [DataMember]
        public string elementType
        {
            get
            {
                // Short type names only, with no namespace; for example, string keys and int
                // values give "String,Int32".
                return typeof(T).Name + "," + typeof(U).Name;
            }
        }

        #region IJSONSerialise

        [DataMember]
        public string resourceVersion
        {
            get
            {
                return version.ToString();
            }
        }

        public DataVersion.SerialiseVersion loadedVersion { get; set; }
        /// <summary>
        /// Reports the runtime class name, for example "DictionarySetUndoCommand`2". The empty
        /// setter ignores any incoming value, and the large negative Order puts this member ahead
        /// of members that have no Order in the JSON.
        /// </summary>
        [DataMember, JsonProperty(Order = -10540)]
        public string resourceType
        {
            get
            {
                return GetType().Name;
            }
            set
            {
            }
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Returns a new command of this type read from the JSON text.
        /// </summary>
        public object Deserialise(string _object)
        {
            // Builds and returns a fresh object; this instance is not changed.
            return JsonConvert.DeserializeObject<DictionarySetUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // On an exception the message is shown and false is returned, but members assigned
                // before the failure keep their new values.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            // Parses the text and serialises it again with the default settings; no member is
            // added, renamed or converted.
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            string self = Serialise();
            // An exact string match, so a difference only in whitespace or member order still
            // makes this return false.
            return _object == self;
        }
        #endregion
    }

    /// <summary>
    /// undo/redo command for when a dictionary is cleared
    /// </summary>
    /// <typeparam name="T"> key type of dictionary</typeparam>
    [DataContract]
    public class DictionaryClearUndoCommand<T, U> : IUndoRedoCommand
    {
        /// <summary>
        /// The dictionary as it was before the clear; Undo places this very instance back on the
        /// property.
        /// </summary>
        [DataMember]
        IDictionary<T, U> Datum;
        [DataMember]
        ResourceLocator Locator;
        public ResourceBase Context
        {
            get
            {
                return Locator.GetResource();
            }
        }

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);
        public DictionaryClearUndoCommand()
        {
        }

        public DictionaryClearUndoCommand(IDictionary<T, U> _datum, IChangeable _instance)
        {
            // Kept by reference, not copied, so a Redo must guard against clearing it.
            Datum = _datum;
            Locator = new ResourceLocator(_instance);
        }

        public object Undo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                // Replaces the property value with Datum through the setter instead of refilling
                // the current dictionary, so afterwards the property and Datum are the same
                // object.
                property.Item2.SetValue(property.Item1, Datum);
            }

            changeable.PostUndo();
            return changeable;
        }

        public object Redo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreRedo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                IDictionary<T, U> count = property.Item2.GetValue(property.Item1) as IDictionary<T, U>;
                if (count != null)
                {
                    // This is the case right after an Undo, and also when the live dictionary was
                    // handed to the constructor.
                    if (ReferenceEquals(count, Datum))
                    {
                        // The copy needs a constructor on Datum's concrete type that takes one
                        // dictionary argument, as Dictionary<TKey, TValue> has.
                        Datum = (IDictionary<T, U>)Activator.CreateInstance(Datum.GetType(), Datum);
                    }
                    // Clears the live dictionary in place; when it is the same instance as Datum,
                    // Datum is copied first so the saved contents remain.
                    count.Clear();
                }
                property.Item2.SetValue(property.Item1, count);
            }

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                return "Cleared " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName();
            }
        }

        public ResourceLocator PropertyLocator
        {
            get
            {
                return Locator;
            }
        }

        [DataMember]
        public string elementType
        {
            get
            {
                return typeof(T).Name + "," + typeof(U).Name;
            }
        }

        #region IJSONSerialise

        [DataMember]
        public string resourceVersion
        {
            get
            {
                return version.ToString();
            }
        }

        public DataVersion.SerialiseVersion loadedVersion { get; set; }
        [DataMember, JsonProperty(Order = -10540)]
        public string resourceType
        {
            get
            {
                return GetType().Name;
            }
            set
            {
            }
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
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

        public string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            string self = Serialise();
            return _object == self;
        }
        #endregion
    }

}
