/*
 * Holds a serialisable 2D float point whose x and y changes are reported to watchers and to an
 * owning object. Each setter passes the new value, the backing field, this point and the property
 * name to Changeable.SetValueAndThrowChangeIn. Watchers are kept per property name in
 * watchedProperties. Throw_Change notifies those local watchers first and then forwards the same
 * change to Owner, if one is set. The undo and redo hooks pass their Pre and Post calls on to
 * Owner, and Undo and Redo return the point itself.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// A basic 2D float point class for use with inspector.
    /// </summary>
    [DataContract]
    public class Point
        : IChangeable
    {
        #region Members

        protected float mX;
        protected float mY;

        /// <summary>
        /// Point x position.
        /// </summary>
        [DataMember]
        public float x
        {
            get { return Changeable.GetValue(mX); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mX, this, "x"); }
        }
        /// <summary>
        /// Point y position.
        /// </summary>
        [DataMember]
        public float y
        {
            get { return Changeable.GetValue(mY); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mY, this, "y"); }
        }

        #endregion

        #region IChangeable Implementation

        private Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// Data contract deserialisation skips field initialisers and constructors, so the watcher
        /// dictionary would otherwise be null on a deserialised point.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext _context)
        {
            watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Point(float _x, float _y)
        {
            // Assigning through the properties runs the change path even here; Owner is still null
            // at this point, so nothing is forwarded upward.
            x = _x;
            y = _y;
        }

        /// <summary>
        /// Dummy constructor for serialisation.
        /// </summary>
        public Point()
        {
        }

        #region IChangeable Implementation

        /// <summary>
        /// Owning object.
        /// </summary>
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        object? IChangeable.Undo()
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

        object? IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            Owner?.PostRedo();
        }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped here instead of being passed to the owner.
            if (_cmd == null) return;
            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change([CallerMemberName] string? _property = null, object? _object = null, bool _setDirty = true)
        {
            // Defaults the changed object to this point, so both the local watchers and the owner
            // see which object changed.
            _object ??= this;
            Changeable.ThrowChangeIn(watchedProperties, _property!, _object);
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

        #endregion
    }
}
