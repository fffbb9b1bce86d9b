/*
 * Holds a two-float position that DataContract serialises as x and y, and routes every change
 * through the Changeable helpers. Setting x or y passes the backing field and property name to
 * Changeable.SetValueAndThrowChangeIn. Throw_Change notifies the callbacks registered in
 * watchedProperties and then forwards the same change to Owner. The undo and redo hooks pass their
 * pre and post steps to Owner, so a point nested inside another IChangeable leaves history
 * handling to that owner.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Purpose: A serialisable point class for serialising in python as well
    /// Description: This class was necessary to make sure that it always serialises in my format rather than the one DataContractSerialiser defaults to
    /// </summary>
    [DataContract]
    public class Point : IChangeable
    {
        /// <summary>
        /// Assigns through the x and y properties rather than mX and mY, so the Changeable setter
        /// path runs for the initial values too.
        /// </summary>
        public Point(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        /// <summary>
        /// Leaves both coordinates at 0.
        /// </summary>
        public Point()
        {
        }

        [DataMember]
        public float x
        {
            get
            {
                return Changeable.GetValue(mX);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mX, this, nameof(x));
            }
        }

        [DataMember]
        public float y
        {
            get
            {
                return Changeable.GetValue(mY);
            }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mY, this, nameof(y));
            }
        }

        /// <summary>Whether the other point is at the same position.</summary>
        public bool Matches(Point _other)
        {
            // Compares the floats exactly, so positions that differ by rounding do not match, and
            // a null argument returns false.
            return _other != null && x == _other.x && y == _other.y;
        }

        protected float mX;

        protected float mY;
        
        /// <summary>
        /// Dcitionary that stores what properties are watched and the list of callbacks
        /// </summary>
        private Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// DataContractSerializer does not run field initialisers or constructors, so without this
        /// watchedProperties would be null after deserialisation when Throw_Change or the watch
        /// methods use it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingPoint(StreamingContext _context)
        {
            watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        }

        /// <summary>
        /// Excluded from serialisation, the inspector and undo, so a deserialised point has no
        /// Owner until one is assigned again.
        /// </summary>
        [InspectableIgnore, UndoDisable, IgnoreDataMember]
        public IChangeable Owner { get; set; } = null;

        bool IChangeable.EventsSuppressed { get; set; } = false;

        #region Undo/Redo Stuff

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        object IChangeable.Undo()
        {
            // Returns the point itself and records no state of its own.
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
            // Null commands are dropped here before they reach Owner.
            if (_cmd == null)
            {
                return;
            }

            Owner?.StoreUndoCommand( _cmd );
        }

        #endregion

        /// <summary>
        /// _property defaults to the calling member's name, and _object defaults to this point when
        /// no object is passed.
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
