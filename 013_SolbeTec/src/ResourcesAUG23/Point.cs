/*
 * A serializable x/y float pair that takes part in change tracking and undo. Its setters pass the
 * backing field by reference to the Changeable helpers, together with the point itself. Undo, redo
 * and stored undo commands are forwarded to the Owner. Throw_Change first notifies callbacks
 * registered here by property name, then repeats the notification on the Owner, so changes pass up
 * the ownership chain.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using SolbeTec.Inspector23;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using ProjectToolLib;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>So far this is only concerned with floating point x/y points.</summary>
    [DataContract]
    public class Point : IChangeable
    {
        #region gm_data
        /// <summary>
        /// Backing fields are written only by reference through the Changeable helper, so direct
        /// writes skip change notification.
        /// </summary>
        protected float mX;
        protected float mY;

        [DataMember()]
        public
        float x
        {
            get { return Changeable.GetValue(mX); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mX, this); }
        }
        [DataMember()]
        public
        float y
        {
            get { return Changeable.GetValue(mY); }
            set { Changeable.SetValueAndThrowChangeIn(value, ref mY, this); }
        }
        #endregion

        #region constructors
        public
        Point(float _x, float _y)
        {
            // Goes through the setters, but Owner is still null here, so nothing is forwarded
            // upward.
            x = _x;
            y = _y;
        }

        public
        Point() { }
        #endregion

        #region IChangeable Implementation
        /// <summary>
        /// Owner is not serialized, so a deserialized point forwards nothing until an Owner is
        /// assigned.
        /// </summary>
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo() { Owner?.PreUndo(); }

        /// <summary>
        /// Undo and Redo return the point itself, and the Pre and Post hooks only delegate to the
        /// Owner.
        /// </summary>
        object IChangeable.Undo() { return this; }

        void IChangeable.PostUndo() { Owner?.PostUndo(); }

        void IChangeable.PreRedo() { Owner?.PreRedo(); }

        object IChangeable.Redo() { return this; }

        void IChangeable.PostRedo() { Owner?.PostRedo(); }

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped here instead of being passed to the Owner.
            if (_cmd == null)
                return;

            Owner?.StoreUndoCommand(_cmd);
        }

        private Dictionary<string, List<ChangedEventCallback>> watchedProperties = new();

        /// <summary>
        /// Data contract deserialization skips field initializers, so without this the dictionary
        /// would be null.
        /// </summary>
        [OnDeserializing]
        private void InitWatchedProperties(StreamingContext _context)
        {
            watchedProperties = new();
        }

        public
        void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // Watchers and the Owner receive the point itself as the changed object unless a
            // caller supplies another.
            if (_object == null)
                _object = this;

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
        #endregion
    }
}
