/*
 * Implements undo stack commands. CollapseRepeatedUndoCommand merges a run of adjacent property
 * commands that locate the same property into the first of them. UndoActionCommand and
 * UndoActionContextCommand run caller-supplied delegates and return their focus. The dictionary
 * add and remove commands use a ResourceLocator to reach a dictionary-valued property through
 * reflection, remove or set one key, and write the dictionary back, with the located object's Pre
 * and Post undo or redo hooks around the edit. The two dictionary commands also serialise
 * themselves to JSON with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Edits context.Stack in place, starting at the index given to the constructor.
    /// </summary>
    public class CollapseRepeatedUndoCommand : IUndoStackCommand
    {
        int mStart;

        public ResourceBase Context => throw new InvalidOperationException();

        public string Description => "Collapsed multiple undo commands";

        public CollapseRepeatedUndoCommand(int start = 0)
        {
            mStart = start;
        }

        public void Perform(UndoStackContext context)
        {
            // A start index past the end, which includes any start on an empty stack, makes this a
            // no-op.
            if (mStart >= context.Stack.Count)
                return;

            // The run can only begin with a property command; anything else at mStart leaves the
            // stack untouched.
            if (!(context.Stack[mStart] is IPropertyUndoCommand first))
                return;

            Tuple<object, PropertyInfo> lastMarker = first.PropertyLocator.GetProperty();

            int newpos = mStart;
            // Scans forward while entries are property commands; newpos ends on the last one that
            // matched. Example: mStart 0, entries 0 to 3 all locate the same property and entry 4
            // does not, so newpos becomes 3.
            for (int i = mStart + 1; i < context.Stack.Count; ++i)
            {
                // Any command that is not a property command ends the run, even if later entries
                // match again.
                if (!(context.Stack[i] is IPropertyUndoCommand candidateup))
                    break;

                Tuple<object, PropertyInfo> candidate = candidateup.PropertyLocator.GetProperty();

                // This compares the tuple contents, so two GetProperty calls that return separate
                // tuples match when they locate the same property.
                if (!Equals(lastMarker, candidate))
                    break;

                newpos = i;
            }

            if (newpos > mStart)
            {
                if (!(context.Stack[newpos] is IPropertyUndoCommand last))
                    return;

                // The surviving first command takes the IFrom value of the last matched command,
                // so this one entry carries the value of the whole merged run.
                first.IFrom = last.IFrom;
                
                // Removes newpos - mStart entries after mStart; in the example that is entries 1
                // to 3, leaving the old entry 4 at index 1.
                context.Stack.RemoveRange(mStart + 1, newpos - mStart);
                // After a collapse, the stack context's Index is set back to 0.
                context.Index = 0;
            }
        }
    }
 
    /// <summary>
    /// Runs stored delegates for undo and redo and returns the focus object as the result of either
    /// call.
    /// </summary>
    public class UndoActionCommand : IUndoRedoCommand
    {
        private readonly string mDescription;

        private UndoFocus mObject;
        private System.Action UndoAction, RedoAction;

        /// <summary>
        /// Like UndoActionContextCommand, a null focus gives a null context.
        /// </summary>
        public ResourceBase Context => mObject?.Ids.FirstOrDefault();

        /// <summary>
        /// Stores its arguments without checks, so a null focus is accepted here.
        /// </summary>
        public UndoActionCommand(string _description, UndoFocus _object, System.Action _undo, System.Action _redo)
        {
            mDescription = _description;
            mObject = _object;
            UndoAction = _undo;
            RedoAction = _redo;
        }

        public object Undo()
        {
            UndoAction();
            return mObject;
        }

        public object Redo()
        {
            RedoAction();
            return mObject;
        }

        public string Description => mDescription;
        /// <summary>
        /// Json.NET calls ShouldSerialize methods named after a property, and returning false keeps
        /// Description out of the JSON.
        /// </summary>
        public bool ShouldSerializeDescription() => false;
        public ResourceLocator PropertyLocator => null;
    }

    public sealed class UndoActionContextCommand : IUndoRedoCommand
    {
        public ResourceBase Context => mFocus?.Ids.FirstOrDefault();
        public string Description { get; }
        public ResourceLocator PropertyLocator => null;
        public bool ShouldSerializeDescription() => false;

        private readonly object mContext;
        private readonly UndoFocus mFocus;
        private readonly ContextAction UndoAction, RedoAction;

        /// <summary>
        /// Unlike UndoActionCommand, rejects a null focus at construction, so Context can only be
        /// null when the focus has no Ids.
        /// </summary>
        public UndoActionContextCommand(string _description, UndoFocus _focus, object _context,
            ContextAction _undo, ContextAction _redo)
        {
            if (_focus == null)
                throw new Exception("Focus is null");

            Description = _description;
            
            mContext = _context;
            mFocus = _focus;
            UndoAction = _undo;
            RedoAction = _redo;
        }

        /// <summary>
        /// The same stored context object and focus are passed to the delegate on every undo and
        /// redo.
        /// </summary>
        public object Undo()
        {
            UndoAction(mContext, mFocus);
            return mFocus;
        }

        public object Redo()
        {
            RedoAction(mContext, mFocus);
            return mFocus;
        }
    }
    /// <summary>
    /// Records one key and value added to a dictionary property; Undo removes the key and Redo sets
    /// it again.
    /// </summary>
    [DataContract]
    public class DictionaryAddUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        [DataMember]
        private T Key;

        [DataMember]
        private U Value;

        [DataMember]
        private ResourceLocator Locator;
        
        public ResourceBase Context => Locator.GetResource();

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        /// <summary>
        /// Constructor used for Deserialisation
        /// </summary>
        public DictionaryAddUndoCommand()
        {
        }

        public DictionaryAddUndoCommand(T _key, U _value, IChangeable _instance)
        {
            Key = _key;
            Value = _value;
            // The locator is built from the changeable instance, and later calls use it to find
            // both the owning object and the dictionary property.
            Locator = new ResourceLocator(_instance, "", true);
        }

        /// <summary>
        /// Calls PreUndo on the located object, reads the dictionary through the PropertyInfo in
        /// Item2 on its owner in Item1, removes the key, writes the dictionary back through the
        /// setter, then calls PostUndo.
        /// </summary>
        public object Undo()
        {
            var reversion = Locator.GetObject() as IChangeable;
            reversion.PreUndo();

            var loc = Locator.GetProperty();
            if (loc != null)
            {
                var dict = loc.Item2.GetValue(loc.Item1) as IDictionary<T, U>;
                // If the property value is not an IDictionary of these types, dict is null and
                // that null is written back to the property.
                dict?.Remove(Key);
                loc.Item2.SetValue(loc.Item1, dict);
            }

            reversion.PostUndo();

            return reversion;
        }

        /// <summary>
        /// Mirrors Undo, but assigns through the indexer, so an existing entry for Key is
        /// overwritten rather than causing an error.
        /// </summary>
        public object Redo()
        {
            var reversion = Locator.GetObject() as IChangeable;
            reversion.PreRedo();

            var loc = Locator.GetProperty();
            if (loc != null)
            {
                var dict = loc.Item2.GetValue(reversion) as IDictionary<T, U>;
                if (dict != null)
                    dict[Key] = Value;
                loc.Item2.SetValue(loc.Item1, dict);
            }

            reversion.PostRedo();

            return reversion;
        }
        
        public string Description =>
            "Added Key " + Key + " with Value " + Value + " to " + Locator.GetAnchorName() + " on " +
            Locator.GetPropertyName();

        public ResourceLocator PropertyLocator => Locator;
        #region IJSONSerialise
        
        /// <summary>
        /// Type.Name is used, so for T string and U int this reads "String,Int32".
        /// </summary>
        [DataMember] public string elementType { get => typeof(T).Name+","+typeof(U).Name; }
        
        /// <summary>
        /// The getter returns the runtime type name, which for this generic type is
        /// "DictionaryAddUndoCommand`2"; the empty setter lets JSON input carry the field without
        /// changing anything.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = (int)JSONSerialiseOrder.ResourceType)]
        public string resourceType { get => GetType().Name; set {} }

        [DataMember] public string resourceVersion { get => version.ToString(); }

        public SerialiseVersion loadedVersion { get; set; }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<DictionaryAddUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Fills this instance from JSON; on any exception it shows the message and returns false
        /// instead of throwing.
        /// </summary>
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

        /// <summary>
        /// Parses the JSON and writes it out again with the default settings, leaving the content
        /// unchanged.
        /// </summary>
        public string Upgrade(string _object)
        {
            var content = JObject.Parse(_object);
            return JsonConvert.SerializeObject(content, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Compares exact strings against a fresh serialisation, so any difference in formatting or
        /// member order gives false.
        /// </summary>
        public bool Verify(string _object)
        {
            var serialised = Serialise();
            return _object == serialised;
        }

        #endregion
    }
    /// <summary>
    /// The inverse of DictionaryAddUndoCommand: Undo puts the removed key and value back and Redo
    /// removes the key again.
    /// </summary>
    [DataContract]
    public class DictionaryRemoveUndoCommand<T, U> : IUndoRedoCommand, IJSONSerialiseGeneric
    {
        [DataMember]
        private T Key;

        [DataMember]
        private U Value;

        [DataMember]
        private ResourceLocator Locator;

        public ResourceBase Context => Locator.GetResource();
        private SerialiseVersion version = new SerialiseVersion(1, 0);

        /// <summary>
        /// Constructor used for Deserialisation
        /// </summary>
        public DictionaryRemoveUndoCommand()
        {
        }
        public DictionaryRemoveUndoCommand(T _key, U _value, IChangeable _instance)
        {
            Key = _key;
            Value = _value;
            Locator = new ResourceLocator(_instance, "", true);
        }

        public object Undo()
        {
            var reversion = Locator.GetObject() as IChangeable;
            reversion.PreUndo();

            var loc = Locator.GetProperty();
            if (loc != null)
            {
                var dict = loc.Item2.GetValue(loc.Item1) as IDictionary<T, U>;
                // Indexer assignment adds the key or overwrites an existing value, so undo
                // succeeds even if the key was added again meanwhile.
                if (dict != null)
                    dict[Key] = Value;
                loc.Item2.SetValue(loc.Item1, dict);
            }

            reversion.PostUndo();

            return reversion;
        }

        public object Redo()
        {
            var reversion = Locator.GetObject() as IChangeable;
            reversion.PreRedo();

            var loc = Locator.GetProperty();
            if (loc != null)
            {
                var dict = loc.Item2.GetValue(loc.Item1) as IDictionary<T, U>;
                // Removing a key that is absent is not an error for the dictionary, and the
                // dictionary is still written back through the setter.
                dict?.Remove(Key);
                loc.Item2.SetValue(loc.Item1, dict);
            }

            reversion.PostRedo();

            return reversion;
        }

        public string Description =>
            $"Removed Key {Key} with Value {Value} from {Locator.GetAnchorName()} on {Locator.GetPropertyName()}";

        public ResourceLocator PropertyLocator => Locator;
        
        #region IJSONSerialise
        [DataMember] public string elementType { get => typeof(T).Name + "," + typeof(U).Name; }
        [DataMember] public string resourceVersion { get => version.ToString(); }
        public SerialiseVersion loadedVersion { get; set; }


        /// <summary>
        /// As in the add command, the empty setter ignores any incoming value.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = (int)JSONSerialiseOrder.ResourceType)]
        public string resourceType { get => GetType().Name; set { } }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<DictionaryRemoveUndoCommand<T, U>>(_object, JSONSerialiseInfo.DefaultSettings);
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
            var content = JObject.Parse(_object);
            return JsonConvert.SerializeObject(content, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            var serialised = Serialise();
            return _object == serialised;
        }

        #endregion
    }
}
