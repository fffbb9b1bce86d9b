/*
 * Represents a sequence: its top-level tracks, keyframe stores for message and moment events,
 * playback settings, backdrop and origin display settings, and a map from int keys to function
 * names. As an IResourceContainer it adds, removes, lists and finds tracks, and it can move a
 * track in from another container without deleting it. A sequence whose parent is a sprite has no
 * path or directory of its own. Such a sequence also skips renaming, and it omits spriteId when
 * writing. Upgrade resets fields added in later versions and stamps the data as version 1.4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMSequence : ResourceBase, IResourceContainer
    {
        //Serialised data
        #region Serialised Data

        GMSprite mSprite = null;
        /// <summary>
        /// With these defaults, the length of 60 is measured in Frames and playback runs at 60
        /// frames per second.
        /// </summary>
        eSequenceTimeUnits mTimeUnits = eSequenceTimeUnits.Frames;
        eSequencePlayback mPlayback = eSequencePlayback.Loop;
        float mPlaybackSpeed = 60.0f;
        eAnimSpeedType mPlaybackSpeedType = eAnimSpeedType.FramesPerSecond;
        bool mAutoRecord = true;
        float mVolume = 1.0f;                                   
        float mHeadPosition;                                    //not persistent, use to record editor position
        float mLength = 60.0f;
        /// <summary>
        /// Message and moment events are stored as keyframes, not as child resources, so
        /// GetResources and GetResource never return them.
        /// </summary>
        KeyframeStore<MessageEventKeyframe> mEvents = new KeyframeStore<MessageEventKeyframe>();
        KeyframeStore<MomentsEventKeyframe> m_moments = new KeyframeStore<MomentsEventKeyframe>();
        ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        Point mVisibleRange;
        bool mLockOrigin;

        //GM2.3 Display setting
        bool mShowBackdrop = true;
        bool mShowBackdropImage = false;
        string mBackdropImagePath = "";
        float mBackdropImageOpacity = 0.5f;
        /// <summary>
        /// The default backdrop is 1366 by 768; the inspector keeps both sizes at 1 or above.
        /// </summary>
        int mBackdropWidth = 1366;
        int mBackdropHeight = 768;
        float mBackdropXOffset = 0.0f;
        float mBackdropYOffset = 0.0f;
        int mXorigin;
        int mYorigin;

        
        /// <summary>
        /// Maps an int key to a function name string; it is re-created by the constructor, by
        /// Upgrade below version 1.1, and by PostDeserialise when null.
        /// </summary>
        ResourceDictionary<int, string> m_eventToFunction = new ResourceDictionary<int, string>();

        GMScript m_eventStubScript = null;

        #endregion
        
        //Constructors
        #region Constructors
        public GMSequence()
        {
            eventToFunction = new ResourceDictionary<int, string>();
            // Must match the version Upgrade stamps, or newly created and upgraded sequences would
            // carry different version numbers.
            version = new SerialiseVersion(1, 4);
        }
        #endregion
        
        #region Serialiser

        /// <summary>
        /// Only the resourceVersion field of the JSON changes. The version-gated resets act on this
        /// instance's fields, not on the returned text. For example, data loaded at version 1.2
        /// runs only the 1.3 step, which clears m_eventStubScript.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject json = JObject.Parse(_object);
            
            if (loadedVersion < "1.1")
            {
                m_eventToFunction = new ResourceDictionary<int, string>();
            }

            if(loadedVersion < "1.2")
            {
                m_moments = new KeyframeStore<MomentsEventKeyframe>();
            }

            if (loadedVersion < "1.3")
            {
                m_eventStubScript = null;
            }

            // Set before the JSON is written, so resourceVersion reflects the 1.4 value.
            version = new SerialiseVersion(1, 4);
            json["resourceVersion"] = resourceVersion.ToString();


            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }

        #endregion

        //Public Properties Accessors
        #region Public Properties
        
        [DataMember, JsonConverter(typeof(ResourceLinkConverter))]
        public GMSprite spriteId
        {
            get { return GetValue(mSprite); }
            set { UpdateResourceReference(value, ref mSprite); }
        }
        /// <summary>
        /// Follows the Newtonsoft ShouldSerialize naming pattern. spriteId is omitted when it
        /// equals the parent. It is therefore skipped for a sequence owned by sprite S with
        /// spriteId S, and also for a sequence whose parent and spriteId are both null.
        /// </summary>
        public bool ShouldSerializespriteId() { return parent != spriteId; }
        [DataMember, Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 10, AutoExpand = true)]
        public eSequenceTimeUnits timeUnits
        {
            get { return GetValue(mTimeUnits); }
            set { SetValueAndThrowChange(value, ref mTimeUnits); }
        }
        [DataMember]
        public eSequencePlayback playback
        {
            get { return GetValue(mPlayback); }
            set { SetValueAndThrowChange(value, ref mPlayback); }
        }
        [DataMember, Inspectable("Inspector_SpeedFPS", Category = "Inspector_Category_Properties", Order = 20)]
        public float playbackSpeed
        {
            get { return GetValue(mPlaybackSpeed); }
            set { SetValueAndThrowChange(value, ref mPlaybackSpeed); }
        }
        [DataMember]
        public eAnimSpeedType playbackSpeedType
        {
            get { return GetValue(mPlaybackSpeedType); }
            set { SetValueAndThrowChange(value, ref mPlaybackSpeedType); }
        }
        [DataMember]
        public bool autoRecord
        {
            get { return GetValue(mAutoRecord); }
            set { SetValueAndThrowChange(value, ref mAutoRecord); }
        }
        [DataMember]
        public float volume
        {
            get { return GetValue(mVolume); }
            set { SetValueAndThrowChange(value, ref mVolume); }
        }
        [UndoDisable]   //Cannot currently be undone as it will potentially undo a group of SendChanges
        public float headPosition
        {
            get { return GetValue(mHeadPosition); }
            set { SetValueAndThrowChangeNoDirty(value, ref mHeadPosition); }
        }
        /// <summary>
        /// The inspector bounds length at 0 from below; the setter itself does not check the value.
        /// </summary>
        [DataMember, InspectableLowerBound(LocalisedName = "Inspector_LengthFrames", LowerBound = 0, Category = "Inspector_Category_Properties", Order = 30)]
        public float length
        {
            get { return GetValue(mLength); }
            set
            {
                SetValueAndThrowChange(value, ref mLength);
            }
        }
        [DataMember]
        public KeyframeStore<MessageEventKeyframe> events
        {
            get { return GetValue(mEvents); }
            set { SetValueAndThrowChange(value, ref mEvents); }
        }
        [DataMember]
        public KeyframeStore<MomentsEventKeyframe> moments
        {
            get { return GetValue(m_moments); }
            set { SetValueAndThrowChange(value, ref m_moments); }
        }
        [DataMember]
        public ResourceList<GMBaseTrack> 	tracks
        {
            get { return GetValue(mTracks); }
            set
            {
                // Unlike the track setter, this keeps the given order unchanged; parents are
                // linked only while Active, and the change is raised even for null.
                mTracks = value;
                if (value != null && ResourceState.Active == State)
                {
                    foreach (var track in value)
                        track.parent = this;
                }

                Throw_Change("tracks", null, true);
            }
        }
        [DataMember]
        public Point	visibleRange
        {
            get { return GetValue(mVisibleRange); }
            set { SetValueAndThrowChange(value, ref mVisibleRange); }
        }
        [DataMember]
        public bool lockOrigin
        {
            get { return GetValue(mLockOrigin); }
            set { SetValueAndThrowChange(value, ref mLockOrigin); }
        }
        [DataMember, Inspectable("SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40)]
        public bool showBackdrop
        {
            get { return GetValue(mShowBackdrop); }
            set { SetValueAndThrowChange(value, ref mShowBackdrop); }
        }
        [DataMember, Inspectable("Inspector_BackdropImage", Category = "Inspector_Category_CanvasFrame", Order = 90)]
        public bool showBackdropImage
        {
            get { return GetValue(mShowBackdropImage); }
            set { SetValueAndThrowChange(value, ref mShowBackdropImage); }
        }
        [DataMember, Inspectable(CustomLayout = "Inspector_ImageFileBrowser", Category = "Inspector_Category_CanvasFrame", Order = 100)]
        public string backdropImagePath
        {
            get { return GetValue(mBackdropImagePath); }
            set { SetValueAndThrowChange(value, ref mBackdropImagePath); }
        }
        /// <summary>
        /// The inspector limits opacity to the range 0 to 1 in steps of 0.1; values that arrive
        /// through the setter are not clamped.
        /// </summary>
        [DataMember, InspectableRange(LocalisedName = "Inspector_Opacity", MinRange = 0.0f, MaxRange = 1.0f, StepIncrement = 0.1f, Category = "Inspector_Category_CanvasFrame", Order = 110)]
        public float backdropImageOpacity
        {
            get { return GetValue(mBackdropImageOpacity); }
            set { SetValueAndThrowChange(value, ref mBackdropImageOpacity); }
        }
        [DataMember, InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", FieldName = "Inspector_Field_Width", LowerBound = 1, Category = "Inspector_Category_CanvasFrame", AutoExpand = true, Order = 50)]
        public int backdropWidth
        {
            get { return GetValue(mBackdropWidth); }
            set { SetValueAndThrowChange(value, ref mBackdropWidth); }
        }
        [DataMember, InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", FieldName = "Inspector_Field_Height", LowerBound = 1, Category = "Inspector_Category_CanvasFrame", AutoExpand = true, Order = 60)]
        public int backdropHeight
        {
            get { return GetValue(mBackdropHeight); }
            set { SetValueAndThrowChange(value, ref mBackdropHeight); }
        }
        [DataMember, Inspectable("Inspector_Offset", FieldName = "Inspector_Field_X", Category = "Inspector_Category_CanvasFrame", Order = 120)]
        public float backdropXOffset
        {
            get { return GetValue(mBackdropXOffset); }
            set { SetValueAndThrowChange(value, ref mBackdropXOffset); }
        }
        [DataMember, Inspectable("Inspector_Offset", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_CanvasFrame", Order = 130)]
        public float backdropYOffset
        {
            get { return GetValue(mBackdropYOffset); }
            set { SetValueAndThrowChange(value, ref mBackdropYOffset); }
        }
        [DataMember, Inspectable("Inspector_Origin", FieldName = "Inspector_Field_X", Category = "Inspector_Category_CanvasFrame", Order = 70)]
        public int xorigin
        {
            get { return GetValue(mXorigin); }
            set { SetValueAndThrowChange(value, ref mXorigin); }
        }
        [DataMember, Inspectable("Inspector_Origin", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_CanvasFrame", Order = 80)]
        public int yorigin
        {
            get { return GetValue(mYorigin); }
            set { SetValueAndThrowChange(value, ref mYorigin); }
        }
        [DataMember]
        public ResourceDictionary<int, string> eventToFunction
        {
            get { return m_eventToFunction; }
            set { SetValueAndAlwaysThrowChange(value, ref m_eventToFunction); }
        }

        #endregion


        #region IComponentContainer

        /// <summary>
        /// Reports no children while still reporting sub-resources, so callers that want the tracks
        /// use GetResources.
        /// </summary>
        public bool ContainsChildren() { return false; }
        public bool ContainsSubResources() { return true; }

        /// <summary>
        /// A null tracks list yields an empty list, which is still passed through _sort.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> result = new List<ResourceBase>();
            if (tracks != null)
            {
                foreach (GMBaseTrack track in tracks)
                {
                    result.Add(track);

                    if (_recursive == true)
                        result.AddRange(track.GetResources(_sort, _recursive));
                }
            }

            return _sort(result);
        }

        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
                return false;

            // A track already parented here is refused even when it is missing from the list.
            if (_res.parent == this)
                return false;

            var group = _res as GMBaseTrack;
            if (group == null)
                return false;

            if (tracks.Contains(group))		//Already contain them
                return false;

            // A track moved here is taken out of the sequence or track it was in, without being
            // deleted.
            if (group.parent is GMSequence oldSequence)
                oldSequence.RemoveResource(group, false);
            else
                (group.parent as IResourceContainer)?.RemoveResource(group);

            // The parent is switched only after the track has been detached. The sequence branch
            // above passes false because the single-argument RemoveResource on a sequence deletes
            // the track. A GMBaseTrack parent removes it without deleting.
            group.parent = this;
            tracks.Add(group);

            Throw_Change("tracks", null, true);
            return true;
        }

        /// <summary>
        /// Defaults to deleting the removed track; moves between sequences use the two-argument
        /// form with false.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            return RemoveResource(_res, true);
        }

        public bool RemoveResource(ResourceBase _res, bool _delete)
        {
            if (_res == this)
                return false;

            if (_res.parent != this)
                return false;

            var group = _res as GMBaseTrack;
            if (group == null)
                return false;

            var ret = tracks.Remove(group);
            if (ret == true)
            {
                // A track is deleted only when it was actually in the list, and the change is
                // raised after the deletion.
                if (_delete == true)
                    group.Delete();

                Throw_Change("tracks", null, true);
            }

            return ret;
        }

        /// <summary>
        /// Searches the same way as the track version, but there are no event resources at this
        /// level to check.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            foreach (GMBaseTrack track in tracks)
            {
                if (_resourceName == track.name)
                {
                    _res = track;
                    return true;
                }
                else if (_recursive == true)
                {
                    if (track.GetResource(_resourceName, _resourcePath, _recursive, out _res) == true)
                        return true;
                }
            }

            _res = null;
            return false;
        }

        #endregion

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            if (tracks != null)
            {
                List<GMBaseTrack> base_tracks = new List<GMBaseTrack>();
                foreach (GMBaseTrack track in tracks)
                {
                    // Prunes objects whose type is exactly GMBaseTrack, as the track version does.
                    // Unlike the track version, this method does not pass its reference patches on
                    // to a parent.
                    if (track.GetType() == typeof(GMBaseTrack))
                    {
                        base_tracks.Add(track);
                    }
                    else
                    {
                        track.parent = this;
                        track.PostDeserialise(_project);
                    }
                }

                foreach (GMBaseTrack track in base_tracks)
                    tracks.Remove(track);
            }

            if (eventToFunction == null)
            {
                eventToFunction = new ResourceDictionary<int, string>();
                //Mark the sequence as dirty so that it will serialise and (with luck) cause the data structure to be corrected
                isDirty = true;
            }

            if (moments == null)
            {
                moments = new KeyframeStore<MomentsEventKeyframe>();
                //Mark the sequence as dirty so that it will serialise and (with luck) cause the data structure to be corrected
                isDirty = true;
            }

            // Runs after the missing stores are replaced, so reference cleanup sees a complete
            // object.
            RemoveBadReferences();
        }

        /// <summary>
        /// A standalone sequence named "seqIntro" gets "seqIntro.yy". The test compares the exact
        /// type, so a parent whose type derives from GMSprite still gets a path. Only a direct
        /// GMSprite parent yields an empty string.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            if (parent == null)
                return (_name ?? name ?? string.Empty) + ".yy";
            else if (parent.GetType() != typeof(GMSprite))
                return (_name ?? name ?? string.Empty) + ".yy";
            
            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetPath: for the same "seqIntro", this gives FileIO.PathCombine("sequences",
        /// "seqIntro"), and a sprite-owned sequence gets an empty string.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            if (parent == null)
                return FileIO.PathCombine("sequences", _name ?? name ?? string.Empty);
            else if (parent.GetType() != typeof(GMSprite))
                return FileIO.PathCombine("sequences", _name ?? name ?? string.Empty);
                
            return string.Empty;
        }

        /// <summary>
        /// This checks the sprite reference, not the parent, so a sequence with spriteId set does
        /// not need a unique name.
        /// </summary>
        public override bool NameMustBeUnique()
        {
            return mSprite == null;
        }

        protected override bool Rename(string _newName)
        {
            //When this is loaded into the project we will be set to readonly but we will get renamed to whatever was persistent - we can ignore this
            if (IsActive == false || project?.isReadOnly == true)
                return true;

            if (parent is GMSprite)        //This is now an anim end so we should not be able to rename directly
                return true;

            // Only an active sequence that is not owned by a sprite, in a project that is not
            // read-only, reaches the base rename rules.
            return base.Rename(_newName);
        }

        #region Event

        /// <summary>
        /// Written as a link to the script resource; Upgrade clears it for data older than version
        /// 1.3.
        /// </summary>
        [DataMember, JsonConverter(typeof(ResourceLinkConverter))]
        public GMScript eventStubScript
        {
            get { return m_eventStubScript; }
            set
            {
                SetValueAndThrowChange(value, ref m_eventStubScript);
            }
        }

        #endregion
    }
}
