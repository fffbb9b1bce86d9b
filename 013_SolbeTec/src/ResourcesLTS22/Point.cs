using SolbeTec.Inspector23LTS22;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class Point : IChangeable
    {
        /// <summary>
        ///	Stores the value for the point's x coordinate
        /// </summary>
        protected float mX = (float)0.0;

        /// <summary>
        ///	Stores the value for the point's y coordinate
        /// </summary>
        protected float mY = (float)0.0;

        /// <summary>
        /// This gets used to determine what objects to notify about a property changed event.
        /// </summary>
        private Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string,List<ChangedEventCallback>>();

        [OnDeserializing]
        private void OnDeserializing(StreamingContext _context)
        {
            watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        }

        /// <summary>
        ///	Gets and sets the point's x coordinate
        /// </summary>
        [DataMember]
        public float x
        {
            // Reads go through Changeable.GetValue rather than returning the field directly, so
            // any handling it applies to reads stays in one place for every changeable model.
            get { return Changeable.GetValue(mX); }
            // Setting goes through Changeable so the change is reported under the name "x", which
            // must match the string watchers register with in StartWatchingForChange.
            set { Changeable.SetValueAndThrowChangeIn(value, ref mX, this, "x", true); }
        }

        /// <summary>
        ///	Gets and sets the point's y coordinate
        /// </summary>
        [DataMember]
        public float y
        {
            get { return Changeable.GetValue(mY); }
            // The property name "y" is the key watchers use, so renaming the property without this
            // string breaks notification.
            set { Changeable.SetValueAndThrowChangeIn(value, ref mY, this, "y", true); }
        }



        /// <summary>
        ///	A point which can be used in multiple places.
        /// </summary>
        public Point(float _x, float _y)
        {
            // Assigning through the properties rather than the fields means construction also runs
            // the change-reporting path, at a time when Owner is still null.
            x = _x;
            y = _y;
        }

        public Point()
        {
        }


		/// <summary>
		/// Owner is excluded from inspection, undo and serialisation, so after deserialising it is
		/// null until the holder sets it again.
		/// </summary>
		[InspectableIgnore]
		[UndoDisable]
		[System.Runtime.Serialization.IgnoreDataMember]
		public IChangeable Owner { get; set; }      // just a reference, don't include in undo

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            // A point keeps no undo state of its own; undo and redo hooks are forwarded to the
            // owner so the whole owning object is restored together.
            if (Owner != null) Owner.PreUndo();
        }

        object IChangeable.Undo()
        {
            // The point returns itself because its coordinates are restored by the owner's undo
            // rather than here.
            return this;
        }

        void IChangeable.PostUndo()
        {
            if (Owner != null) Owner.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            if (Owner != null) Owner.PreRedo();
        }

        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            if (Owner != null) Owner.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command is dropped, and without an owner any command is discarded, so a
            // detached point records no undo history.
            if (_cmd == null) return;
            if (Owner != null) Owner.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Passes notification that a member property has been changed to the owner IChangeable, which in turn passes it up the chain to notify listeners.
        /// This call specifically originates from this object.
        /// </summary>
        /// <param name="_property">Property that changed (need not be specified if called from a property setter directly).</param>
        /// <param name="_object">Object reporting the change, will be set to this if not specified.</param>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // Local watchers are notified before the owner, so listeners on the point see the
            // change before listeners further up the chain.
            if (_object == null) _object = this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            // The original _object is passed upward unchanged, so owners can tell which point
            // actually changed.
            if (Owner != null) Owner.Throw_Change(_property, _object, _setDirty);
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
