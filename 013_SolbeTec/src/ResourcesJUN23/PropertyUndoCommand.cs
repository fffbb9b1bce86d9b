/*
 * Records a change of one reflected property from an old value to a new one so that it can be
 * undone and redone. The static Create builds a ResourceLocator from the object and the property
 * name. It returns a command only when that property is found, is not marked with
 * UndoDisableAttribute, and has both a getter and a setter; otherwise it returns null. Undo and
 * Redo set the stored From or To value on the located object between its Pre and Post hooks. IFrom
 * and ITo give untyped access to the two values.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;

/// <summary>
///    Undo/Redo RESOURCE COMPLETE
/// </summary>
namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class PropertyUndoCommand<T> : IPropertyUndoCommand
    {
        public ResourceBase Context
        {
            get
            {
                return Locator.GetResource();
            }
        }
        [DataMember]
        T From;
        [DataMember]
        T To;
        [DataMember]
        ResourceLocator Locator;

        DataVersion.SerialiseVersion version = new DataVersion.SerialiseVersion(1, 0);
        /// <summary>
        /// For Json error checking undo constructor
        /// </summary>
        private PropertyUndoCommand()
        {

        }

        /// <summary>
        /// Callers must check for null; for example, a read-only property, or one marked
        /// UndoDisable, gives no command.
        /// </summary>
        public static PropertyUndoCommand<T> Create(T _from, T _to, IChangeable _changeable, string _property)
        {
            ResourceLocator locator = new ResourceLocator(_changeable, _property);
            Tuple<object, PropertyInfo> property = locator.GetProperty();
            if (property != null)
            {
                // Both accessors must exist because Undo and Redo write the value back through the
                // setter.
                if (!property.Item2.IsDefined(typeof(UndoDisableAttribute)) && null != property.Item2.GetMethod && null != property.Item2.SetMethod)
                {
                    return new PropertyUndoCommand<T>(_from, _to, locator);
                }
            }
            return null;
        }

        /// <summary>
        /// Private, so Create is the only way to build a command with values.
        /// </summary>
        private PropertyUndoCommand(T _from, T _to, ResourceLocator _locator)
        {
            From = _from;
            To = _to;
            Locator = _locator;
        }

        public object Undo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreUndo();

            // Sets the value on the object returned by GetObject, not on the tuple's first item. A
            // missing property makes the null-conditional skip the set, while the hooks still run.
            Locator.GetProperty()?.Item2.SetValue(changeable, From);

            changeable.PostUndo();
            return changeable;
        }

        public object Redo()
        {
            IChangeable changeable = Locator.GetObject() as IChangeable;
            changeable.PreRedo();

            // Mirror of Undo, writing To.
            Locator.GetProperty()?.Item2.SetValue(changeable, To);

            changeable.PostRedo();
            return changeable;
        }

        public string Description
        {
            get
            {
                return "Modified " + Locator.GetPropertyName() + " on " + Locator.GetAnchorName();
            }
        }

        public ResourceLocator PropertyLocator
        {
            get
            {
                return Locator;
            }
        }

        public object IFrom
        {
            get
            {
                return From;
            }
            set
            {
                // The cast throws for a value that is not of type T, including null when T is a
                // non-nullable value type.
                From = (T)value;
            }
        }

        public object ITo
        {
            get
            {
                return To;
            }
            set
            {
                // Same cast rule as IFrom.
                To = (T)value;
            }
        }

        [DataMember]
        public string elementType
        {
            get
            {
                Type type = typeof(T);
                // For a generic T the names of its type arguments are appended; for example,
                // List<int> gives "List`1,Int32" and Dictionary<string, int> gives
                // "Dictionary`2,String,Int32".
                if (type.IsGenericType)
                {
                    Type[] types = type.GetGenericArguments();
                    string typeName = "";
                    for (int i = 0; i < types.Length; i++)
                    {
                        typeName += "," + types[i].Name;
                    }
                    return type.Name + typeName;
                }
                return type.Name;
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
            // Returns a fresh command; this instance is not changed.
            return JsonConvert.DeserializeObject<PropertyUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // On failure the message is shown and false returned, and members set before the
                // exception keep their new values.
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
            // Exact text comparison, so any layout difference makes this false.
            return _object == self;
        }
        #endregion
    }
}
