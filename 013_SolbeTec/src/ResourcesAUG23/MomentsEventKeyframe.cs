/*
 * Keyframe that carries Events, a ResourceList of strings whose Owner is set to the keyframe
 * holding it. Clone sets that owner on the copy's list, and PostDeserialise sets it after loading.
 * Throw_Change notifies local watchers and then forwards to Owner, and the pre/post undo and redo
 * hooks only pass through to Owner.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class MomentsEventKeyframe : IKeyframeData, IChangeable
    {
        /// <summary>
        /// Json.NET writes lower Order first, with unordered members at -1, so resourceType then
        /// resourceVersion precede Events.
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
        public ResourceList<string> Events { get; set; }

        private SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// Callback lists keyed by property name, read and changed only by the watch methods and
        /// Throw_Change.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        public IKeyframeData Clone()
        {
            // If Events is null, the clone's Events stays null. Otherwise the strings are added
            // one by one to a new list, so the two lists change independently.
            MomentsEventKeyframe clone = new MomentsEventKeyframe();
            if (Events != null)
            {
                clone.Events = new ResourceList<string>();
                foreach (string evt in Events)
                {
                    clone.Events.Add(evt);
                }
                // Points the new list at the clone, not at this keyframe.
                clone.Events.Owner = clone;
            }
            return clone;
        }

        public void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            // Attaches the loaded list to this keyframe. A null Events is left alone.
            if (Events != null)
            {
                Events.Owner = this;
            }
        }

        public ResourceBase GetResource()
        {
            return null;
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // Untyped overload: the text and DefaultSettings decide the type of the returned
            // object.
            return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Populate this object from a string
        /// </summary>
        /// <param name="_object"></param>
        /// <returns></returns>
        public bool Populate(string _object)
        {
            try
            {
                // Errors are shown through MessageIO.ShowError and returned as false instead of
                // thrown.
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
            // Invalid JSON throws from JObject.Parse, uncaught. No fields are renamed for this
            // version.
            JObject jtemp = JObject.Parse(_object);

            // write out again with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            // True only for an exact character match with Serialise output.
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

        /// <summary>
        /// Returns this object itself. Any restore of state happens outside this class.
        /// </summary>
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
            // Null commands are dropped here. Non-null ones reach Owner if it is set.
            if (_cmd == null)
            {
                return;
            }
            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name, e.g. "Events" from a member named Events. A
        /// null _object is replaced by this. Local watchers fire first, then Owner receives the
        /// same property, object and dirty flag.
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
