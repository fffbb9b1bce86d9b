using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The types available in GMEffectProp.
    /// </summary>
    public enum eEffectPropType
    {
        /// <summary>
        /// Values of every type are kept as strings; this says how to read them.
        /// </summary>
        BOOL,
        INTEGER,
        FLOAT,
        STRING
    }

    /// <summary>
    /// For serialising and GUI environments, that require no strict class typing.
    /// </summary>
    [DataContract]
    public class GMEffectProp : IChangeable
    {
        #region Serialising Properties

        /// <summary>
        /// The type.
        /// </summary>
        [DataMember]
        public eEffectPropType type
        {
            get { return Changeable.GetValue(mType); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mType, this); }
        }
        eEffectPropType mType;

        /// <summary>
        /// The name
        /// </summary>
        [DataMember]
        public string name
        {
            get { return Changeable.GetValue(mName); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mName, this); }
        }
        string mName;

        /// <summary>
        /// The value.
        /// </summary>
        [DataMember]
        public string value
        {
            get { return Changeable.GetValue(mValue); }
            set
            {
                //Break inheritance.
                GMRLayer lay = Owner?.Owner as GMRLayer;
                // Editing one value while inheriting layer settings breaks inheritance for the
                // whole owning layer.
                if (lay != null && lay.inheritedLayer != null && lay.inheritLayerSettings)
                    lay.BreakInheritance(true);

                //Set the value.
                Changeable.SetValueAndThrowChangeIn(value, ref mValue, this);
            }
        }
        string mValue;

        #endregion
        #region Copying Other Props

        /// <summary>
        /// Writes the field directly, so no inheritance break and no undo entry, but watchers still
        /// receive "value".
        /// </summary>
        internal void CopyValue(GMEffectProp _prop)
        {
            if (_prop == null) return;
            mValue = _prop.value;
            Throw_Change("value");
        }

        #endregion
        #region IChangeable

        /// <summary>
        /// Will be null. 
        /// The IChangeReporter above it will set itself as the owner of this object at creation. 
        /// This allows for the changes to be relayed up.
        /// </summary>
        [Inspector.InspectableIgnore, UndoDisable, IgnoreDataMember]
        public IChangeable Owner { get; set; }
        /// <summary>
        /// Undo and redo return this object itself and only hand the pre and post steps to the
        /// owner.
        /// </summary>
        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }
        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped; with no owner, a command is discarded.
            if (_cmd == null) return;
            Owner?.StoreUndoCommand(_cmd);
        }

        readonly Dictionary<string, List<ChangedEventCallback> > watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        /// <summary>
        /// Throws the change in watchedProperties. 
        /// This class is usually wrapped around by an IChangeReporter, which will throw the change to the client.
        /// </summary>
        /// <param name="_property">The property.</param>
        /// <param name="_setDirty">Set this object as dirty.</param>
        /// <param name="_object">If null will be filled with this.</param>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            //Send a change event to watchProperties.
            if (_object == null) _object = this;
            // Local watchers receive the change first, then it is relayed up the owner chain with
            // the same arguments.
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            //Relay this up.
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Adds a watch for a property.
        /// </summary>
        /// <param name="_callback">The callback.</param>
        /// <param name="_property">The property.</param>
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        /// <summary>
        /// Removes a watch for a property..
        /// </summary>
        /// <param name="_callback">The callback.</param>
        /// <param name="_property">The property.</param>
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Creates an effect prop with no values set.
        /// </summary>
        public GMEffectProp() { }

        /// <summary>
        /// Creates an initialised prop.
        /// </summary>
        /// <param name="_type">The type.</param>
        /// <param name="_name">The name.</param>
        /// <param name="_value">The value.</param>
        public GMEffectProp(eEffectPropType _type, string _name, string _value)
        {
            // Fields are set directly, so building a prop raises no change events.
            mType = _type;
            mName = _name;
            mValue = _value;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="_other">The other prop.</param>
        public GMEffectProp(GMEffectProp _other)
        {
            // The copy gets no owner and no watchers; the caller has to attach it.
            mType = _other.mType;
            mName = _other.mName;
            mValue = _other.mValue;
        }

        #endregion
    }


    /// <summary>
    /// Represents an Effect layer.
    /// </summary>
    [DataContract]
    public class GMREffectLayer : GMRLayer, IResourceContainer
    {
        #region Serialise / Deserialise

        /// <summary>
        /// The same after-load order as the other layers: relink, merge reference patches upward,
        /// then prune references.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            //Update depth etc. first.
            base.PostDeserialise(_project);

            //Fix inheritance.
            UpdateInheritance();

            //Add to a patch list.
            parent?.m_refPatchList.AddRange(m_refPatchList);

            //Clean up the ref list.
            RemoveBadReferences();
        }
        #endregion
    }
}
