/*
 * Holds one typed name/value entry and plugs it into the change-notification and undo system
 * through IChangeable. Each setter stores its value through a Changeable helper, which raises a
 * change on this object. Throw_Change first notifies the callbacks registered here, then forwards
 * the same notification to Owner, so a change travels up the chain of owners. The undo and redo
 * hooks return this object and pass their pre/post calls, and any stored undo command, on to
 * Owner.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMEffectProp : IChangeable
    {
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        private eEffectPropType mType;
        private string mName;
        private string mValue;

        /// <summary>
        /// Callback lists keyed by property name. StartWatchingForChange and StopWatchingForChange
        /// fill and empty them, and Throw_Change reads them.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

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
        /// Copies the three raw fields only. Owner and the watcher lists are not copied, so the
        /// copy starts detached and raises no change.
        /// </summary>
        public GMEffectProp(GMEffectProp _other)
        {
            mType = _other.mType;
            mName = _other.mName;
            mValue = _other.mValue;
        }

        [DataMember]
        public eEffectPropType type { get { return Changeable.GetValue(mType); } set { Changeable.SetValueAndThrowChangeIn(value, ref mType, this); } }

        [DataMember]
        public string name { get { return Changeable.GetValue(mName); } set { Changeable.SetValueAndThrowChangeIn(value, ref mName, this); } }

        [DataMember]
        public string value
        {
            get { return Changeable.GetValue(mValue); }
            set
            {
                // Owner?.Owner reaches the layer two levels up. If that layer still inherits
                // settings from another layer, the inheritance is broken before the new value is
                // stored.
                if (Owner?.Owner is GMRLayer lay && lay.inheritedLayer != null && lay.inheritLayerSettings) lay.BreakInheritance(true);
                Changeable.SetValueAndThrowChangeIn(value, ref mValue, this);
            }
        }

        /// <summary>
        /// Writes the field directly and skips the value setter, so no inheritance break happens
        /// here. "value" is then raised by hand. A null source does nothing and raises nothing.
        /// </summary>
        internal void CopyValue(GMEffectProp _prop)
        {
            if (_prop != null)
            {
                mValue = _prop.value;
                Throw_Change("value");
            }
        }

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
            // A null command is ignored. With no Owner, the command is dropped.
            if (_cmd == null) return;
            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // A caller that passes no object gets this prop as the sender.
            if (_object == null) _object = this;
            // Local watchers are notified before the owner chain.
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
