/*
 * Holds a nine-slice description: four guide insets, guide and highlight colours, a highlight
 * style, an enabled flag and one tile mode per slice. Each property setter stores its value
 * through Changeable, which notifies watchers under the property's own name, and then, except for
 * tileMode, forwards a differently named change such as "ninesliceLeft" to the Owner. Undo and
 * redo hooks, undo commands and Throw_Change all pass up to the Owner when one is set. JSON
 * persistence uses Newtonsoft with the shared default settings, and Verify and Upgrade compare or
 * re-emit that same output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMNineSliceData : IChangeable, IJSONSerialise, ISerialise
    {
        private int mLeft;
        private int mTop;
        private int mRight;
        private int mBottom;
        private uint[] mGuideColour;
        private uint mHighlightColour;
        private eHighlightStyle mHighlightStyle;
        private bool mEnabled;
        private eTileMode[] mTileMode;

        /// <summary>
        ///     The resource type change must come before the properties that are attached to the resource.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType
        {
            get { return GetType().Name; }
            set { /* Must have this for the right Inspector edit notification to take place. */ }
        }

        // left
        [DataMember]
        public int left
        {
            get { return Changeable.GetValue(mLeft); }
            set
            {
                // The local notification uses the plain name "left", while the Owner is told
                // "ninesliceLeft", so anyone listening on the owner must use the prefixed name;
                // with no Owner, only the local watchers hear the change.
                Changeable.SetValueAndThrowChangeIn(value, ref mLeft, this, "left", true);
                Owner?.Throw_Change("ninesliceLeft");
            }
        }

        // top
        [DataMember]
        public int top
        {
            get { return Changeable.GetValue(mTop); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mTop, this, "top", true);
                Owner?.Throw_Change("ninesliceTop");
            }
        }

        // right
        [DataMember]
        public int right
        {
            get { return Changeable.GetValue(mRight); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mRight, this, "right", true);
                Owner?.Throw_Change("ninesliceRight");
            }
        }

        // bottom
        [DataMember]
        public int bottom
        {
            get { return Changeable.GetValue(mBottom); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mBottom, this, "bottom", true);
                Owner?.Throw_Change("ninesliceBottom");
            }
        }

        // guideColour
        [DataMember]
        public uint[] guideColour
        {
            get { return Changeable.GetValue(mGuideColour); }
            set
            {
                // Unlike the other properties, the Owner receives this change under the same name,
                // "guideColour", with no "nineslice" prefix.
                Changeable.SetValueAndThrowChangeIn(value, ref mGuideColour, this, "guideColour", true);
                Owner?.Throw_Change("guideColour");
            }
        }

        // highlightColour
        [DataMember]
        public uint highlightColour
        {
            get { return Changeable.GetValue(mHighlightColour); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mHighlightColour, this, "highlightColour", true);
                Owner?.Throw_Change("ninesliceHighlightColour");
            }
        }

        // highlightStyle
        [DataMember]
        public eHighlightStyle highlightStyle
        {
            get { return Changeable.GetValue(mHighlightStyle); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mHighlightStyle, this, "highlightStyle", true);
                Owner?.Throw_Change("ninesliceHighlightStyle");
            }
        }

        // enabled
        [DataMember]
        public bool enabled
        {
            get { return Changeable.GetValue(mEnabled); }
            set
            {
                Changeable.SetValueAndThrowChangeIn(value, ref mEnabled, this, "enabled", true);
                Owner?.Throw_Change("ninesliceEnabled");
            }
        }

        //tileMode
        [DataMember]
        public eTileMode[] tileMode
        {
            get { return Changeable.GetValue(mTileMode); }
            set
            {
                // This setter uses the AlwaysThrow variant and does not call Owner?.Throw_Change,
                // so any owner-level reaction must come from Changeable.
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mTileMode, this, "tileMode", true);
            }
        }

        //-------------------------------------
        public enum eSlice
        {
            /// <summary>
            /// NumSlice is a count, not a slice: it sizes tileMode so that Left through Centre (0
            /// to 4) each have one entry, and None (-1) falls outside that range.
            /// </summary>
            None = -1,
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3,
            Centre = 4,
            NumSlice = 5
        }

        public enum eTileMode
        {
            Stretch = 0,
            Repeat = 1,
            Mirror = 2,
            BlankRepeat = 3,
            Hide = 4,
        }

        public enum eHighlightStyle
        {
            Inverted = 0,
            Overlay = 1,
        }

        /// <summary>
        /// Reported as resourceVersion; loadedVersion has no DataMember, so under DataContract
        /// rules Newtonsoft does not write it.
        /// </summary>
        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public GMNineSliceData()
        {
            // Defaults are assigned through the property setters, so they raise change
            // notifications; Owner is still null here, so only local watchers could hear them.
            guideColour = new uint[4];
            for (int i = 0; i < guideColour.Length; i++)
                guideColour[i] = 0xFFFF00FF;

            highlightColour = 0x66FF8A00;
            // Five entries, all defaulting to Stretch, the enum's zero value.
            tileMode = new eTileMode[(int)eSlice.NumSlice];
        }

        // This is where the version number information comes from for these custom resource files
        // It is currently just derived from the version number of the resource
        [DataMember]
        public string resourceVersion
        {
            // Getter only, so it is written to JSON but cannot be set when a file is read back.
            get { return version.ToString(); }
        }

        // This is a custom version number for each resource file, allowing the file format to be upgraded
        // if particular changes need to be made, changes have been made to the file structure, etc.
        public SerialiseVersion loadedVersion { get; set; }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Returns a new instance and leaves this object untouched; use Populate to load into the
        /// existing object.
        /// </summary>
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<GMNineSliceData>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                // Newtonsoft applies members one by one, so if an exception is thrown part-way,
                // the members set before it keep their new values even though false is returned.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception _e)
            {
                MessageIO.ShowError(_e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parsing into a JObject and serialising again rewrites only the layout, using the default
        /// settings; the members and their values are kept as they are.
        /// </summary>
        public string Upgrade(string _object)
        {
            // Upgrading creates a string with new formatting
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object),
                                               JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// This is an exact string match, so text with the same values but different member order
        /// or whitespace still returns false; running Upgrade first normalises the layout.
        /// </summary>
        public bool Verify(string _object)
        {
            // Verifying serialises this object and compares the result

            // Serialise the current module
            string mySerialise = Serialise();

            // Compare with the passed in string (most likely loaded from file)
            return (_object == mySerialise);
        }

        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        /// <summary>
        /// This flag is only stored here; nothing in this class reads it.
        /// </summary>
        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        object IChangeable.Undo()
        {
            // Returning this signals that the object itself is the undo target; the actual state
            // change is handled by whoever calls these hooks.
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
            // Null commands are dropped, and without an Owner every command is dropped too, so a
            // detached instance records no undo history.
            if (_cmd == null)
                return;

            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// CallerMemberName fills _property with the calling member's name when it is omitted, and
        /// _object falls back to this, so Throw_Change() called from a setter reports that setter's
        /// own name.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            // Local watchers are notified before the Owner, and both receive the same property
            // name, unlike the setters above.
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);

            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        /// <summary>
        /// Maps a property name to the callbacks registered for it; the Start and Stop methods
        /// below edit it through Changeable.
        /// </summary>
        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
                                                                            new Dictionary<string, List<ChangedEventCallback>>();

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }

        /// <summary>
        /// Maps a slice to its inset. For example, eSlice.Top returns top, while Centre, None or
        /// NumSlice return 0 because those have no inset.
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
    }
}
