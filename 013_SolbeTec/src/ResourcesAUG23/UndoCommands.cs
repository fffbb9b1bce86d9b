/*
 * Adds a command that groups other commands and replays them as a unit, and a command that records
 * a single property assignment made through reflection. MultiUndoRedoCommand runs its children's
 * Redo in list order and their Undo in reverse, and takes its Context from the first child.
 * PropertyUndoCommand can be built only through Create, which resolves the property by name with a
 * ResourceLocator and returns null for a property that cannot be found, is marked
 * UndoDisableAttribute, or lacks a getter or setter. Its Undo and Redo then set From or To on the
 * located object between that object's Pre and Post calls. Both classes serialise through Json.NET
 * with JSONSerialiseInfo.DefaultSettings.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using SolbeTec.Resources;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class MultiUndoRedoCommand : IUndoRedoCommand
    {
        /// <summary>
        /// The list passed to the constructor is kept by reference, so commands added to it
        /// afterwards take part in Undo and Redo.
        /// </summary>
        [DataMember]
        public IList<IUndoRedoCommand> Commands;

        [DataMember]
        public string Desc;

        /// <summary>
        /// Null when Commands is empty.
        /// </summary>
        public ResourceBase Context { get => Commands.FirstOrDefault()?.Context; }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public MultiUndoRedoCommand()
        {

        }

        public MultiUndoRedoCommand(IList<IUndoRedoCommand> _commands, string _undoDescription)
        {
            Commands = _commands;
            Desc = _undoDescription;
        }

        /// <summary>
        /// Children are undone in reverse list order, the opposite of Redo, so later steps that
        /// depend on earlier ones are undone first.
        /// </summary>
        public object? Undo()
        {
            for (int i = Commands.Count - 1; i >= 0; i--)
            {
                Commands[i].Undo();
            }
            return null;
        }

        /// <summary>
        /// If a child throws, the children after it are not run. Both directions return null rather
        /// than an affected instance.
        /// </summary>
        public object? Redo()
        {
            foreach (var cmd in Commands)
            {
                cmd.Redo();
            }
            return null;
        }

        public string Description
        {
            get { return Desc; }
        }

        /// <summary>
        /// Null because the children may touch different properties. Each child keeps its own
        /// locator.
        /// </summary>
        public ResourceLocator? PropertyLocator { get => null; }

        /// <summary>
        /// Always empty, and the setter discards what it is given.
        /// </summary>
        [DataMember]
        public string elementType { get => ""; set => value = ""; }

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
            return JsonConvert.DeserializeObject<MultiUndoRedoCommand>(_object, JSONSerialiseInfo.DefaultSettings);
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

    [DataContract]
    public class PropertyUndoCommand<T> : IPropertyUndoCommand
    {
        [DataMember]
        T From;

        [DataMember]
        T To;

        [DataMember]
        ResourceLocator Locator;

        public ResourceBase Context { get => Locator.GetResource();}

        private SerialiseVersion version = new SerialiseVersion(1, 0);
    

        private PropertyUndoCommand()
        {
          
        }


        /// <summary>
        /// Callers must handle a null result: it is returned when the locator finds no property,
        /// when the property carries UndoDisableAttribute, or when it lacks either a get or a set
        /// accessor.
        /// </summary>
        public static PropertyUndoCommand<T> Create(T _from, T _to, IChangeable _changeable, string _property)
        {
            ResourceLocator locator = new ResourceLocator(_changeable, _property, true);
            var prop = locator.GetProperty();
            if (null != prop)
            {
                if (!prop.Item2.IsDefined(typeof(UndoDisableAttribute)))
                {
                    if ((null != prop.Item2.GetMethod) && (null != prop.Item2.SetMethod))
                    {
                        return new PropertyUndoCommand<T>(_from, _to, locator);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reached only from Create, so every instance built in code has a locator that resolved to
        /// a readable and writable property.
        /// </summary>
        private PropertyUndoCommand(T _from, T _to, ResourceLocator _locator)
        {
            From = _from;
            To = _to;
            Locator = _locator;
        }

        public object? Undo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreUndo();
            var prop = Locator.GetProperty();
            // The value is written to the object returned by GetObject. When no property resolves,
            // nothing is written, but PreUndo and PostUndo still run.
            prop?.Item2.SetValue(instance, From);
            instance.PostUndo();
            return instance;
        }

        public object? Redo()
        {
            var instance = Locator.GetObject() as IChangeable;
            instance.PreRedo();
            var prop = Locator.GetProperty();
            // Same as Undo but with To, so Undo then Redo leaves the property at To.
            prop?.Item2.SetValue(instance, To);

            instance.PostRedo();
            return instance;
        }

        public string Description
        {
            get { return "Modified " + Locator.GetPropertyName() + " on " + Locator.GetAnchorName(); }
        }

        public ResourceLocator? PropertyLocator { get => Locator; }
        /// <summary>
        /// The setter casts to T, so a value of another type throws InvalidCastException, and null
        /// throws when T is a value type.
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
        /// <summary>
        /// Adds the short names of the direct generic arguments. List&lt;int&gt; gives
        /// "List`1,Int32" and Dictionary&lt;string,int&gt; gives "Dictionary`2,String,Int32".
        /// Arguments nested deeper are not expanded, and a non-generic type such as int gives
        /// "Int32".
        /// </summary>
        [DataMember]
        public string elementType
        {
            get
            {
                var type = typeof(T);
                if (type.IsGenericType)
                {
                    var arguments = type.GetGenericArguments();
                    string names = "";
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        names = names + "," + arguments[i].Name;
                    }
                    return type.Name + names;
                }
                return type.Name;
            }
        }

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
            // Produces a separate command from the text and leaves this one unchanged.
            return JsonConvert.DeserializeObject<PropertyUndoCommand<T>>(_object, JSONSerialiseInfo.DefaultSettings);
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
        /// Matches only text identical to this command's current Serialise output, so any later
        /// change to From or To makes it false.
        /// </summary>
        public bool Verify(string _object)
        {
            var _verifyOutput = Serialise();
            return _object == _verifyOutput;
        }
        #endregion
    }
}
