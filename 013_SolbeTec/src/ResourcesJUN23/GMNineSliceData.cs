/*
 * Holds the nine-slice settings of a resource: four guide offsets, guide and highlight colours, a
 * highlight style, an enabled flag and an array of tile modes. Every property setter stores its
 * value through the Changeable helpers, which fire this object's own watchers, and most setters
 * then raise a separately named event on Owner. Undo, redo and stored undo commands are also
 * passed up to Owner, so edits reach the parent's change tracking only once Owner has been set.
 * JSON conversion uses Newtonsoft with the shared JSONSerialiseInfo settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using SolbeTec.Utils23;

namespace SolbeTec.ResourcesJUN23
{

    [DataContract(Name = "GMNineSliceData")]
    public class GMNineSliceData : IChangeable, IJSONSerialise, ISerialise
    {
        /// <summary>
        /// Sets non-empty defaults so a fresh instance never has null arrays. It gives four guide
        /// colours and five tile modes, which matches the count of eSlice values before NumSlice.
        /// </summary>
        public GMNineSliceData()
        {
            guideColour = new uint[] { 0xffff00ff, 0xffff00ff, 0xffff00ff, 0xffff00ff };
            highlightColour = 0x66ff8a00;
            tileMode = new eTileMode[] { GMNineSliceData.eTileMode.Stretch, GMNineSliceData.eTileMode.Stretch, GMNineSliceData.eTileMode.Stretch, GMNineSliceData.eTileMode.Stretch, GMNineSliceData.eTileMode.Stretch };
        }

        /// <summary>
        /// Always reports the runtime type name, so a subclass serialises under its own name.
        /// Values read back from JSON are accepted and dropped.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType { get { return GetType().Name; } set {/* so that serialiser can attempt to set, but does nothing */ } }

        private int mLeft;
        [DataMember]
        public int left
        {
            get => Changeable.GetValue(mLeft);
            set
            {
                // This call fires local watchers under the plain property name. The owner is then
                // told under a "nineslice"-prefixed name, so the parent can tell which nine-slice
                // field changed. The other setters follow the same pattern.
                Changeable.SetValueAndThrowChangeIn(value, ref mLeft, this, "left", true);
                Owner?.Throw_Change("ninesliceLeft");
            }
        }

        private int mTop;
        [DataMember]
        public int top
        {
            get => Changeable.GetValue(mTop);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mTop, this, "top", true);
                Owner?.Throw_Change("ninesliceTop");
            }
        }

        private int mRight;
        [DataMember]
        public int right
        {
            get => Changeable.GetValue(mRight);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mRight, this, "right", true);
                Owner?.Throw_Change("ninesliceRight");
            }
        }

        private int mBottom;
        [DataMember]
        public int bottom
        {
            get => Changeable.GetValue(mBottom);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mBottom, this, "bottom", true);
                Owner?.Throw_Change("ninesliceBottom");
            }
        }

        private uint[] mGuideColour;
        [DataMember]
        public uint[] guideColour
        {
            get => Changeable.GetValue(mGuideColour);
            set
            {
                // Unlike the other setters, the owner event here carries no "nineslice" prefix.
                Changeable.SetValueAndThrowChangeIn(value, ref mGuideColour, this, "guideColour", true);
                Owner?.Throw_Change("guideColour");
            }
        }

        private uint mHighlightColour;
        [DataMember]
        public uint highlightColour
        {
            get => Changeable.GetValue(mHighlightColour);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mHighlightColour, this, "highlightColour", true);
                Owner?.Throw_Change("ninesliceHighlightColour");
            }
        }

        public enum eHighlightStyle { Inverted, Overlay }
        private eHighlightStyle mHighlightStyle;
        [DataMember]
        public eHighlightStyle highlightStyle
        {
            get => Changeable.GetValue(mHighlightStyle);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mHighlightStyle, this, "highlightStyle", true);
                Owner?.Throw_Change("ninesliceHighlightStyle");
            }
        }

        private bool mEnabled;
        [DataMember]
        public bool enabled
        {
            get => Changeable.GetValue(mEnabled);
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mEnabled, this, "enabled", true);
                Owner?.Throw_Change("ninesliceEnabled");
            }
        }

        public enum eTileMode { Stretch, Repeat, Mirror, BlankRepeat, Hide };
        private eTileMode[] mTileMode;
        [DataMember]
        public eTileMode[] tileMode
        {
            get => Changeable.GetValue(mTileMode);
            set
            {
                // This setter uses the always-throw variant and makes no separate Owner call. A
                // caller that edits the array in place changes the stored array without going
                // through this setter.
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mTileMode, this, "tileMode", true);
            }
        }

        public enum eSlice { None = -1, Left, Top, Right, Bottom, Centre, NumSlice }

        /// <summary>
        /// Maps a slice to its guide offset. For example, eSlice.Top returns top, while Centre,
        /// None and NumSlice fall to the default and return 0.
        /// </summary>
        public int GetGuideValue(eSlice _slice)
        {
            switch (_slice)
            {
                default: return 0;
                case eSlice.Left: return left;
                case eSlice.Right: return right;
                case eSlice.Top: return top;
                case eSlice.Bottom: return bottom;
            }
        }

        /// <summary>
        /// This field is fixed at 1.0 and resourceVersion only formats it. loadedVersion is a
        /// separate settable property, and nothing in this class compares the two.
        /// </summary>
        SerialiseVersion version = new SerialiseVersion(1, 0);
        [DataMember]
        public string resourceVersion { get { return version.ToString(); } }
        public SerialiseVersion loadedVersion { get; set; }
        public string Serialise() { return Newtonsoft.Json.JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings); }
        public object Deserialise(string _object) { return Newtonsoft.Json.JsonConvert.DeserializeObject<GMNineSliceData>(_object, JSONSerialiseInfo.DefaultSettings); }
        /// <summary>
        /// Fills this existing instance in place rather than creating a new one. On any exception
        /// it shows the message and returns false, and it does not roll back members that were
        /// already set before the failure.
        /// </summary>
        public bool Populate(string _object)
        {
            try
            {
                Newtonsoft.Json.JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception ex)
            {
                MessageIO.ShowError(ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses the text and writes it again with the shared settings, changing no fields. Its
        /// effect is only to normalise the JSON layout. Malformed input makes JObject.Parse throw,
        /// and nothing here catches it.
        /// </summary>
        public string Upgrade(string _object)
        {
            JObject obj1 = JObject.Parse(_object);
            string upgraded = Newtonsoft.Json.JsonConvert.SerializeObject(obj1, JSONSerialiseInfo.DefaultSettings);
            return upgraded;
        }
        /// <summary>
        /// Uses an exact string comparison with a fresh Serialise() of the current state. Any
        /// difference in formatting or member order returns false, even when the values match.
        /// </summary>
        public bool Verify(string _object) { var test = Serialise(); return _object == test; }

        #region IChangeable support
        /// <summary>
        /// This property is excluded from serialisation, the inspector and undo, so the parent link
        /// is not saved and has to be set again after loading.
        /// </summary>
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo() { if (Owner != null) Owner.PreUndo(); }
        /// <summary>
        /// Undo and Redo return this object unchanged. Only the Pre and Post hooks reach Owner.
        /// </summary>
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { if (Owner != null) Owner.PostUndo(); }
        void IChangeable.PreRedo() { if (Owner != null) Owner.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { if (Owner != null) Owner.PostRedo(); }
        /// <summary>
        /// A null command is dropped. Without an Owner, a non-null command is also dropped.
        /// </summary>
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) { if (_cmd == null) return; if (Owner != null) Owner.StoreUndoCommand(_cmd); }

        /// <summary>
        /// Throws the change event with the specified name. Callers can be watching with either IChangeable.StartWatchingForChange method, or centralised listeners.
        /// </summary>
        /// <param name="_property">Name of the change property method. -- typically in these patterns, setters call with nameof(this.Property) so that the event refers to the corresponding property of this object </param>
        /// <param name="_object">Object ignored, will be this.</param>
        /// <param name="_setDirty">When false, the changemonitor will not indicate that this resource is dirty.</param>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            // Defaulting to this means watchers always receive a non-null sender, including when
            // the event travels up to Owner.
            if (_object == null)
                _object = this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            // Passes the same property name and sender up the owner chain. _setDirty is not used
            // here and is only forwarded.
            if (Owner != null) Owner.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Holds the watchers, keyed by property name. It is filled and emptied through the
        /// explicit StartWatchingForChange and StopWatchingForChange members below.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property); }
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property); }
        #endregion
    }
}
