/*
 * A single named, typed effect parameter whose value is kept as a string. It implements
 * IChangeable itself: changes go first to its own watchers and then to Owner, while undo and redo
 * hooks and stored undo commands are all passed on to Owner. Writing the value first breaks
 * inheritance on the GMRLayer two owners up, but only if that layer is inheriting settings.
 * CopyValue writes the value without that break.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class GMEffectProp : IChangeable
    {
        /// <summary>
        /// Owner is excluded from serialisation and undo, so it has to be set again after loading
        /// or copying.
        /// </summary>
        [SolbeTec.Inspector23LTS22.InspectableIgnore][UndoDisable][System.Runtime.Serialization.IgnoreDataMember] public IChangeable Owner { get; set; }

        private eEffectPropType mType;

        private string mName;

        private string mValue;

        [System.Runtime.Serialization.DataMember]
        public eEffectPropType type
        {
            get { return Changeable.GetValue(mType); }
            set { Changeable.SetValueAndThrowChangeIn<eEffectPropType>(value, ref mType, this, "type", true); }
        }

        [System.Runtime.Serialization.DataMember]
        public string name
        {
            get { return Changeable.GetValue(mName); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mName, this, "name", true); }
        }

        [System.Runtime.Serialization.DataMember]
        public string value
        {
            get { 
                return Changeable.GetValue(mValue);
            }
            set { 
                // The property's owner is one level up and the layer is the owner of that, for
                // example effect settings that belong to a layer.
                var gmrlayer = Owner?.Owner as GMRLayer;
                // The break only happens when the layer has an inherited layer and is inheriting
                // its settings; type and name writes never break it.
                if (gmrlayer != null && gmrlayer.inheritedLayer != null && gmrlayer.inheritLayerSettings)
                    gmrlayer.BreakInheritance(true);
                Changeable.SetValueAndThrowChangeIn(value, ref mValue, this, "value", true); 
            }
        }

        /// <summary>
        /// This writes the field directly, skipping the inheritance break and the setter's change
        /// helper, then raises a single value change by hand; a null source does nothing.
        /// </summary>
        internal void CopyValue(GMEffectProp _prop)
        {
            if (_prop != null)
            {
                mValue = _prop.value;
                Throw_Change("value");
            }
        }

        public GMEffectProp()
        {

        }

        public GMEffectProp(eEffectPropType _type, string _name, string _value)
        {
            mType = _type;
            mName = _name;
            mValue = _value;
        }

        /// <summary>
        /// Owner is not copied, and a null source throws a NullReferenceException on the first
        /// field read.
        /// </summary>
        public GMEffectProp(GMEffectProp _other)
        {
            mType = _other.mType;
            mName = _other.mName;
            mValue = _other.mValue;
        }

        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        /// <summary>
        /// Undo and Redo return this object itself; the real work is left to Owner's pre and post
        /// hooks.
        /// </summary>
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }
        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped before they reach Owner.
            if (_cmd == null)
                return;
            Owner?.StoreUndoCommand(_cmd);
        }
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // When no object is given, the change is reported as coming from this property.
            if (_object == null)
                _object = this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            // Local watchers are notified first, then the notice goes up to Owner with the same
            // property name, object and dirty flag.
            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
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
