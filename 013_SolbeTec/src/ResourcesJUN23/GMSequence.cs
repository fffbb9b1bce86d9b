/*
 * Holds a sequence resource: playback settings, canvas and backdrop settings for the editor,
 * message and moment keyframes, and a flat list of top-level tracks. It acts as a resource
 * container for those tracks, adding, removing, listing and finding them by name, with each
 * track's subtree reached through its own container methods. A sequence can stand alone, saved as
 * "<name>.yy" under "sequences/<name>", or belong to a GMSprite, in which case it has no path or
 * directory of its own and cannot be renamed. After loading, Upgrade resets fields that older
 * saved versions lack. PostDeserialise then links and initialises the tracks and fills in any
 * missing event map or moments store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;

using GMSCLibrary23;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using SolbeTec.Inspector23;
using ProjectTool.ProjectLink;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMSequence
        :
        ResourceBase,
        IResourceContainer,
        ICanvasSettings
    {
    #region properties

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            get => GetValue(mSprite);
            // Goes through UpdateResourceReference rather than the plain setters used by the value
            // properties.
            set => UpdateResourceReference(value, ref mSprite); 
        }
        /// <summary>
        /// Newtonsoft calls ShouldSerialize&lt;Property&gt;, so spriteId is left out of the JSON
        /// when the sprite is also this sequence's parent.
        /// </summary>
        public bool ShouldSerializespriteId() => parent != spriteId;

        [DataMember]
        [Inspectable("Inspector_TimeUnits", Category = "Inspector_Category_Properties", Order = 10, AutoExpand = true )]
        public eSequenceTimeUnits timeUnits
        {
            get => GetValue(mTimeUnits);
            set => SetValueAndThrowChange(value, ref mTimeUnits); 
        }
        
        [DataMember] 
        public eSequencePlayback playback
        {
            get => GetValue(mPlayback);
            set => SetValueAndThrowChange(value, ref mPlayback); 
        }
        
        [DataMember]
        [Inspectable("Inspector_SpeedFPS", Order = 20, Category = "Inspector_Category_Properties")]
        public float playbackSpeed
        {
            get => GetValue(mPlaybackSpeed);
            set => SetValueAndThrowChange(value, ref mPlaybackSpeed); 
        }
        
        [DataMember] 
        public eAnimSpeedType playbackSpeedType
        {
            get => GetValue(mPlaybackSpeedType);
            set => SetValueAndThrowChange(value, ref mPlaybackSpeedType); 
        }

        [DataMember] 
        public bool autoRecord
        {
            get => GetValue(mAutoRecord);
            set => SetValueAndThrowChange(value, ref mAutoRecord); 
        }

        [DataMember] 
        public float volume
        {
            get => GetValue(mVolume);
            set => SetValueAndThrowChange(value, ref mVolume); 
        }

        /// <summary>
        /// Has no DataMember, so it is not part of the saved data, and it uses the NoDirty setter
        /// variant.
        /// </summary>
        [UndoDisable] 
        public float headPosition
        {
            get => GetValue(mHeadPosition);
            set => SetValueAndThrowChangeNoDirty( value, ref mHeadPosition);
        }

        [DataMember]
        [InspectableLowerBound(LowerBound = 0, LocalisedName = "Inspector_LengthFrames", Category = "Inspector_Category_Properties", Order = 30)]
        public float length
        {
            get => GetValue(mLength);
            set => SetValueAndThrowChange(value, ref mLength); 
        }

        [DataMember] 
        public KeyframeStore<MessageEventKeyframe> events
        {
            get => GetValue(mEvents);
            set => SetValueAndThrowChange(value, ref mEvents); 
        }

        [DataMember] 
        public KeyframeStore<MomentsEventKeyframe> moments
        {
            get => GetValue(m_moments);
            set => SetValueAndThrowChange(value, ref m_moments); 
        }

        /// <summary>
        /// Unlike GMBaseTrack.tracks, this setter keeps the given order. It sets parent links only
        /// when value is non-null and the sequence is Active; during loading PostDeserialise does
        /// that instead.
        /// </summary>
        [DataMember] 
        public ResourceList<GMBaseTrack> tracks
        {
            get => GetValue(mTracks);
            set
            {
                mTracks = value;
                if ((value != null) && (ResourceState.Active == State))
                {
                    foreach (GMBaseTrack track in value)
                    {
                        track.parent = this;
                    }
                }
                Throw_Change("tracks");
            }
        }

    #region canvas Properties

        [DataMember] 
        public Point visibleRange
        {
            get => GetValue(mVisibleRange);
            set => SetValueAndThrowChange(value, ref mVisibleRange); 
        }

        [DataMember] 
        public bool lockOrigin
        {
            get => GetValue(mLockOrigin);
            set => SetValueAndThrowChange(value, ref mLockOrigin); 
        }

        [DataMember]
        [Inspectable(LocalisedName = "SequenceCanvas_BackdropEnabled", Category = "Inspector_Category_CanvasFrame", Order = 40)]
        public bool showBackdrop
        {
            get => GetValue(mShowBackdrop);
            set => SetValueAndThrowChange(value, ref mShowBackdrop); 
        }

        [DataMember]
        [Inspectable(LocalisedName = "Inspector_BackdropImage",
            Category = "Inspector_Category_CanvasFrame",
            Order = 90 )]
        public bool showBackdropImage
        {
            get => GetValue(mShowBackdropImage);
            set => SetValueAndThrowChange(value, ref mShowBackdropImage); 
        }

        [DataMember]
        [Inspectable(  Category = "Inspector_Category_CanvasFrame", Order = 100 , CustomLayout = "Inspector_ImageFileBrowser")]
        public string backdropImagePath
        {
            get => GetValue(mBackdropImagePath);
            set => SetValueAndThrowChange(value, ref mBackdropImagePath); 
        }

        [DataMember]
        [InspectableRange(LocalisedName = "Inspector_Opacity",
            Category = "Inspector_Category_CanvasFrame",
            MinRange = 0f,
            MaxRange = 1f,
            StepIncrement = 0.1f,
            Order = 110)]
        public float backdropImageOpacity
        {
            get => GetValue(mBackdropImageOpacity);
            set => SetValueAndThrowChange(value, ref mBackdropImageOpacity);
        }


        [DataMember]
        [InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", FieldName = "Inspector_Field_Width", LowerBound = 1, Category = "Inspector_Category_CanvasFrame" , AutoExpand = true, Order = 50)]
        public int backdropWidth
        {
            get => GetValue(mBackdropWidth);
            set => SetValueAndThrowChange(value, ref mBackdropWidth); 
        }

        [DataMember]
        [InspectableLowerBound(LocalisedName = "Inspector_BackdropSize", FieldName = "Inspector_Field_Height", LowerBound = 1, Category = "Inspector_Category_CanvasFrame" , AutoExpand = true, Order = 60)]
        public int backdropHeight
        {
            get => GetValue(mBackdropHeight);
            set => SetValueAndThrowChange(value, ref mBackdropHeight); 
        }

        [DataMember]
        [Inspectable(LocalisedName = "Inspector_Offset", FieldName = "Inspector_Field_X", Category = "Inspector_Category_CanvasFrame", Order = 120 )]
        public float backdropXOffset
        {
            get => GetValue(mBackdropXOffset);
            set => SetValueAndThrowChange(value, ref mBackdropXOffset); 
        }

        [DataMember] 
        [Inspectable(LocalisedName = "Inspector_Offset", FieldName = "Inspector_Field_Y", Category = "Inspector_Category_CanvasFrame", Order = 130)]
        public float backdropYOffset
        {
            get => GetValue(mBackdropYOffset);
            set => SetValueAndThrowChange(value, ref mBackdropYOffset); 
        }


        [DataMember]
        [Inspectable(LocalisedName = "Inspector_Origin",
            FieldName = "Inspector_Field_X",
            Category = "Inspector_Category_CanvasFrame",
            Order = 70)]
        public int xorigin
        {
            get => GetValue(mXorigin);
            set => SetValueAndThrowChange(value, ref mXorigin); 
        }

        [DataMember]
        [Inspectable(LocalisedName = "Inspector_Origin",
            FieldName = "Inspector_Field_Y",
            Category = "Inspector_Category_CanvasFrame",
            Order = 80)]
        public int yorigin
        {
            get => GetValue(mYorigin);
            set => SetValueAndThrowChange(value, ref mYorigin); 
        }

        [DataMember]
        public ResourceDictionary<int, string> eventToFunction
        {
            get => m_eventToFunction;
            set => SetValueAndAlwaysThrowChange(value, ref m_eventToFunction);
        }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
        public GMScript eventStubScript
        {
            get => m_eventStubScript;
            set => SetValueAndThrowChange(value, ref m_eventStubScript);
        }
    #endregion

    #endregion

    #region variables
        private GMSprite mSprite;
        private eSequencePlayback mPlayback;
        private eAnimSpeedType mPlaybackSpeedType;
        private float mHeadPosition;
        /// <summary>
        /// Defaults for a new sequence: frames as the time unit, speed 60, length 60, volume 1,
        /// auto-record on, backdrop shown at 1366 by 768 with image opacity 0.5.
        /// </summary>
        private eSequenceTimeUnits mTimeUnits = eSequenceTimeUnits.Frames;
        private float mPlaybackSpeed = 60;
        private bool mAutoRecord = true;
        private float mVolume = 1;
        private float mLength = 60;
        private KeyframeStore<MessageEventKeyframe> mEvents = new KeyframeStore<MessageEventKeyframe>();
        private KeyframeStore<MomentsEventKeyframe> m_moments = new KeyframeStore<MomentsEventKeyframe>();
        private ResourceList<GMBaseTrack> mTracks = new ResourceList<GMBaseTrack>();
        private Point mVisibleRange;
        private bool mLockOrigin;
        private bool mShowBackdrop = true;
        private bool mShowBackdropImage;
        private string mBackdropImagePath = "";
        private float mBackdropImageOpacity = 0.5f;
        private int mBackdropWidth = 1366;
        private int mBackdropHeight = 768;
        private float mBackdropXOffset;
        private float mBackdropYOffset;
        private int mXorigin;
        private int mYorigin;
        private ResourceDictionary<int,string> m_eventToFunction = new ResourceDictionary<int, string>();
        private GMScript m_eventStubScript;

	#endregion

        #region ResourceBase
        /// <summary>
        /// Sets version to 1.4, the same version that Upgrade moves older data to.
        /// </summary>
        public GMSequence()
        {
            eventToFunction = new ResourceDictionary<int, string>();
            version = new SerialiseVersion(1, 4); 
        }

        /// <summary>
        /// A sequence whose parent is exactly a GMSprite returns an empty path; any other sequence
        /// returns the name plus ".yy". _name overrides name. Example: name "seqA" gives "seqA.yy".
        /// The type test is exact, so a subclass of GMSprite does not count here.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            if (parent == null)
            {
                return (_name ?? name ?? string.Empty) + ".yy";
            }
            if (parent.GetType() == typeof(GMSprite))
            {
                return string.Empty;
            }
            return (_name ?? name ?? string.Empty) + ".yy";
        }

        /// <summary>
        /// Same rules as GetPath: a sprite-owned sequence has no directory, and otherwise the
        /// result is FileIO.PathCombine("sequences", name). Example: name "seqA" gives the combined
        /// "sequences" and "seqA" path.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            if (parent == null)
            {
                return  FileIO.PathCombine("sequences", _name ?? name ?? string.Empty);
            }
            if (parent.GetType() == typeof(GMSprite))
            {
                return string.Empty;
            }
            return  FileIO.PathCombine("sequences", _name ?? name ?? string.Empty);
        }


        
        /// <summary>
        /// The name needs to be unique only when no sprite is set.
        /// </summary>
        public override bool NameMustBeUnique() => mSprite == null;

        protected override bool Rename(string _newName)
        {
            if (!IsActive || (project?.isReadOnly ?? false))
            {
                return true;
            }
            if (parent is GMSprite)
            {
                return true;
            }
            return base.Rename(_newName);
        }


        /// <summary>
        /// Checks are cumulative: for example, data loaded as "1.1" resets moments and
        /// eventStubScript but keeps eventToFunction. Only these fields on this object are reset.
        /// The JSON text changes only in resourceVersion, and the returned string is written with
        /// the default serialiser settings.
        /// </summary>
        public override string Upgrade(string _object)
        {
            var json = JObject.Parse(_object);
            if(loadedVersion < "1.1")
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
            version = new SerialiseVersion(1, 4);
            json["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }
        #endregion

        /// <summary>
        /// Always reports no children, even when tracks exist, while still reporting sub-resources.
        /// </summary>
        public bool ContainsChildren() => false;
        public bool ContainsSubResources() => true;
        /// <summary>
        /// Lists only tracks, each followed by its subtree when _recursive is set. Message and
        /// moment keyframes are not resources here, and a null track list gives an empty list
        /// before sorting.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var result = new List<ResourceBase>();
            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    result.Add(track);
                    if (_recursive)
                    {
                        result.AddRange(track.GetResources(_sort, _recursive));
                    }
                }
            }
            return _sort(result);
        }

        /// <summary>
        /// Only tracks are accepted. A track already parented here, a duplicate or any other type
        /// returns false.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this) return false;
            if (_res.parent == this) return false;
            var track = _res as GMBaseTrack;
            if (track == null) return false;
            if (tracks.Contains(track)) return false;

            // A track moved here is taken out of the sequence or track it was in, without being
            // deleted.
            if (track.parent is GMSequence oldSequence) oldSequence.RemoveResource(track, false);
            else (track.parent as IResourceContainer)?.RemoveResource(track);
            track.parent = this;
            tracks.Add(track);
            Throw_Change("tracks");
            return true;
        }

        /// <summary>
        /// Removing through the container interface deletes the track.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            return RemoveResource(_res, true);
        }

        /// <summary>
        /// Only direct tracks are removed. When _delete is false, the track stays alive and its
        /// parent link is left unchanged, which AddResource relies on when it reparents the track
        /// right after this call.
        /// </summary>
        public bool RemoveResource(ResourceBase _res, bool _delete)
        {
            if (_res == this) return false;
            if (_res.parent != this) return false;
            var track = _res as GMBaseTrack;
            if (track == null) return false;
            var result = tracks.Remove(track);
            if (result)
            {
                if (_delete)
                {
                    track.Delete();
                }
                Throw_Change("tracks");
            }
            return result;
        }

        /// <summary>
        /// Works like GMBaseTrack.GetResource: path check first, then this sequence's name, then
        /// each track's name and, if _recursive, that track's subtree in list order. There are no
        /// events to search at this level.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (!(string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == this.GetHostedFilePath()))
            {
                _res = null;
                return false;
            }

            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            foreach (var track in tracks)
            {
                if (_resourceName == track.name)
                {
                    _res = track;
                    return true;
                }
                if(_recursive && track.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                {
                    return true;
                }
            }

            _res = null;
            return false;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            if (tracks != null)
            {
                // Tracks are relinked before their own PostDeserialise so that their patch lists
                // and parent lookups reach this sequence.
                foreach (var track in tracks)
                {
                    track.parent = this;
                    track.PostDeserialise(_project);
                }
            }

            // Old data may lack these members. They are recreated empty and isDirty is set, so the
            // filled-in values can be saved again.
            if (eventToFunction == null)
            {
                eventToFunction = new ResourceDictionary<int, string>();
                isDirty = true;
            }
            if (moments == null)
            {
                moments = new KeyframeStore<MomentsEventKeyframe>();
                isDirty = true;
            }
            // Runs last, after tracks and the filled-in defaults are in place.
            RemoveBadReferences();
        }
    }
}
