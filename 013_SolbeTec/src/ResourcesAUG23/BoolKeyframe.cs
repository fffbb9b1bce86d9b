/*
 * Keyframe that carries one boolean, which it saves and loads as JSON under
 * JSONSerialiseInfo.DefaultSettings, and that reports edits. Throw_Change notifies watchers
 * registered on this object and then passes the same change to Owner. The pre/post undo and redo
 * hooks and StoreUndoCommand only forward to Owner, so they have no effect when there is no Owner.
 * It references no resource, so GetResource returns null and PostDeserialise is empty.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class BoolKeyframe : IKeyframeData, IChangeable
    {
        /// <summary>
        /// Json.NET writes members in ascending Order, and members without an Order default to -1.
        /// So resourceType, then resourceVersion, comes first in each saved object.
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
                // do nothing as resource type is the code generating class type
            }
        }
        [DataMember, JsonProperty(Order = -10539)]
        public string resourceVersion
        {
            get
            {
                return version.ToString();
            }
        }
        public SerialiseVersion loadedVersion { get; set; }

        [DataMember]
        public bool Value { get; set; }

        private SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// Callback lists keyed by property name. They are changed only through the Changeable
        /// helpers in the watch methods below and read by Throw_Change.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        public BoolKeyframe()
        {
        }

        public BoolKeyframe(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Copies Value only. Owner, watchers and loadedVersion start unset on the clone.
        /// </summary>
        public IKeyframeData Clone()
        {
            return new BoolKeyframe(Value);
        }

        public void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
        }

        public ResourceBase GetResource()
        {
            return null;
        }

        public virtual string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public virtual object Deserialise(string _object)
        {
            // Uses the untyped overload, so the text and DefaultSettings decide what comes back,
            // not this class.
            return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Populate this object from a string
        /// </summary>
        /// <param name="_object"></param>
        /// <returns></returns>
        public virtual bool Populate(string _object)
        {
            // Failures are shown through MessageIO.ShowError and returned as false rather than
            // thrown.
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

        public virtual string Upgrade(string _object)
        {
            // JObject.Parse throws on invalid JSON, and it is not caught here. This version
            // renames or adds no fields.
            JObject jtemp = JObject.Parse(_object);

            // write out again with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }

        public virtual bool Verify(string _object)
        {
            // Exact string match against a fresh serialisation, so any difference in spacing or
            // member order gives false.
            string obj = this.Serialise();
            return _object == obj;
        }

        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        object IChangeable.Undo()
        {
            return this;
        }

        void IChangeable.PostUndo()
        {
            Owner?.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            Owner?.PreRedo();
        }

        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            Owner?.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command stops here. Other commands reach Owner, or go nowhere when Owner is
            // null.
            if (_cmd == null)
            {
                return;
            }
            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// CallerMemberName fills _property with the caller's name, e.g. "Value" when called from a
        /// member named Value. A null _object becomes this. Local watchers run before Owner, which
        /// gets the same property, object and dirty flag.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
            {
                _object = this;
            }
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }
    }
}
