/*
 * Sequence resource holding playback settings, a canvas backdrop and origin, event and moment
 * keyframes, an event-to-function map and an ordered list of tracks. Most of these are serialised
 * properties routed through the base class's GetValue and change-raising setters. The sequence
 * acts as the container of its tracks and keeps each track's parent pointing back at it when
 * tracks are added, moved, removed or loaded. When its parent is a sprite it has no file path or
 * directory of its own, and renaming is skipped. After loading, PostDeserialise reparents the
 * tracks, fills in collections missing from older data and removes bad references, while Upgrade
 * resets fields that later format versions added.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Resources;
using SolbeTec.MVCFormat;


namespace SolbeTec.Resources
{
    [DataContract]
    public class GMSequence : ResourceBase,
                              IResourceContainer,
                              ICanvasSettings
    {
        /// <summary>
        /// Referenced sprite; NameMustBeUnique reads this field directly, bypassing GetValue.
        /// </summary>
        private                  GMSprite              mSprite;

        /// <summary>
        /// Defaults for a new sequence: time in frames, playback speed 60, length 60, auto-record
        /// on and volume 1.
        /// </summary>
        private                  eSequenceTimeUnits    mTimeUnits = eSequenceTimeUnits.Frames;
        private                  eSequencePlayback     mPlayback;
        private                  float                 mPlaybackSpeed     = 60;
        private                  eAnimSpeedType        mPlaybackSpeedType;
        private                  bool                  mAutoRecord        = true;
        private                  float                 mVolume            = 1;
        private                  float                 mHeadPosition;

        private                  float                 mLength            = 60;
        private                  KeyframeStore<MessageEventKeyframe> mEvents = new KeyframeStore<MessageEventKeyframe>();
        private KeyframeStore<MomentsEventKeyframe> m_moments = new KeyframeStore<MomentsEventKeyframe>();

        /// <summary>
        /// Ordered track list; GetResources, GetResource and PostDeserialise all visit the tracks
        /// in this order.
        /// </summary>
        private                  ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();

        private                  Point mVisibleRange;
        private                  bool  mLockOrigin;

        /// <summary>
        /// By default the backdrop is shown, 1366 by 768, with no image enabled, an empty image
        /// path and an image opacity of 0.5.
        /// </summary>
        private                  bool  mShowBackdrop         = true;
        private                  bool  mShowBackdropImage;
        private                  string mBackdropImagePath   = "";
        private                  float  mBackdropImageOpacity = 0.5f;
        private                  int    mBackdropWidth        = 1366;
        private                  int    mBackdropHeight       = 768;
        private                  float  mBackdropXOffset;
        private                  float  mBackdropYOffset;

        private                  int      mXorigin;
        private                  int      mYorigin;

        /// <summary>
        /// Starts non-null here and in the constructor; PostDeserialise replaces a null loaded
        /// value.
        /// </summary>
        private ResourceDictionary<int, string> m_eventToFunction = new ResourceDictionary<int, string>();
        private GMScript m_eventStubScript;

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get
            {
                return GetValue(mSprite, "spriteId");
            }
            set
            {
                UpdateResourceReference(value, ref mSprite, "spriteId");
            }
        }

        /// <summary>
        /// Json.NET's ShouldSerialize&lt;Property&gt; pattern: spriteId is written only when it
        /// differs from parent, so a sequence owned by the sprite it references skips it. When both
        /// are null the comparison is false, so the property is skipped in that case too.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public bool
        ShouldSerializespriteId
        ()
        {
            return parent != spriteId;
        }

        //================================================

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties",
                            Order                                            = 10, AutoExpand                 = true)]
        public eSequenceTimeUnits timeUnits
        {
            get
            {
                return GetValue(mTimeUnits, "timeUnits");
            }
            set
            {
                SetValueAndThrowChange(value, ref mTimeUnits, "timeUnits");
            }
        }

        [DataMember]
        public eSequencePlayback playback
        {
            get
            {
                return GetValue(mPlayback, "playback");
            }
            set
            {
                SetValueAndThrowChange(value, ref mPlayback, "playback");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_SpeedFPS", Category = "Inspector_Category_Properties", Order = 20)]
        public float playbackSpeed
        {
            get
            {
                return GetValue(mPlaybackSpeed, "playbackSpeed");
            }
            set
            {
                SetValueAndThrowChange(value, ref mPlaybackSpeed, "playbackSpeed");
            }
        }

        [DataMember]
        public eAnimSpeedType playbackSpeedType
        {
            get
            {
                return GetValue(mPlaybackSpeedType, "playbackSpeedType");
            }
            set
            {
                SetValueAndThrowChange(value, ref mPlaybackSpeedType, "playbackSpeedType");
            }
        }

        [DataMember]
        public bool autoRecord
        {
            get
            {
                return GetValue(mAutoRecord, "autoRecord");
            }
            set
            {
                SetValueAndThrowChange(value, ref mAutoRecord, "autoRecord");
            }
        }

        [DataMember]
        public float volume
        {
            get
            {
                return GetValue(mVolume, "volume");
            }
            set
            {
                SetValueAndThrowChange(value, ref mVolume, "volume");
            }
        }

        [UndoDisable] // Prevent undo entries from being generated by head position tracking
        public float headPosition
        {
            get
            {
                return GetValue(mHeadPosition, "headPosition");
            }
            set
            {
                SetValueAndThrowChangeNoDirty(value, ref mHeadPosition, "headPosition");
            }
        }

        /// <summary>
        /// The lower bound of 0 is declared on the inspector attribute only; this setter has no
        /// check of its own.
        /// </summary>
        [DataMember]
        [SolbeTec.Inspector.InspectableLowerBound(LocalisedName = "Inspector_LengthFrames",
                                      LowerBound                    = 0, Category = "Inspector_Category_Properties",
                                      Order                         = 30)]
        public float length
        {
            get
            {
                return GetValue(mLength, "length");
            }
            set
            {
                SetValueAndThrowChange(value, ref mLength, "length");
            }
        }

        [DataMember]
        public KeyframeStore<MessageEventKeyframe> events
        {
            get
            {
                return GetValue(mEvents, "events");
            }
            set
            {
                SetValueAndThrowChange(value, ref mEvents, "events");
            }
        }

        [DataMember]
        public KeyframeStore<MomentsEventKeyframe> moments
        {
            get
            {
                return GetValue(m_moments, "moments");
            }
            set
            {
                SetValueAndThrowChange(value, ref m_moments, "moments");
            }
        }

        [DataMember]
        public ResourceList<GMBaseTrack> tracks
        {
            get
            {
                return GetValue(mTracks, "tracks");
            }
            set
            {
                // The list is stored as given, null included, with no equality check, and the
                // change is raised on every assignment.
                mTracks = value;

                // Tracks are reparented only while the resource is Active; otherwise
                // PostDeserialise sets each track's parent itself.
                if (value != null && ResourceState.Active == State)
                {
                    foreach (GMBaseTrack track in value)
                        track.parent = this;
                }

                Throw_Change("tracks");
            }
        }

        [DataMember]
        public Point visibleRange
        {
            get
            {
                return GetValue(mVisibleRange, "visibleRange");
            }
            set
            {
                SetValueAndThrowChange(value, ref mVisibleRange, "visibleRange");
            }
        }

        [DataMember]
        public bool lockOrigin
        {
            get
            {
                return GetValue(mLockOrigin, "lockOrigin");
            }
            set
            {
                SetValueAndThrowChange(value, ref mLockOrigin, "lockOrigin");
            }
        }

        /// <summary>
        /// Canvas-frame inspector order: backdrop toggle 40, size 50 and 60, origin 70 and 80,
        /// image toggle 90, path 100, opacity 110, and offset 120 and 130.
        /// </summary>
        [DataMember]
        [SolbeTec.Inspector.Inspectable("SequenceCanvas_BackdropEnabled", CustomLayout = "Inspector_Boolean_FW",
                            Category = "Inspector_Category_CanvasFrame", Order           = 40)]
        public bool showBackdrop
        {
            get
            {
                return GetValue(mShowBackdrop, "showBackdrop");
            }
            set
            {
                SetValueAndThrowChange(value, ref mShowBackdrop, "showBackdrop");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("SequenceCanvas_BackdropImageRefEnabled", CustomLayout = "Inspector_Boolean_FW",
                            Category = "Inspector_Category_CanvasFrame", Order           = 90)]
        public bool showBackdropImage
        {
            get
            {
                return GetValue(mShowBackdropImage, "showBackdropImage");
            }
            set
            {
                SetValueAndThrowChange(value, ref mShowBackdropImage, "showBackdropImage");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_BackdropImage", CustomLayout = "Inspector_ImageFileBrowser",
                            Category = "Inspector_Category_CanvasFrame", Order   = 100)]
        public string backdropImagePath
        {
            get
            {
                return GetValue(mBackdropImagePath, "backdropImagePath");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropImagePath, "backdropImagePath");
            }
        }

        /// <summary>
        /// The range of 0 to 1 in steps of 0.1 applies to the inspector; the setter itself does not
        /// clamp.
        /// </summary>
        [DataMember]
        [SolbeTec.Inspector.InspectableRange(LocalisedName = "Inspector_Opacity", Category = "Inspector_Category_CanvasFrame",
                                  MinRange                     = 0, MaxRange = 1, StepIncrement = 0.1f,
                                  Order                        = 110)]
        public float backdropImageOpacity
        {
            get
            {
                return GetValue(mBackdropImageOpacity, "backdropImageOpacity");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropImageOpacity, "backdropImageOpacity");
            }
        }

        /// <summary>
        /// Width and height share one localised label and a lower bound of 1, and FieldName tells
        /// them apart; the setters do not enforce the bound.
        /// </summary>
        [DataMember]
        [SolbeTec.Inspector.InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame",
                                      FieldName                     = "Inspector_Field_Width", LowerBound = 1, AutoExpand = true,
                                      Order                         = 50)]
        public int backdropWidth
        {
            get
            {
                return GetValue(mBackdropWidth, "backdropWidth");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropWidth, "backdropWidth");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame",
                                      FieldName                     = "Inspector_Field_Height", LowerBound = 1, AutoExpand = true,
                                      Order                         = 60)]
        public int backdropHeight
        {
            get
            {
                return GetValue(mBackdropHeight, "backdropHeight");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropHeight, "backdropHeight");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame",
                            FieldName   = "Inspector_Field_X", Order     = 120)]
        public float backdropXOffset
        {
            get
            {
                return GetValue(mBackdropXOffset, "backdropXOffset");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropXOffset, "backdropXOffset");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame",
                            FieldName   = "Inspector_Field_Y", Order     = 130)]
        public float backdropYOffset
        {
            get
            {
                return GetValue(mBackdropYOffset, "backdropYOffset");
            }
            set
            {
                SetValueAndThrowChange(value, ref mBackdropYOffset, "backdropYOffset");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_Origin", Category = "Inspector_Category_CanvasFrame",
                            FieldName   = "Inspector_Field_X", Order     = 70)]
        public int xorigin
        {
            get
            {
                return GetValue(mXorigin, "xorigin");
            }
            set
            {
                SetValueAndThrowChange(value, ref mXorigin, "xorigin");
            }
        }

        [DataMember]
        [SolbeTec.Inspector.Inspectable("Inspector_Origin", Category = "Inspector_Category_CanvasFrame",
                            FieldName   = "Inspector_Field_Y", Order     = 80)]
        public int yorigin
        {
            get
            {
                return GetValue(mYorigin, "yorigin");
            }
            set
            {
                SetValueAndThrowChange(value, ref mYorigin, "yorigin");
            }
        }

        [DataMember]
        public ResourceDictionary<int, string> eventToFunction
        {
            // Reads the field directly instead of going through GetValue, as eventStubScript does
            // too.
            get => this.m_eventToFunction;
            // Uses the AlwaysThrowChange setter variant, unlike the other properties here.
            set => SetValueAndAlwaysThrowChange(value, ref this.m_eventToFunction, nameof(eventToFunction));
        }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMScript eventStubScript
        {
            get => this.m_eventStubScript;
            set => SetValueAndThrowChange(value, ref this.m_eventStubScript, nameof(eventStubScript));
        }

        //================================================
        public override
        string
        GetPath
        (string _name = null)
        {
            // A parent of exactly type GMSprite gives an empty path; no parent or any other parent
            // gives the name plus ".yy". Example: "seqA" with no parent gives "seqA.yy". Because
            // the test compares exact types, a subclass of GMSprite as parent takes the last
            // branch.
            return (parent == null) ? (_name ?? name ?? string.Empty) + ".yy" :
                   (parent.GetType() == typeof(GMSprite)) ? string.Empty :
                   (_name ?? name ?? string.Empty) + ".yy";
        }

        public override
        string
        GetDirectory
        (string _name = null)
        {
            // Same three cases as GetPath: under an exact GMSprite parent the result is empty,
            // otherwise the name is combined under "sequences".
            return (parent == null) ? FileIO.PathCombine("sequences", _name ?? name ?? string.Empty) :
                   (parent.GetType() == typeof(GMSprite)) ? string.Empty :
                   FileIO.PathCombine("sequences", _name ?? name ?? string.Empty);
        }

        public override
        bool
        NameMustBeUnique
        ()
        {
            // Only a sequence with no referenced sprite needs a unique name; the test uses the
            // sprite reference field, not the parent.
            return mSprite == null;
        }

        protected override bool Rename(string _newName)
        {
            // Short-circuits: when the resource is active in a read-only project, or parent is a
            // GMSprite or a subclass of it, true is returned without calling base.Rename.
            // Otherwise base.Rename decides the result.
            return ((IsActive && project?.isReadOnly == true) || parent is GMSprite || base.Rename(_newName));
        }

        //================================================
        //IResourceContainer

        public bool
        ContainsChildren
        ()
        {
            // Tracks count as sub-resources, not children, so this returns false while
            // ContainsSubResources returns true.
            return false;
        }

        public bool
        ContainsSubResources
        ()
        {
            return true;
        }

        public IEnumerable<ResourceBase>
        GetResources
        (ContainerSortDelegate _sort,
         bool                  _recursive)
        {
            // Builds a flat list in which each track is followed, when _recursive, by everything
            // that track returns, so nested resources come right after their track. _sort is
            // passed down to the tracks and then applied once to the whole list; if tracks is
            // null, the sort receives an empty list.
            List<ResourceBase> resources = new List<ResourceBase>();

            if (tracks != null)
            {
                foreach (GMBaseTrack track in tracks)
                {
                    resources.Add(track);
                    if (_recursive)
                        resources.AddRange(track.GetResources(_sort, _recursive));
                }
            }
            return _sort(resources);
        }

        /// <summary>
        /// Rejects itself, anything already parented here, non-tracks and duplicates. A track moved
        /// here is taken out of the sequence or track it was in, without being deleted. Parent is
        /// set before adding, so the track is never listed here without pointing back to this
        /// sequence.
        /// </summary>
        public bool
        AddResource
        (ResourceBase _res)
        {
            // The first test only compares references, so a null _res throws at _res.parent;
            // tracks must also be non-null for the Contains check.
            if (_res == this ||
                _res.parent == this ||
                !(_res is GMBaseTrack track) ||
                tracks.Contains(track))
                return false;

            // A GMSequence parent is asked with delete set to false; any other container parent
            // gets its one-argument RemoveResource, and a parent that is not a container is simply
            // replaced.
            if (track.parent is GMSequence oldSequence)
                oldSequence.RemoveResource(track, false);
            else
                (track.parent as IResourceContainer)?.RemoveResource(track);
            track.parent = this;
            tracks.Add(track);
            // Raised once for each successful add; a rejected add returns false without raising
            // anything.
            Throw_Change("tracks");
            return true;
        }

        public bool
        RemoveResource
        (ResourceBase _res)
        {
            // The one-argument form also deletes the track.
            return RemoveResource(_res, true);
        }

        public bool
        RemoveResource
        (      ResourceBase _res,
         bool               _delete)
        {
            // Only tracks whose parent is this sequence qualify; a null _res throws at
            // _res.parent.
            if (_res == this ||
                _res.parent != this ||
                !(_res is GMBaseTrack track))
                return false;

            // Returns false when the track points here but is not in the list, and then nothing is
            // deleted or raised. The track's parent field is left unchanged here.
            bool removed = tracks.Remove(track);
            if (removed)
            {
                // Delete runs after the track leaves the list and before the change is raised.
                if (_delete)
                    track.Delete();
                Throw_Change("tracks");
            }
            return removed;
        }

        public bool
        GetResource
        (      string        _resourceName,
         string              _resourcePath,
         bool                _recursive,
         out ResourceBase    _res)
        {
            // A blank or whitespace path skips this filter; a non-blank one must equal this
            // sequence's hosted file path, or the lookup fails at once without checking any names.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            // The sequence's own name is checked before any track's, so it wins over a track with
            // the same name.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            // Tracks are checked in list order and the first match is returned; each track's own
            // name is tested before its sub-resources, and the same path is passed down. If tracks
            // is null, this loop throws.
            foreach (GMBaseTrack track in tracks)
            {
                if (_resourceName == track.name)
                {
                    _res = track;
                    return true;
                }

                if (_recursive)
                    if (track.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                        return true;
            }

            _res = null;
            return false;
        }

        public override
        void
        PostDeserialise
        (GMProject _project)
        {
            // The base runs first; then each track gets its parent set before its own
            // PostDeserialise runs, so its parent is already this sequence at that point.
            base.PostDeserialise(_project);

            if (tracks != null)
            {
                foreach (GMBaseTrack track in tracks)
                {
                    track.parent = this;
                    track.PostDeserialise(_project);
                }
            }

            // Data loaded without these collections gets empty ones, and the resource is marked
            // dirty because it now differs from what was loaded.
            if (eventToFunction == null)
            {
                this.eventToFunction = new ResourceDictionary<int, string>();
                this.isDirty = true;
            }

            if (this.moments == null)
            {
                this.moments = new KeyframeStore<MomentsEventKeyframe>();
                this.isDirty = true;
            }

            // Runs last, after every track has been reparented and post-deserialised.
            RemoveBadReferences();
        }

        // Constructors
        public GMSequence()
        {
            // Goes through the eventToFunction setter; new sequences are stamped with format
            // version 1.4.
            this.eventToFunction = new ResourceDictionary<int, string>();
            version = new SerialiseVersion(1, 4);
        }

        // Methods
        public override string Upgrade(string _object)
        {
            // The only change made to the parsed JSON is resourceVersion; the version checks below
            // reset fields on this instance, not in the JSON.
            JObject obj = JObject.Parse(_object);

            // The checks are independent, so older data gets every later reset. Example: loaded
            // version 1.1 is not below "1.1" but is below "1.2" and "1.3", so moments and
            // eventStubScript are reset while eventToFunction is kept.
            if (loadedVersion < "1.1")
            {
                this.m_eventToFunction = new ResourceDictionary<int, string>();
            }
            if (loadedVersion < "1.2")
            {
                this.m_moments = new KeyframeStore<MomentsEventKeyframe>();
            }
            if (loadedVersion < "1.3")
            {
                this.m_eventStubScript = null;
            }

            // After the resets the version becomes 1.4, resourceVersion is written into the JSON,
            // and the object is re-serialised with the default settings and returned.
            version = new SerialiseVersion(1, 4);
            obj["resourceVersion"] = resourceVersion.ToString();

            return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
