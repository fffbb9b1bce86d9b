/*
 * Records edits to a list held in an object's property so they can be undone and redone: removing
 * an element, adding one, replacing the element at an index, and clearing the whole list. Each
 * command keeps the element data and a ResourceLocator built from the changed instance. Undo and
 * Redo resolve the live object and property through the locator, read the list by reflection as
 * IList<T> and change it in place. Each then calls Throw_Change with the property name on the
 * property's owner when that owner implements IChangeable. All of this runs between the object's
 * PreUndo and PostUndo, or PreRedo and PostRedo, calls. The remove and add commands are inverses
 * of each other, and each class reads and writes itself as JSON with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using System.Runtime.Serialization;

/// <summary>
///    Undo/Redo Commands for a LIST
/// </summary>
namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// undo/redo command for when removing an item in a list
    /// </summary>
    /// <typeparam name="T"> element type of list</typeparam>
    [DataContract]
    public class ListRemoveUndoCommand<T> : IUndoRedoCommand
    {
        /// <summary>
        /// Resolved through Locator on each read rather than stored.
        /// </summary>
        public ResourceBase Context
        {
            get
            {
                return Locator.GetResource();
            }
        }

        /// <summary>
        /// The removed element; Undo inserts it back at Index.
        /// </summary>
        [DataMember]
        T Datum;
        [DataMember]
        ResourceLocator Locator;
        [DataMember]
        int Index;

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);
        public ListRemoveUndoCommand()
        {
        }

        /// <summary>
        /// _index must be the position the element had before removal, because Undo inserts it back
        /// there.
        /// </summary>
        public ListRemoveUndoCommand(T _datum, int _index, IChangeable _instance)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance);
            Index = _index;
        }

        public object Undo()
        {
            // The located object must implement IChangeable; otherwise the as-cast gives null and
            // PreUndo throws.
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                // A property holding a list of another element type casts to null, and the
                // null-conditional insert then does nothing.
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                // Insert shifts the later elements up; for example, removing "b" at index 1 from
                // [a, b, c] and then undoing gives [a, b, c] again. An Index greater than Count
                // makes Insert throw.
                count?.Insert(Index, Datum);

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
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
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                // Removes by value, taking the first element that Equals considers equal to Datum;
                // Index plays no part here.
                count?.Remove(Datum);

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
            }

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                // Index is the position captured when the command was made, not where the element
                // is now.
                return "Removed item at index " + Index + " from " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName();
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
                // Only the element type's short name, for example "Int32" for a list of int.
                return typeof(T).Name;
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
        /// Runtime class name, for example "ListRemoveUndoCommand`1"; incoming values are discarded
        /// by the empty setter.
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

        public object Deserialise(string _object)
        {
            // Returns a new command; this instance is not changed.
            return JsonConvert.DeserializeObject<ListRemoveUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // A failure is reported and gives false, but members set before the exception stay
                // changed.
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
            // Exact text comparison, so formatting differences count as a mismatch.
            return _object == self;
        }
        #endregion
    }


    /// <summary>
    /// undo/redo command for when adding an item to a list
    /// </summary>
    /// <typeparam name="T"> element type of list</typeparam>
    [DataContract]
    public class ListAddUndoCommand<T> : IUndoRedoCommand
    {
        public ResourceBase Context
        {
            get
            {
                return Locator.GetResource();
            }
        }
        /// <summary>
        /// The added element; Redo adds it again and Undo removes it by value.
        /// </summary>
        [DataMember]
        T Datum;
        [DataMember]
        ResourceLocator Locator;
        [DataMember]
        int Index;

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);
        public ListAddUndoCommand()
        {
        }

        /// <summary>
        /// The default _index of -1 means append at the end on Redo; any other value is an
        /// insertion position.
        /// </summary>
        public ListAddUndoCommand(T _datum, IChangeable _instance, int _index = -1)
        {
            Datum = _datum;
            Locator = new ResourceLocator(_instance);
            Index = _index;
        }

        public object Undo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                // Removes the first element equal to Datum by value, without using Index.
                count?.Remove(Datum);

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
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
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                // -1 marks append. For example, redoing the addition of d to [a, b] gives [a, b,
                // d] with Index -1 and [a, d, b] with Index 1.
                if (-1 == Index)
                {
                    if (count != null)
                    {
                        count.Add(Datum);
                    }
                }
                else
                {
                    if (count != null)
                    {
                        // Insert throws when Index is greater than the list's Count.
                        count.Insert(Index, Datum);
                    }
                }

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
            }

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                // With the append default, the text reads "index -1".
                return "Added item at index " + Index + " to " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName();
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
                return typeof(T).Name;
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


    /// <summary>
    /// undo/redo command for when changing an item in a list
    /// </summary>
    /// <typeparam name="T">element type of list</typeparam>
    [DataContract]
    public class ListSetUndoCommand<T> : IUndoRedoCommand
    {
        /// <summary>
        /// The old and new element values for the slot at Index.
        /// </summary>
        [DataMember]
        T From;
        [DataMember]
        T To;
        [DataMember]
        int Index;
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
        public ListSetUndoCommand()
        {
        }

        /// <summary>
        /// Index must point at an existing element when Undo or Redo runs, because the list indexer
        /// does not add slots.
        /// </summary>
        public ListSetUndoCommand(T _from, T _to, int _index, IChangeable _instance)
        {
            From = _from;
            To = _to;
            Index = _index;
            Locator = new ResourceLocator(_instance);
        }

        public object Undo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            Tuple<object, PropertyInfo> property = Locator.GetProperty();
            if (property != null)
            {
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                if (count != null)
                {
                    // The indexer replaces the slot in place and throws if Index is not less than
                    // Count. For example, with From "a", To "b" and Index 0, Redo makes [b, ...]
                    // and Undo makes [a, ...].
                    count[Index] = From;
                }

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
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
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                if (count != null)
                {
                    // Mirror of Undo, writing To into the same slot.
                    count[Index] = To;
                }

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
            }

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                return "Modified item at index " + Index + " on " + Locator.GetAnchorName() + " on " + Locator.GetPropertyName();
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
                // Short name of T only.
                return typeof(T).Name;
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
            // Returns a fresh command built from the text.
            return JsonConvert.DeserializeObject<ListSetUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // On failure the message is shown and false returned; this object may be partly
                // filled.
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

    /// <summary>
    /// undo/redo command for when a list is cleared
    /// </summary>
    /// <typeparam name="T"> element type of list</typeparam>
    [DataContract]
    public class ListClearUndoCommand<T> : IUndoRedoCommand
    {
        /// <summary>
        /// The list as it was before clearing, kept by reference; Undo installs this instance on
        /// the property.
        /// </summary>
        [DataMember]
        IList<T> Datum;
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
        public ListClearUndoCommand()
        {
        }

        /// <summary>
        /// Datum is kept by reference; when Redo finds that same list on the property, it copies
        /// Datum before clearing, so Undo still has the items to restore.
        /// </summary>
        public ListClearUndoCommand(IList<T> _datum, IChangeable _instance)
        {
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
                // Replaces the property value through the setter instead of refilling the live
                // list, so after Undo the property and Datum are the same instance.
                property.Item2.SetValue(property.Item1, Datum);

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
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
                IList<T> count = property.Item2.GetValue(property.Item1) as IList<T>;
                // The references match right after an Undo, or when the caller passed the live
                // list to the constructor; clearing without a copy would empty Datum too.
                if (count != null && ReferenceEquals(count, Datum))
                {
                    // The copy needs a constructor on Datum's concrete type that takes one
                    // collection argument, as List<T> has.
                    Datum = (IList<T>)Activator.CreateInstance(Datum.GetType(), Datum);
                }
                // Clears in place, so any other holder of the same list also sees it empty.
                count?.Clear();

                (property.Item1 as IChangeable)?.Throw_Change(Locator.GetPropertyName());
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
                return typeof(T).Name;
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
