/*
 * Keyframe data holding Events as a ResourceList<string> owned by the keyframe, saved as JSON
 * through Newtonsoft with the shared default settings. Both Clone and PostDeserialise point the
 * list's Owner back at the keyframe that holds it. Undo steps and change notices go up to this
 * object's Owner when set, after Throw_Change has told local watchers; only Events,
 * resourceVersion and resourceType are written.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class MomentsEventKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
    {
        private SerialiseVersion version = new SerialiseVersion(1, 0);

        /// <summary>
        /// Make a copy of this object
        /// </summary>
        /// <returns></returns>
        public IKeyframeData Clone()
        {
            MomentsEventKeyframe clone = new MomentsEventKeyframe();
            // A null Events stays null; otherwise each string is added to a fresh ResourceList, so
            // the two keyframes never share a list.
            if (this.Events != null)
            {
                clone.Events = new ResourceList<string>();
                foreach (string ev in this.Events)
                    clone.Events.Add(ev);
                // The new list is owned by the clone, not by this keyframe, matching what
                // PostDeserialise sets after a load.
                clone.Events.Owner = clone;
            }
            return clone;
        }

        public void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            // Points a loaded list back at this keyframe; a null list is skipped.
            if (Events != null)
                Events.Owner = this;
        }

        public ResourceBase GetResource()
        {
            // No resource is referenced, so this is always null.
            return null;
        }

        #region Serialisation

        [DataMember]
        public ResourceList<string> Events { get; set; }
        #endregion

        #region ISerialisable Members

        [DataMember]
        public string resourceVersion
        {
            get
            {
                // Saved from the fixed version field, so every save records version 1.0.
                return version.ToString();
            }
        }

        public SerialiseVersion loadedVersion
        {
            get;
            set;
        }

        [DataMember]
        public string resourceType
        {
            get
            {
                return this.GetType().Name;
            }
        } //For indentification purposes

        #endregion

        #region IJSONSerialise Members

        public string Serialise()
        {
            //Serialise using Newtonsoft
            var settings = JSONSerialiseInfo.DefaultSettings;
            return JsonConvert.SerializeObject(this, settings);
        }

        public object Deserialise(string _object)
        {
            var settings = JSONSerialiseInfo.DefaultSettings;
            // Non-generic overload, so the result is neither typed as MomentsEventKeyframe nor
            // this instance.
            return JsonConvert.DeserializeObject(_object, settings);
        }

        public bool Populate(string _object)
        {
            //Deserialise using Newtonsoft
            var settings = JSONSerialiseInfo.DefaultSettings;
            try
            {
                // Fills this instance in place; on an error part way, properties read earlier may
                // already be replaced.
                JsonConvert.PopulateObject(_object, this, settings);
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are shown through MessageIO and become false, never rethrown.
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            //Using newtonsoft, attempt to load array into a bunch of JNodes
            JObject _jobjList = JObject.Parse(_object);
            // Parses and reserialises without renaming any field; bad JSON throws from
            // JObject.Parse.
            return JsonConvert.SerializeObject(_jobjList, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Whole-text equality, so differences only in spacing or property order still return
        /// false.
        /// </summary>
        public bool Verify(string _object)
        {
            string copy = Serialise();                    // this object as a string

            //Compare the string version of the object with the actual, loaded string to see if we've lost or gained anything
            if (_object == copy) return true;

            return false;
        }
        #endregion

        #region IChangeable Members

        [InspectableIgnore, UndoDisable, IgnoreDataMember]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            if (Owner != null)
                Owner.PreUndo();
        }
        object IChangeable.Undo()
        {
            // Undo and Redo give back this object; the Pre and Post calls are what reach Owner.
            return this;
        }

        void IChangeable.PostUndo()
        {
            if (Owner != null)
                Owner.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            if (Owner != null)
                Owner.PreRedo();
        }
        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            if (Owner != null)
                Owner.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped, and all commands are dropped when Owner is null.
            if (_cmd == null)
                return;

            if (Owner != null)
                Owner.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Callbacks per property name, kept only through the Changeable helpers.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            // Forwards the same property, object and dirty flag after local watchers have been
            // called.
            if (Owner != null)
                Owner.Throw_Change(_property, _object, _setDirty);
        }

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }
        #endregion
    }
}
