/*
 * Holds one room view: visibility, view and port positions and sizes, borders, speeds and an
 * object reference. Every CanInherit value reads from inheritedSettings while inherit is true and
 * that view exists. Any setter then breaks inheritance, which first copies every inherited value
 * into this view by reflection and only then stores the new value. Changes go to the view's own
 * watchers and up to its Owner, which also receives the undo and redo calls.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMRView : IChangeable
    {
        /// <summary>
        /// Maps a property name to the callbacks watching it; StartWatchingForChange fills it and
        /// Throw_Change reads it.
        /// </summary>
        Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        
        private bool mInherit;
        [DataMember]
        public bool inherit
        {
            get => mInherit;
            set
            {
                // Raises inherit on every write, even when the value is unchanged.
                mInherit = value;
                Throw_Change("inherit");
            }
        }

        /// <summary>
        /// Not a data member, so it is not serialised with the view.
        /// </summary>
        public GMRView inheritedSettings;

        //***********************************************************************//
        //------------------------ Convenient shortcuts -------------------------//
        //***********************************************************************//
        public GMRoom parentRoom => (Owner as GMRoom)?.parentRoom;
        

        //********************************************************************//
        //------------------------ viewport state flags ----------------------//
        //********************************************************************//
        private bool mVisible;
        [DataMember, CanInherit]
        public bool visible {
            // Shows the pattern shared by every CanInherit property below: the parent's getter is
            // called, so a chain of inheriting views resolves to the first one that does not
            // inherit or has no inheritedSettings.
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.visible : mVisible;
            set
            {
                // While inherit was true, BreakInheritance copies all inherited values in first;
                // the store below then replaces only this one, so the other values keep what the
                // view showed.
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mVisible, this, "visible", true);
            }
        }

        private int mXView;
        [DataMember, CanInherit, Inspectable(Category = GMD_Strings.Inspector_Category_View) ]
        public int xview {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.xview: mXView;
            set
            {
                // Worked case: inheriting xview 100 and wview 640, setting xview to 50 first
                // copies 100 and 640, then stores 50. That leaves wview at 640 and inherit false.
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mXView, this, "xview", true);
            }
        }
        private int mYView;
        [DataMember, CanInherit, Inspectable(Category = GMD_Strings.Inspector_Category_View) ]
        public int yview {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.yview : mYView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mYView, this, "yview", true);
            }
        }
        private int mWView;
        /// <summary>
        /// The setter has no range check of its own; the lower bound appears only on the attribute.
        /// </summary>
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0, Category = GMD_Strings.Inspector_Category_View) ]
        public int wview {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.wview : mWView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mWView, this, "wview", true);
            }
        }
        private int mHView;
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0, Category = GMD_Strings.Inspector_Category_View) ]
        public int hview {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.hview : mHView;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mHView, this, "hview", true);
            }
        }

        private int mXPort;
        [DataMember, CanInherit, Inspectable(Category = GMD_Strings.Inspector_Category_Viewport) ]
        public int xport {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.xport : mXPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mXPort, this, "xport", true);
            }
        }
        private int mYPort;
        [DataMember, CanInherit, Inspectable(Category = GMD_Strings.Inspector_Category_Viewport) ]
        public int yport {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.yport : mYPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mYPort, this, "yport", true);
            }
        }
        private int mWPort;
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0, Category = GMD_Strings.Inspector_Category_Viewport) ]
        public int wport {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.wport : mWPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mWPort, this, "wport", true);
            }
        }
        private int mHPort;
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0, Category = GMD_Strings.Inspector_Category_Viewport) ]
        public int hport {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.hport : mHPort;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mHPort, this, "hport", true);
            }
        }

        private int mHBorder = 32;
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0)]
        public int hborder {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.hborder : mHBorder;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mHBorder, this, "hborder", true);
            }
        }
        private int mVBorder = 32;
        [DataMember, CanInherit, InspectableLowerBound(LowerBound=0)]
        public int vborder {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.vborder : mVBorder;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mVBorder, this, "vborder", true);
            }
        }
        private int mHSpeed = -1;
        [DataMember, CanInherit]
        public int hspeed {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.hspeed : mHSpeed;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mHSpeed, this, "hspeed", true);
            }
        }
        private int mVSpeed = -1;
        [DataMember, CanInherit]
        public int vspeed {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.vspeed : mVSpeed;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                Changeable.SetValueAndThrowChangeIn(value, ref mVSpeed, this, "vspeed", true);
            }
        }
        private GMObject mObjectRes;
        [DataMember, CanInherit, Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMObject objectId {
            get => (inherit && (inheritedSettings != null)) ? inheritedSettings.objectId : mObjectRes;
            set
            {
                if (inheritedSettings != null)
                    BreakInheritance();

                // OnObjectUpdate is passed as the callback for the referenced object before the
                // value is stored and raised. objectId is then raised once more explicitly.
                Changeable.SetResource(ref mObjectRes, value, OnObjectUpdate, null);
                Changeable.SetValueAndThrowChangeIn(value, ref mObjectRes, this, "objectId", true);

                Throw_Change("objectId");
            }
        }

        /// <summary>
        /// Marks the owning room dirty when the referenced object's name or path changes; nothing
        /// happens when Owner is not a GMRoom.
        /// </summary>
        void OnObjectUpdate(object _sender, string _property)
        {
            if ("name" == _property || "path" == _property)
            {
                GMRoom room = Owner as GMRoom;
                if (room != null)
                    room.SetDirty();
            }
        }

        internal void BreakInheritance()
        {
            bool oldValue = inherit;
            // inherit is cleared before UpdateInheritance runs, so the setters it calls see
            // inherit false and do not call back into the copy. The copy happens only when inherit
            // was true.
            inherit = false;

            if (oldValue)
                UpdateInheritance();
        }

        /// <summary>
        /// Copies every public property marked CanInherit, objectId included, from
        /// inheritedSettings through its setter. Each of those setters clears inherit again and
        /// raises it. inherit itself is not marked and is not copied. Raises inherit even when
        /// there is no inherited view.
        /// </summary>
        void UpdateInheritance()
        {
            if (inheritedSettings != null)
            {
                foreach (PropertyInfo prop in this.GetType().GetProperties())
                {
                    if (prop.IsDefined(typeof(CanInheritAttribute)))
                    {
                        prop.SetValue(this, prop.GetValue(inheritedSettings));
                    }
                }
            }

            Throw_Change("inherit");
        }

        #region IChangeable

        [InspectableIgnore, UndoDisable, System.Runtime.Serialization.IgnoreDataMember]
        public IChangeable Owner { get; set; }

        /// <summary>
        /// Part of the interface; nothing in this class reads it.
        /// </summary>
        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// Undo and redo steps are forwarded to Owner, while Undo and Redo themselves return this
        /// view.
        /// </summary>
        void IChangeable.PreUndo()
        {
            this.Owner?.PreUndo();
        }

        object IChangeable.Undo()
        {
            return this;
        }

        void IChangeable.PostUndo()
        {
            this.Owner?.PostUndo();
        }

        void IChangeable.PreRedo()
        {
            this.Owner?.PreRedo();
        }

        object IChangeable.Redo()
        {
            return this;
        }

        void IChangeable.PostRedo()
        {
            this.Owner?.PostRedo();
        }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped and the rest go to Owner, so a view without an Owner
            // stores no undo commands.
            if (_cmd == null)
                return;

            this.Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// Called without a name, it uses the caller's member name. Local watchers of that property
        /// are notified first; then the same name, object and dirty flag go up to Owner, so
        /// whatever watches the owner also sees view edits.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            if (Owner != null)
                Owner.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Both watching calls only edit watchedProperties; the callbacks fire from Throw_Change.
        /// </summary>
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        #endregion //IChangeable
    }
}
