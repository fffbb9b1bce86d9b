/*
 * Holds a resource's nine-slice settings: four guide offsets, guide colours, a highlight colour
 * and style, an enabled flag and a tile mode per slice. Each setter passes the new value to a
 * Changeable helper under its local property name, then reports the change to Owner under a
 * usually different, prefixed name. Undo and redo hooks and stored commands are handed up to
 * Owner, so they only reach anything once an owner is attached. Serialisation uses Newtonsoft JSON
 * with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    public class GMNineSliceData : IChangeable, IJSONSerialise
    {
        public enum eHighlightStyle
        {
            Inverted,
            Overlay,
        }

        /// <summary>
        /// None is -1 so that Left starts at 0 and NumSlice equals the count of real slices, five,
        /// which sizes the tile mode array.
        /// </summary>
        public enum eSlice
        {
            None = -1,
            Left,
            Top,
            Right,
            Bottom,
            Centre,
            NumSlice
        }

        public enum eTileMode
        {
            Stretch,
            Repeat,
            Mirror,
            BlankRepeat,
            Hide,
        }

        private int mLeft;
        private int mTop;
        private int mRight;
        private int mBottom;
        private uint[] mGuideColour;
        private uint mHighlightColour;
        private eHighlightStyle mHighlightStyle;
        private bool mEnabled;
        /// <summary>
        /// Indexed by an eSlice value cast to int, with one entry per slice including Centre.
        /// </summary>
        private eTileMode[] mTileMode;

        [DataMember]
        public int left
        {
            get { return Changeable.GetValue<int>(mLeft); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<int>(value, ref mLeft, this, "left", true);
                // Owner hears "ninesliceLeft" rather than "left", so watchers on the owner see
                // prefixed names; with no owner this step is skipped.
                Owner?.Throw_Change("ninesliceLeft");
            }
        }
        [DataMember]
        public int top
        {
            get { return Changeable.GetValue<int>(mTop); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<int>(value, ref mTop, this, "top", true);
                Owner?.Throw_Change("ninesliceTop");
            }
        }
        [DataMember]
        public int right
        {
            get { return Changeable.GetValue<int>(mRight); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<int>(value, ref mRight, this, "right", true);
                Owner?.Throw_Change("ninesliceRight");
            }
        }
        [DataMember]
        public int bottom
        {
            get { return Changeable.GetValue<int>(mBottom); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<int>(value, ref mBottom, this, "bottom", true);
                Owner?.Throw_Change("ninesliceBottom");
            }
        }
        [DataMember]
        public uint[] guideColour
        {
            get { return Changeable.GetValue<uint[]>(mGuideColour); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<uint[]>(value, ref mGuideColour, this, "guideColour", true);
                // Unlike the other setters, guide colours are reported to Owner under the same
                // unprefixed name.
                Owner?.Throw_Change("guideColour");
            }
        }
        [DataMember]
        public uint highlightColour
        {
            get { return Changeable.GetValue<uint>(mHighlightColour); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<uint>(value, ref mHighlightColour, this, "highlightColour", true);
                Owner?.Throw_Change("ninesliceHighlightColour");
            }
        }
        [DataMember]
        public eHighlightStyle highlightStyle
        {
            get { return Changeable.GetValue<eHighlightStyle>(mHighlightStyle); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<eHighlightStyle>(value, ref mHighlightStyle, this, "highlightStyle", true);
                Owner?.Throw_Change("ninesliceHighlightStyle");
            }
        }
        [DataMember]
        public bool enabled
        {
            get { return Changeable.GetValue<bool>(mEnabled); }
            set
            {
                Changeable.SetValueAndThrowChangeIn<bool>(value, ref mEnabled, this, "enabled", true);
                Owner?.Throw_Change("ninesliceEnabled");
            }
        }
        [DataMember]
        public eTileMode[] tileMode
        {
            get { return Changeable.GetValue<eTileMode[]>(mTileMode); }
            set
            {
                // This setter uses the Always variant and has no separate Owner call. Writing an
                // element of the returned array in place never runs this setter.
                Changeable.SetValueAndAlwaysThrowChangeIn<eTileMode[]>(value, ref mTileMode, this, "tileMode", true);
            }
        }

        /// <summary>
        /// Reads through the public properties. Centre, None and NumSlice have no guide and fall
        /// through to 0.
        /// </summary>
        public int GetGuideValue(eSlice _slice)
        {
            switch (_slice)
            {
                case eSlice.Left: return left;
                case eSlice.Right: return right;
                case eSlice.Top: return top;
                case eSlice.Bottom: return bottom;
                default: return 0;
            }
        }

        /// <summary>
        /// Exposed through resourceVersion as the string form of 1.0.
        /// </summary>
        SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// Maps a property name to its callbacks; filled by StartWatchingForChange, emptied by
        /// StopWatchingForChange and read by Throw_Change.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        public GMNineSliceData()
        {
            // Defaults go through the setters, but Owner is still null here, so only local
            // notification happens.
            guideColour = new uint[4];
            // All four guide colours get the same default value.
            for (int n = 0; n < guideColour.Length; n++)
            {
                guideColour[n] = 0xFFFF00FF;
            }

            highlightColour = 0x66FF8A00;
            // Five entries, each holding the enum's zero value, Stretch.
            tileMode = new eTileMode[(int)eSlice.NumSlice];
        }

        #region ISerialise

#pragma warning disable 649
        [DataMember]
        public string resourceVersion { get { return version.ToString(); } }
        public SerialiseVersion loadedVersion { get; set; }
        [DataMember]
        public string resourceType { get { return GetType().Name; } }
#pragma warning restore 649

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        public object Deserialise(string _object)
        {
            // Builds and returns a new instance and leaves this one untouched; Populate is the
            // call that overwrites this object.
            return JsonConvert.DeserializeObject<GMNineSliceData>(_object, JSONSerialiseInfo.DefaultSettings);
        }
        public bool Populate(string _object)
        {
            // On any exception the message is shown and false is returned. Values assigned before
            // the error are not restored.
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
            }
            return false;
        }
        /// <summary>
        /// Makes no change to the content; it only parses and re-serialises with the default
        /// settings. Invalid JSON throws from Parse.
        /// </summary>
        public string Upgrade(string _object)
        {
            JObject json = JObject.Parse(_object);
            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }
        /// <summary>
        /// Exact string comparison with the current state, so a difference only in whitespace or
        /// property order gives false.
        /// </summary>
        public bool Verify(string _object)
        {
            string check = Serialise();
            return _object == check;
        }

        #endregion

        #region IChangeable
        /// <summary>
        /// Kept out of the inspector, undo and JSON, so a parent link is never written with this
        /// data.
        /// </summary>
        [InspectableIgnore, UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }
        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }
        /// <summary>
        /// Undo and Redo return the object itself; the actual state change is left to the stored
        /// commands.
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
            // Null commands are dropped. Others go to Owner, so without an owner they are
            // discarded.
            if (_cmd == null)
                return;
            Owner?.StoreUndoCommand(_cmd);
        }
        /// <summary>
        /// With no arguments, _property becomes the caller's member name and _object becomes this.
        /// Local watchers fire first, then Owner receives the same three arguments.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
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
