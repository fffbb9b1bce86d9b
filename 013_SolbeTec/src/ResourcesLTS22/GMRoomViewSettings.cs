/*
 * Holds a room's enableViews, clearViewBackground and clearDisplayBuffer switches, and each can
 * follow another room's view settings while inheritViewSettings is on. In that case the getters
 * read the linked room's view settings. Setters break the link first, copying every CanInherit
 * value down by reflection, and then store the new value. Change notices reach local watchers and
 * then Owner, which also takes the undo and redo calls.
 */
using SolbeTec.Inspector23LTS22;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Resources;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRoomViewSettings :
        IChangeable
    {
        private GMRoom mInheritedRoom = null;
        private bool mInheritViewSettings = false;
        /// <summary>
        /// Local defaults: views off, view background not cleared, display buffer cleared.
        /// </summary>
        private bool mEnableViews = false;
        private bool mClearViewBackground = false;
        private bool mClearDisplayBuffer = true;
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        public GMRoom inheritedRoom
        {
            get
            {
                return Changeable.GetValue(mInheritedRoom);
            }
            set
            {
                // Listens on the linked room, so any change there marks the owning room dirty.
                Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange, null);
                Throw_Change();
            }
        }

        private void OnInheritedRoomChange(object _sender, string _property)
        {
            (Owner as GMRoom)?.SetDirty();
        }

        /// <summary>
        /// Null when no room is linked, which leaves every getter on its local field.
        /// </summary>
        private GMRoomViewSettings inheritedSettings => inheritedRoom?.viewSettings;

        [DataMember]
        public bool inheritViewSettings
        {
            get
            {
                return Changeable.GetValue(mInheritViewSettings);
            }
            set
            {
                // The copy happens before the flag is stored. The setters used by the copy see the
                // flag still false, so BreakInheritance leaves it off and does not call back into
                // UpdateInheritance. For example, a parent with enableViews true sets mEnableViews
                // to true before inheritViewSettings turns on.
                if (value)
                {
                    UpdateInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mInheritViewSettings, this, nameof(inheritViewSettings), true);
            }
        }

        [CanInherit]
        [DataMember]
        public bool enableViews
        {
            get
            {
                if (inheritViewSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.enableViews;
                }
                return Changeable.GetValue(mEnableViews);
            }
            set
            {
                // Breaks the link whenever a room is linked, even if inheritViewSettings is
                // already off; in that case BreakInheritance only rewrites the false flag.
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mEnableViews, this, nameof(enableViews), true);
            }
        }

        [CanInherit]
        [DataMember]
        public bool clearViewBackground
        {
            get
            {
                if (inheritViewSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.clearViewBackground;
                }
                return Changeable.GetValue(mClearViewBackground);
            }
            set
            {
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mClearViewBackground, this, nameof(clearViewBackground), true);
            }
        }


        [CanInherit]
        [DataMember]
        public bool clearDisplayBuffer
        {
            get
            {
                if (inheritViewSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.clearDisplayBuffer;
                }
                return Changeable.GetValue(mClearDisplayBuffer);
            }
            set
            {
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mClearDisplayBuffer, this, nameof(clearDisplayBuffer), true);
            }
        }

        #region CanInherit Stuff

        internal void BreakInheritance()
        {
            // Remembers whether inheritance was on, because the copy below is needed only then and
            // must run after the flag is cleared.
            var updateInheritance = inheritViewSettings;
            inheritViewSettings = false;
            if (updateInheritance)
            {
                UpdateInheritance();
            }
        }

        private void UpdateInheritance()
        {
            if (inheritedSettings != null)
            {
                // Each public property marked CanInherit is read from the linked settings and
                // written back through this object's own setter, which raises a change notice for
                // each property.
                var properties = GetType().GetProperties();

                foreach (var p in properties)
                {
                    if (p.IsDefined(typeof(CanInheritAttribute)))
                    {
                        p.SetValue(this, p.GetValue(inheritedSettings));
                    }
                }
            }

            // Raised on every call, including when nothing was copied.
            Throw_Change(nameof(inheritViewSettings));
        }

        #endregion

        #region IChangeable Members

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
            // There is no state here to swap back, so undo and redo return this object and leave
            // the Pre and Post steps to Owner.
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
            if (_cmd == null)
                return;

            // Non-null commands are passed on to Owner; with no owner they are dropped.
            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change(
               [System.Runtime.CompilerServices.CallerMemberName] string _property = null,
               object _object = null,
               bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            // Notifies this object's watchers for the property first, then forwards the same
            // property and object to Owner.
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        void IChangeable.StartWatchingForChange(
            ChangedEventCallback _callback,
            string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(
            ChangedEventCallback _callback,
            string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }
        #endregion
    }
}
