/*
 * Holds a room's Width, Height and persistent flag, which can be taken live from another room's
 * settings while inheritRoomSettings is on. In that case the getters read the linked room's
 * settings. Setters first call BreakInheritance, which copies every CanInherit property from the
 * linked settings into local fields by reflection, so visible values do not jump when the link is
 * dropped; the setter then stores the new value. Change notices go to watchers on this object and
 * are then forwarded to Owner, which also receives the undo and redo calls.
 */
using SolbeTec.Inspector23LTS22;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Resources;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRoomSettings :
        IChangeable
    {
        #region Variables

        private GMRoom mInheritedRoom = null;
        private bool mInheritRoomSettings = false;
        /// <summary>
        /// Local defaults used when not inheriting: 1366 by 768, not persistent.
        /// </summary>
        private int mWidth = 1366;
        private int mHeight = 768;
        private bool mPersistent = false;
        /// <summary>
        /// Per-property callback lists registered through StartWatchingForChange; Throw_Change
        /// notifies them before the owner.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        #endregion

        #region Properties

        public GMRoom inheritedRoom
        {
            get
            {
                return Changeable.GetValue(mInheritedRoom);
            }
            set
            {
                // Registers OnInheritedRoomChange on the new room, so any change there marks the
                // owning room dirty. Throw_Change() then reports inheritedRoom by its caller name.
                Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange, null);
                Throw_Change();
            }
        }

        private void OnInheritedRoomChange(object _sender, string _property)
        {
            (Owner as GMRoom)?.SetDirty();
        }

        /// <summary>
        /// Null when no room is linked, which makes every getter use its local field even while
        /// inheritRoomSettings is true.
        /// </summary>
        private GMRoomSettings inheritedSettings => inheritedRoom?.roomSettings;

        [DataMember]
        public bool inheritRoomSettings
        {
            get
            {
                return Changeable.GetValue(mInheritRoomSettings);
            }
            set
            {
                // UpdateInheritance runs while the flag is still false, so the setters it calls
                // store the parent's values locally without recursing back into inheritance. For
                // example, with the parent at 1920 wide, turning this on first copies 1920 into
                // mWidth and then sets the flag.
                if (value)
                {
                    UpdateInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mInheritRoomSettings, this, nameof(inheritRoomSettings), true);
            }
        }

        /// <summary>
        /// The lower bound of 1 is an inspector hint; the setter passes any value straight on to
        /// Changeable.
        /// </summary>
        [InspectableLowerBound(LowerBound = 1.0f)]
        [CanInherit]
        [DataMember]
        public int Width
        {
            get
            {
                if (inheritRoomSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.Width;
                }
                return Changeable.GetValue(mWidth);
            }
            set
            {
                // Any write while a room is linked, inheriting or not, goes through
                // BreakInheritance first.
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mWidth, this, nameof(Width), true);
            }
        }

        [InspectableLowerBound(LowerBound = 1.0f)]
        [CanInherit]
        [DataMember]
        public int Height
        {
            get
            {
                if (inheritRoomSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.Height;
                }
                return Changeable.GetValue(mHeight);
            }
            set
            {
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mHeight, this, nameof(Height), true);
            }
        }

        [CanInherit]
        [DataMember]
        public bool persistent
        {
            get
            {
                if (inheritRoomSettings &&
                    inheritedSettings != null)
                {
                    return inheritedSettings.persistent;
                }

                return Changeable.GetValue(mPersistent);
            }
            set
            {
                if (inheritedSettings != null)
                {
                    BreakInheritance();
                }
                Changeable.SetValueAndThrowChangeIn(value, ref mPersistent, this, nameof(persistent), true);
            }
        }

        #endregion

        #region CanInherit Stuff

        internal void BreakInheritance()
        {
            // The parent's values are copied down only if inheritance was on. The flag is cleared
            // first, so the copy's own setters find it off and do not recurse.
            var updateInheritance = inheritRoomSettings;
            inheritRoomSettings = false;
            if (updateInheritance)
            {
                UpdateInheritance();
            }
        }

        private void UpdateInheritance()
        {
            if (inheritedSettings != null)
            {
                // Covers each public property marked CanInherit, including any a derived type
                // adds. Each is read from the linked settings through its getter and written
                // through this object's setter, which raises its own change notice.
                var properties = GetType().GetProperties();

                foreach (var p in properties)
                {
                    if (p.IsDefined(typeof(CanInheritAttribute)))
                    {
                        p.SetValue(this, p.GetValue(inheritedSettings));
                    }
                }
            }

            // Raised even when no room is linked, so watchers of inheritRoomSettings hear about
            // every call.
            Throw_Change(nameof(inheritRoomSettings));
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

        /// <summary>
        /// This object holds no state of its own to restore, so Undo and Redo hand back this object
        /// while the Pre and Post steps go to Owner.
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
            // Null commands are dropped here rather than forwarded.
            if (_cmd == null)
                return;

            Owner?.StoreUndoCommand(_cmd);
        }

        public void Throw_Change(
            [System.Runtime.CompilerServices.CallerMemberName] string _property = null,
            object _object = null,
            bool _setDirty = true)
        {
            // Defaults the object to this settings instance, so the owner is told which sub-object
            // changed.
            if (_object == null)
                _object = this;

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
