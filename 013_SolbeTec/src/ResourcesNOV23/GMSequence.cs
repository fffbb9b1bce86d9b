/*
 * Models a sequence resource: its timeline settings (time units, playback mode and speed, length,
 * volume), backdrop canvas settings, message and moment keyframe stores, and a top-level list of
 * tracks. As a resource container it holds only tracks. AddResource moves a track in from another
 * sequence or track, and RemoveResource can also delete the track. A sequence whose parent is a
 * GMSprite has no file of its own, because GetPath and GetDirectory return empty strings.
 * Otherwise it is stored as <name>.yy under sequences/<name>. Loading runs Upgrade for older
 * versions, then PostDeserialise reparents tracks, fills in missing stores and removes bad
 * references.
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMSequence : ResourceBase, IResourceContainer, ICanvasSettings {
        public GMSequence() {
            eventToFunction = new ResourceDictionary<int, string>();
            // Upgrade stamps the same 1.4 version, so the two values must change together.
            version = new SerialiseVersion(1, 4);
        }

        #region Serialisable Properties

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId {
            get { return GetValue(mSprite); }
            set { UpdateResourceReference(value, ref mSprite); }
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus the property name to decide whether to write
        /// spriteId. The link is left out when the linked sprite is also the sequence's parent.
        /// </summary>
        public bool ShouldSerializespriteId() {
            return parent != spriteId;
        }

        [DataMember]
        [SolbeTec.Inspector23.Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 10, AutoExpand = true)]
        public eSequenceTimeUnits timeUnits {
            get { return GetValue(mTimeUnits); }
            set { SetValueAndThrowChange(value, ref mTimeUnits); }
        }

        [DataMember]
        public eSequencePlayback playback {
            get { return GetValue(mPlayback); }
            set { SetValueAndThrowChange(value, ref mPlayback); }
        }

        [DataMember]
        [SolbeTec.Inspector23.Inspectable("Inspector_SpeedFPS", Category = "Inspector_Category_Properties", Order = 20)]
        public float playbackSpeed {
            get { return GetValue(mPlaybackSpeed); }
            set { SetValueAndThrowChange(value, ref mPlaybackSpeed); }
        }

        [DataMember]
        public eAnimSpeedType playbackSpeedType {
            get { return GetValue(mPlaybackSpeedType); }
            set { SetValueAndThrowChange(value, ref mPlaybackSpeedType); }
        }

        [DataMember]
        public bool autoRecord {
            get { return GetValue(mAutoRecord); }
            set { SetValueAndThrowChange(value, ref mAutoRecord); }
        }

        [DataMember]
        public float volume {
            get { return GetValue(mVolume); }
            set { SetValueAndThrowChange(value, ref mVolume); }
        }

        /// <summary>
        /// This is not a DataMember, so the playhead is not saved. It carries UndoDisable and uses
        /// the NoDirty variant of the setter, unlike the other properties here.
        /// </summary>
        [UndoDisable]
        public float headPosition {
            get { return GetValue(mHeadPosition); }
            set { SetValueAndThrowChangeNoDirty(value, ref mHeadPosition); }
        }

        [DataMember]
        [SolbeTec.Inspector23.InspectableLowerBound(LocalisedName = "Inspector_LengthFrames", LowerBound = 0f, Category = "Inspector_Category_Properties", Order = 30)]
        public float length {
            get { return GetValue(mLength); }
            set { SetValueAndThrowChange(value, ref mLength); }
        }

        [DataMember]
        public KeyframeStore<MessageEventKeyframe> events {
            get { return GetValue(mEvents); }
            set { SetValueAndThrowChange(value, ref mEvents); }
        }

        [DataMember]
        public KeyframeStore<MomentsEventKeyframe> moments {
            get { return GetValue(m_moments); }
            set { SetValueAndThrowChange(value, ref m_moments); }
        }

        [DataMember]
        public ResourceList<GMBaseTrack> tracks {
            get { return GetValue(mTracks); }
            set {
                // The list is stored directly, not through the SetValue helpers. The "tracks"
                // change is raised even for null or for the same list.
                mTracks = value;
                if (value != null) {
                    // Children are reparented here only while the sequence is Active. During
                    // loading, PostDeserialise sets each track's parent instead.
                    if (State == ResourceState.Active) {
                        foreach (var i in value) {
                            i.parent = this;
                        }
                    }
                }
                Throw_Change("tracks");
            }
        }

        [DataMember]
        public Point visibleRange {
            get { return GetValue(mVisibleRange); }
            set { SetValueAndThrowChange(value, ref mVisibleRange); }
        }

        [DataMember]
        public bool lockOrigin {
            get { return GetValue(mLockOrigin); }
            set { SetValueAndThrowChange(value, ref mLockOrigin); }
        }


        #region Canvas


        [DataMember]
        [SolbeTec.Inspector23.Inspectable("SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40)]
        public bool showBackdrop {
            get { return GetValue(mShowBackdrop); }
            set { SetValueAndThrowChange(value, ref mShowBackdrop); }
        }

        [DataMember]
        [SolbeTec.Inspector23.Inspectable("Inspector_BackdropImage", Category = "Inspector_Category_CanvasFrame", Order = 90)]
        public bool showBackdropImage {
            get { return GetValue(mShowBackdropImage); }
            set { SetValueAndThrowChange(value, ref mShowBackdropImage); }
        }

        [DataMember]
        [SolbeTec.Inspector23.Inspectable(CustomLayout = "Inspector_ImageFileBrowser", Category = "Inspector_Category_CanvasFrame", Order = 100)]
        public string backdropImagePath {
            get { return GetValue(mBackdropImagePath); }
            set { SetValueAndThrowChange(value, ref mBackdropImagePath); }
        }

        [DataMember]
        [SolbeTec.Inspector23.InspectableRange(LocalisedName = "Inspector_Opacity", Category = "Inspector_Category_CanvasFrame", MinRange = 0f, MaxRange = 1f, StepIncrement = 0.1f, Order = 110)]
        public float backdropImageOpacity {
            get { return GetValue(mBackdropImageOpacity); }
            set { SetValueAndThrowChange(value, ref mBackdropImageOpacity); }
        }

        [DataMember]
        [SolbeTec.Inspector23.InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Width", LowerBound = 1f, AutoExpand = true, Order = 50)]
        public int backdropWidth {
            get { return GetValue(mBackdropWidth); }
            set { SetValueAndThrowChange(value, ref mBackdropWidth); }
        }

        [DataMember]
        [SolbeTec.Inspector23.InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Height", LowerBound = 1f, AutoExpand = true, Order = 60)]
        public int backdropHeight {
            get { return GetValue(mBackdropHeight); }
            set { SetValueAndThrowChange(value, ref mBackdropHeight); }
        }

        [SolbeTec.Inspector23.Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X", Order = 120)]
        [DataMember]
        public float backdropXOffset {
            get { return GetValue(mBackdropXOffset); }
            set { SetValueAndThrowChange(value, ref mBackdropXOffset); }
        }

        [SolbeTec.Inspector23.Inspectable("Inspector_Offset", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y", Order = 130)]
        [DataMember]
        public float backdropYOffset {
            get { return GetValue(mBackdropYOffset); }
            set { SetValueAndThrowChange(value, ref mBackdropYOffset); }
        }


        [SolbeTec.Inspector23.Inspectable("Inspector_Origin", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_X", Order = 70)]
        [DataMember]
        public int xorigin {
            get { return GetValue(mXorigin); }
            set { SetValueAndThrowChange(value, ref mXorigin); }
        }

        [SolbeTec.Inspector23.Inspectable("Inspector_Origin", Category = "Inspector_Category_CanvasFrame", FieldName = "Inspector_Field_Y", Order = 80)]
        [DataMember]
        public int yorigin {
            get { return GetValue(mYorigin); }
            set { SetValueAndThrowChange(value, ref mYorigin); }
        }
        #endregion

        [DataMember]
        public ResourceDictionary<int, string> eventToFunction {
            // The getter returns the field directly, without GetValue.
            get { return m_eventToFunction; }
            set { SetValueAndAlwaysThrowChange(value, ref m_eventToFunction); }
        }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink))]
        public GMScript eventStubScript {
            get { return m_eventStubScript; }
            set { SetValueAndThrowChange(value, ref m_eventStubScript); }
        }

        #endregion

        #region ResourceBase Support
        public override string GetPath(string _name = null) {
            // The type test is exact, so only a parent whose runtime type is GMSprite counts.
            // _name takes precedence over name. For example, name "seqA" gives "seqA.yy", and if
            // both are null the result is ".yy".
            return (parent != null && parent.GetType() == typeof(GMSprite)) ? string.Empty : (_name ?? name ?? string.Empty) + ".yy";
        }

        public override string GetDirectory(string _name = null) {
            // For a sequence not inside a sprite, name "seqA" gives the folder sequences/seqA,
            // built with FileIO.PathCombine.
            return (parent != null && parent.GetType() == typeof(GMSprite)) ? string.Empty : FileIO.PathCombine(new string[] { "sequences", _name ?? name ?? string.Empty });
        }

        private GMSprite mSprite = null;
        /// <summary>
        /// The defaults are frame time units, 60 for speed, true for autoRecord, 1 for volume and
        /// 60 for length.
        /// </summary>
        private eSequenceTimeUnits mTimeUnits = eSequenceTimeUnits.Frames;
        private eSequencePlayback mPlayback;
        private float mPlaybackSpeed = 60f;
        private eAnimSpeedType mPlaybackSpeedType;
        private bool mAutoRecord = true;
        private float mVolume = 1f;
        private float mHeadPosition = 0f;
        private float mLength = 60f;
        private KeyframeStore<MessageEventKeyframe> mEvents = new KeyframeStore<MessageEventKeyframe>();
        private KeyframeStore<MomentsEventKeyframe> m_moments = new KeyframeStore<MomentsEventKeyframe>();
        private ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        private Point mVisibleRange = new Point(0, 0);
        private bool mLockOrigin = false;


        private bool mShowBackdrop = true;
        private bool mShowBackdropImage;
        private string mBackdropImagePath = "";
        private float mBackdropImageOpacity = 0.5f;
        /// <summary>
        /// The default backdrop is 1366 by 768, and the inspector keeps both sides at 1 or more.
        /// </summary>
        private int mBackdropWidth = 1366;
        private int mBackdropHeight = 768;
        private float mBackdropXOffset = 0f;
        private float mBackdropYOffset = 0f;
        private int mXorigin = 0;
        private int mYorigin = 0;

        #endregion

        private ResourceDictionary<int, string> m_eventToFunction = new ResourceDictionary<int, string>();
        private GMScript m_eventStubScript;

        /// <summary>
        /// Tracks are reported as sub-resources, not as children, so this is false even when tracks
        /// exist.
        /// </summary>
        public bool ContainsChildren() {
            return false;
        }

        public bool ContainsSubResources() {
            return true;
        }

        /// <summary>
        /// Builds the list depth first: each track is followed by its descendants when _recursive
        /// is set. Nested calls sort their own lists before they are appended, and _sort is then
        /// applied once more to the whole flat list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive) {
            List<ResourceBase> outList = new List<ResourceBase>();

            if (tracks != null) {
                foreach (var t in tracks) {
                    outList.Add(t);
                    if (_recursive) {
                        outList.AddRange(t.GetResources(_sort, _recursive));
                    }
                }
            }

            return _sort(outList);
        }

        /// <summary>
        /// The JSON is parsed only so resourceVersion can be rewritten. Fields added in later
        /// versions are reset on this object according to loadedVersion.
        /// </summary>
        public override string Upgrade(string _object) {
            JObject jo = JObject.Parse(_object);

            // The checks are independent, so a file older than 1.1 gets all three resets. A 1.2
            // file gets only the eventStubScript reset.
            if (loadedVersion < "1.1") {
                m_eventToFunction = new ResourceDictionary<int, string>();
            }
            if (loadedVersion < "1.2") {
                m_moments = new KeyframeStore<MomentsEventKeyframe>();
            }
            if (loadedVersion < "1.3") {
                m_eventStubScript = null;
            }

            version = new SerialiseVersion(1, 4);
            jo["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(jo, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Returns false, and changes nothing, for this sequence itself, for a resource already
        /// parented here, for anything that is not a GMBaseTrack, and for a track already in the
        /// list.
        /// </summary>
        public bool AddResource(ResourceBase _res) {
            if (_res == this) {
                return false;
            }

            // A track whose parent is already this sequence is rejected before the Contains check.
            if (_res.parent == this) {
                return false;
            }

            GMBaseTrack track = _res as GMBaseTrack;
            if (track == null) {
                return false;
            }

            if (tracks.Contains(track)) {
                return false;
            }

            // A track moved here is taken out of the sequence or track it was in, without being
            // deleted.
            if (track.parent is GMSequence oldSequence) {
                // The two-argument overload with false only unlinks the track from its old
                // sequence.
                oldSequence.RemoveResource(track, false);
            } else {
                (track.parent as IResourceContainer)?.RemoveResource(track);
            }

            track.parent = this;
            // The track is appended at the end of the list, and a single "tracks" change follows
            // both updates.
            tracks.Add(track);
            Throw_Change("tracks");
            return true;
        }

        /// <summary>
        /// Through the IResourceContainer overload, a track removed from a sequence is also
        /// deleted, unlike GMBaseTrack.RemoveResource.
        /// </summary>
        public bool RemoveResource(ResourceBase _res) {
            return RemoveResource(_res, true);
        }

        public bool RemoveResource(ResourceBase _res, bool _delete) {
            if (_res == this) {
                return false;
            }

            // Only a track whose parent is this sequence is removed. A list entry with a different
            // parent is left in place and false is returned.
            if (_res.parent != this) {
                return false;
            }

            GMBaseTrack track = _res as GMBaseTrack;
            if (track == null) {
                return false;
            }

            var removed = tracks.Remove(track);
            if (removed) {
                if (_delete) {
                    // Deleting a GMBaseTrack first deletes its child tracks and events, then runs
                    // the base delete.
                    track.Delete();
                }
                Throw_Change("tracks");
            }
            return removed;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res) {
            // A blank path matches any file. Any other path must equal this sequence's hosted file
            // path, or nothing is found.
            if (!String.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath()) {
                _res = null;
                return false;
            }

            if (_resourceName == name) {
                _res = this;
                return true;
            }

            // The search is depth first, so a match nested inside an earlier track wins over a
            // direct match in a later track. For example, with tracks [A containing X, B named X],
            // a recursive search for "X" returns A's child.
            foreach (var t in tracks) {
                if (_resourceName == t.name) {
                    _res = t;
                    return true;
                }

                if (_recursive && t.GetResource(_resourceName, _resourcePath, _recursive, out _res)) {
                    return true;
                }
            }

            _res = null;
            return false;

        }

        protected override bool Rename(string _newName) {
            // Returns true without calling base.Rename when the sequence is not active, the
            // project is read-only, or its parent is a sprite. A null project counts as not
            // read-only.
            return (!IsActive || project?.isReadOnly==true || parent is GMSprite) || (base.Rename(_newName));
        }

        public override void PostDeserialise(GMProject _project) {
            
            // The base pass runs first. Each track then gets its parent before its own
            // PostDeserialise, because the tracks setter skips reparenting while the sequence is
            // not Active.
            base.PostDeserialise(_project);

            if (tracks != null) {
                foreach (var track in tracks) {
                    track.parent = this;
                    track.PostDeserialise(_project);
                }
            }

            // Older data may lack these stores. They are recreated empty and the sequence is
            // marked dirty.
            if (eventToFunction == null) {
                eventToFunction = new ResourceDictionary<int, string>();
                isDirty = true;
            }

            if (moments == null) {
                moments = new KeyframeStore<MomentsEventKeyframe>();
                isDirty = true;
            }

            // This runs last, after the child tracks have loaded. Each GMBaseTrack pushes its
            // m_refPatchList into its parent's list during its own PostDeserialise, so the tracks'
            // entries are already merged here.
            RemoveBadReferences();
        }

        public override bool NameMustBeUnique() {
            // A sequence linked to a sprite may share its name with other resources. Only an
            // unlinked sequence must have a unique name.
            return mSprite == null;
        }
    }
}
