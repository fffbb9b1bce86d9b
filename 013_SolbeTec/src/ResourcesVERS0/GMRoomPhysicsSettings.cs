/*
 * Holds a room's physics world settings, namely an on/off flag, gravity X and Y and a
 * pixels-to-metres scale, and lets them follow another room's physics settings. While
 * inheritPhysicsSettings is on and inheritedRoom is set, each [CanInherit] getter returns the
 * other room's value, which may itself be inherited further up. Writing any such value while
 * linked first breaks inheritance, which copies every [CanInherit] value into local fields by
 * reflection, so the other values keep what they showed. Changes go to local watchers and then up
 * the Owner chain.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMRoomPhysicsSettings : IChangeable
    {
        private GMRoom mInheritedRoom = null;
        private bool mInheritPhysicsSettings = false;
        private bool mPhysicsWorld = false;
        /// <summary>
        /// These are the local defaults used when not inheriting: gravity (0, 10) and a scale of
        /// 0.1.
        /// </summary>
        private float mPhysicsWorldGravityX = 0;
        private float mPhysicsWorldGravityY = 10;
        private float mPhysicsWorldPixToMetres = 0.1f;
        
        public GMRoom inheritedRoom
        {
            get { return Changeable.GetValue(mInheritedRoom); }
            set
            {
                Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange, null);
                // With no argument, CallerMemberName reports this change under the name
                // inheritedRoom.
                Throw_Change();
            }
        }

        /// <summary>
        /// Marks the owning room dirty when it is a GMRoom.
        /// </summary>
        private void OnInheritedRoomChange(object _sender, string _property)
        {
            (Owner as GMRoom)?.SetDirty();
        }
        
        private GMRoomPhysicsSettings inheritedSettings => inheritedRoom?.physicsSettings;

        [DataMember]
        public bool inheritPhysicsSettings
        {
            get { return Changeable.GetValue(mInheritPhysicsSettings); }
            set
            {
                // Values are copied before the flag is stored. The reflection writes go through
                // the setters, whose BreakInheritance sees the flag still false and so does not
                // copy again.
                if (value) UpdateInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mInheritPhysicsSettings, this, nameof(inheritPhysicsSettings), true);
            }
        }
        
        [DataMember]
        [CanInherit]
        public bool PhysicsWorld
        {
            get { return (inheritPhysicsSettings && inheritedSettings != null) ? inheritedSettings.PhysicsWorld : Changeable.GetValue(mPhysicsWorld); }
            set
            {
                // Any local edit while linked ends inheritance first, so the other three values
                // are kept as the copied inherited ones.
                if (inheritedSettings != null) BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorld, this, nameof(PhysicsWorld), true);
            }
        }
        
        [DataMember]
        [CanInherit]
        public float PhysicsWorldGravityX
        {
            get { return (inheritPhysicsSettings && (inheritedSettings != null)) ? inheritedSettings.PhysicsWorldGravityX : Changeable.GetValue(mPhysicsWorldGravityX); }
            set
            {
                if (inheritedSettings != null) BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityX, this, nameof(PhysicsWorldGravityX), true);
            }
        }

        [DataMember]
        [CanInherit]
        public float PhysicsWorldGravityY
        {
            get { return (inheritPhysicsSettings && (inheritedSettings != null)) ? inheritedSettings.PhysicsWorldGravityY : Changeable.GetValue(mPhysicsWorldGravityY); }
            set
            {
                if (inheritedSettings != null) BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityY, this, nameof(PhysicsWorldGravityY), true);
            }
        }

        [DataMember]
        [CanInherit]
        public float PhysicsWorldPixToMetres
        {
            get { return (inheritPhysicsSettings && (inheritedSettings != null)) ? inheritedSettings.PhysicsWorldPixToMetres : Changeable.GetValue(mPhysicsWorldPixToMetres); }
            set
            {
                if (inheritedSettings != null) BreakInheritance();
                Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldPixToMetres, this, nameof(PhysicsWorldPixToMetres), true);
            }
        }
        
        /// <summary>
        /// The flag is cleared before copying, so the setters called during the copy find nothing
        /// to break; the copy only runs if inheritance had been on.
        /// </summary>
        internal void BreakInheritance()
        {
            bool modifiedInheritance = inheritPhysicsSettings;
            inheritPhysicsSettings = false;
            if (modifiedInheritance) UpdateInheritance();
        }

        private void UpdateInheritance()
        {
            if (inheritedSettings != null)
            {
                // GetProperties returns public properties only, so the private inheritedSettings
                // is not copied; the four [CanInherit] values are read from the other room's
                // settings through their getters.
                PropertyInfo[] classProperties = GetType().GetProperties();
                foreach (PropertyInfo p in classProperties)
                {
                    if (p.IsDefined(typeof(CanInheritAttribute)))  
                    {
                        p.SetValue(this, p.GetValue(inheritedSettings));
                    }
                }
            }
            // The change is raised even when there is no room to copy from.
            Throw_Change(nameof(inheritPhysicsSettings));
        }
        
        #region Change Handling

        [UndoDisable]
        [IgnoreDataMember]
        [InspectableIgnore]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// Undo and redo brackets are passed to the owner, and Undo and Redo themselves return this
        /// object.
        /// </summary>
        void IChangeable.PreUndo() => Owner?.PreUndo();
        object IChangeable.Undo() => this;
        void IChangeable.PostUndo() => Owner?.PostUndo();
        
        void IChangeable.PreRedo() => Owner?.PreRedo();
        object IChangeable.Redo() => this;
        void IChangeable.PostRedo() => Owner?.PostRedo();

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command is dropped before it reaches the owner.
            if (_cmd == null) return;
            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Notifies watchers on this object and then forwards the same property and object to
        /// Owner, so the room learns which sub-object changed.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            _object ??= this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        
        /// <summary>
        /// Maps a property name to the callbacks watching it.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) => Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) => Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        
        #endregion
    }
}
