/*
 * Holds the editable state of a sequence resource: sprite id, playback settings, timeline length
 * and head position, visible range, origin, backdrop size and a list of child track models. Each
 * property getter reads through GetConfigProperty, which may return an override for the active
 * config. Each setter skips the write when the model is locked or deleted, or when the value
 * already matches, and otherwise stores through SetConfigProperty and raises Throw_OnChange. Copy
 * and OverwriteWithModel merge another sequence into this one. The lifecycle overrides (delete,
 * destroy, dispose, register, dirty, config deltas, finalise) first visit each non-null track and
 * then defer to the base class, so the whole track tree follows the sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Serialized as a data contract: only members marked DataMember below are written, so
    /// supportedResourceFilter, actualSpeed and the blacklist are not persisted by this class.
    /// </summary>
    [DataContract]
    public class GMSequence_Model : GMResource_Model
    {
        //Get the latest MVC version for a GMSequence
        internal static MVC.MVCVersion LatestMVCVersion
        {
            // A new version object is parsed on every read, so callers get an equal value but not
            // the same instance.
            get { return MVC.MVCVersion.Parse("1.0"); }
        }

        #region Constructors
        /// <summary>
        /// Fresh sequences are tagged with the current model name and the latest version, so
        /// whatever is saved from them is stamped 1.0.
        /// </summary>
        public GMSequence_Model(): base()
        {
            m_modelName = "GMSequence";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Same tagging as the default constructor, for a model created with a known id inside a
        /// model manager.
        /// </summary>
        public GMSequence_Model(Guid _id, MVC.ModelManager _pModelManager): base(_id, _pModelManager)
        {
            m_modelName = "GMSequence";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Only the model name is assigned here; the version stays whatever the base cloning
        /// constructor leaves in m_mvcversion.
        /// </summary>
        public GMSequence_Model(Guid _id, MVC.ModelManager _pModelManager, GMSequence_Model _cloneModel): base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMSequence";
        }
        #endregion

        #region ModelBase overrides
        /// <summary>
        /// Each scalar field is compared and copied one at a time, so change events name only the
        /// properties that really differed. With _sendEvents false the values still change
        /// silently. The comparisons read the raw fields, not the config-aware getters, so config
        /// overrides are neither compared nor copied here.
        /// </summary>
        public override void Copy(MVC.ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            var copyModel = _copyModel as GMSequence_Model;
            if (copyModel != null)
            {
                if (m_spriteId != copyModel.m_spriteId)
                {
                    m_spriteId = copyModel.m_spriteId;
                    if (_sendEvents)
                        Throw_OnChange("spriteId");
                }
                if (m_playback != copyModel.m_playback)
                {
                    m_playback = copyModel.m_playback;
                    if (_sendEvents)
                        Throw_OnChange("playback");
                }
                if (m_playbackSpeed != copyModel.m_playbackSpeed)
                {
                    m_playbackSpeed = copyModel.m_playbackSpeed;
                    if (_sendEvents)
                        Throw_OnChange("playbackSpeed");
                }
                if (m_playbackSpeedType != copyModel.m_playbackSpeedType)
                {
                    m_playbackSpeedType = copyModel.m_playbackSpeedType;
                    if (_sendEvents)
                        Throw_OnChange("playbackSpeedType");
                }

                if (m_volume != copyModel.m_volume)
                {
                    m_volume = copyModel.m_volume;
                    if (_sendEvents)
                        Throw_OnChange("volume");
                }

                if (m_headPosition != copyModel.m_headPosition)
                {
                    m_headPosition = copyModel.m_headPosition;
                    if (_sendEvents)
                        Throw_OnChange("headPosition");
                }
                if (m_length != copyModel.m_length)
                {
                    m_length = copyModel.m_length;
                    if (_sendEvents)
                        Throw_OnChange("length");
                }
                // The list is copied first and then each entry is replaced by its Clone, so this
                // sequence never shares track instances with the source. A null source list leaves
                // m_tracks null.
                m_tracks = copyModel.m_tracks != null ? new List<GMBaseTrack_Model>(copyModel.m_tracks) : null;
                if (m_tracks != null)
                {
                    // This second copy only supplies the loop bound; the replacements are written
                    // into m_tracks itself.
                    List<GMBaseTrack_Model> trackChildren = new List<GMBaseTrack_Model>(m_tracks);
                    for (int i = 0; i < trackChildren.Count; i++)
                    {
                        /// Track children duplicated should be recursive down the tree
                        m_tracks[i] = m_tracks[i].Clone();
                    }
                }
                // Assigning the property to itself runs the tracks setter, which points every
                // cloned track's parentSequence at this sequence and clears parentTrack. The
                // setter also raises "tracks" on its own and does nothing when the model is locked
                // or deleted.
                tracks = tracks; //INTENTIONAL (using setter)
                if (_sendEvents)
                    Throw_OnChange("tracks");
                if (m_visibleRange != copyModel.m_visibleRange)
                {
                    m_visibleRange = copyModel.m_visibleRange;
                    if (_sendEvents)
                        Throw_OnChange("visibleRange");
                }
                if (m_lockOrigin != copyModel.m_lockOrigin)
                {
                    m_lockOrigin = copyModel.m_lockOrigin;
                    if (_sendEvents)
                        Throw_OnChange("lockOrigin");
                }
                if (m_showBackdrop != copyModel.m_showBackdrop)
                {
                    m_showBackdrop = copyModel.m_showBackdrop;
                    if (_sendEvents)
                        Throw_OnChange("showBackdrop");
                }
                if (m_backdropWidth != copyModel.m_backdropWidth)
                {
                    m_backdropWidth = copyModel.m_backdropWidth;
                    if (_sendEvents)
                        Throw_OnChange("backdropWidth");
                }
                if (m_backdropHeight != copyModel.m_backdropHeight)
                {
                    m_backdropHeight = copyModel.m_backdropHeight;
                    if (_sendEvents)
                        Throw_OnChange("backdropHeight");
                }
                if (m_xorigin != copyModel.m_xorigin)
                {
                    m_xorigin = copyModel.m_xorigin;
                    if (_sendEvents)
                        Throw_OnChange("xorigin");
                }
                if (m_yorigin != copyModel.m_yorigin)
                {
                    m_yorigin = copyModel.m_yorigin;
                    if (_sendEvents)
                        Throw_OnChange("yorigin");
                }
            }
        }
        /// <summary>
        /// Works like Copy, but instead of raising events it appends a ModelPropertyChange for each
        /// field that differed, so the caller can send the batch later.
        /// </summary>
        internal override void OverwriteWithModel(MVC.ModelBase _copyModel, List<MVC.ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            var copyModel = _copyModel as GMSequence_Model;
            if (copyModel != null)
            {
                if (m_spriteId != copyModel.m_spriteId)
                {
                    m_spriteId = copyModel.m_spriteId;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "spriteId"));
                }
                if (m_playback != copyModel.m_playback)
                {
                    m_playback = copyModel.m_playback;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "playback"));
                }
                if (m_playbackSpeed != copyModel.m_playbackSpeed)
                {
                    m_playbackSpeed = copyModel.m_playbackSpeed;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "playbackSpeed"));
                }
                if (m_playbackSpeedType != copyModel.m_playbackSpeedType)
                {
                    m_playbackSpeedType = copyModel.m_playbackSpeedType;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "playbackSpeedType"));
                }

                if (m_volume != copyModel.m_volume)
                {
                    m_volume = copyModel.m_volume;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "volume"));
                }

                if (m_headPosition != copyModel.m_headPosition)
                {
                    m_headPosition = copyModel.m_headPosition;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "headPosition"));
                }
                if (m_length != copyModel.m_length)
                {
                    m_length = copyModel.m_length;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "length"));
                }

                // Tracks are merged by id so existing track objects keep their identity. For
                // example, if this sequence has tracks {A, B} and the source has {B', C} with B'
                // sharing B's id, the result is {B overwritten from B', C}. A is simply dropped
                // from the list, and C is the source's own instance, not a clone.
                if (copyModel.m_tracks == null)
                {
                    m_tracks = null;
                }
                else
                {
                    List<GMBaseTrack_Model> newList = new List<GMBaseTrack_Model>(copyModel.m_tracks.Count);
                    foreach (var newModel in copyModel.m_tracks)
                    {
                        // Linear search through the current tracks for each incoming one, so the
                        // merge costs the product of the two list sizes.
                        GMBaseTrack_Model oldModel = m_tracks != null ? m_tracks.Find((_model) => { return _model.id == newModel.id; }) : null;
                        if (oldModel != null)
                        {
                            oldModel.OverwriteWithModel(newModel, _changeList);
                            newList.Add(oldModel);
                        }
                        else
                        {
                            newList.Add(newModel);
                        }
                    }
                    // Assigned straight to the field, so the setter's parentSequence and
                    // parentTrack updates do not run for the merged list.
                    m_tracks = newList;
                }
                // Recorded even when no track changed, because comparing the lists element by
                // element is not attempted.
                _changeList.Add(new MVC.ModelPropertyChange(this, "tracks")); // tell the property something has changed

                if (m_visibleRange != copyModel.m_visibleRange)
                {
                    m_visibleRange = copyModel.m_visibleRange;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "visibleRange"));
                }
                if (m_lockOrigin != copyModel.m_lockOrigin)
                {
                    m_lockOrigin = copyModel.m_lockOrigin;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "lockOrigin"));
                }
                if (m_showBackdrop != copyModel.m_showBackdrop)
                {
                    m_showBackdrop = copyModel.m_showBackdrop;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "showBackdrop"));
                }
                if (m_backdropWidth != copyModel.m_backdropWidth)
                {
                    m_backdropWidth = copyModel.m_backdropWidth;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "backdropWidth"));
                }
                if (m_backdropHeight != copyModel.m_backdropHeight)
                {
                    m_backdropHeight = copyModel.m_backdropHeight;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "backdropHeight"));
                }
                if (m_xorigin != copyModel.m_xorigin)
                {
                    m_xorigin = copyModel.m_xorigin;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "xorigin"));
                }
                if (m_yorigin != copyModel.m_yorigin)
                {
                    m_yorigin = copyModel.m_yorigin;
                    _changeList.Add(new MVC.ModelPropertyChange(this, "yorigin"));
                }
            }
        }

        /// <summary>
        /// Depth-first and parent before child. For tracks A (holding A1) and B, the base list is
        /// followed by A, A1, B. Null tracks are skipped along with their subtrees.
        /// </summary>
        public override List<MVC.ModelBase> AllSubMVCModels()
        {
            List<MVC.ModelBase> models = base.AllSubMVCModels();

            if (m_tracks != null)
            {
                foreach (var trk in m_tracks)
                {
                    if (trk != null)
                    {
                        models.Add(trk);
                        models.AddRange(trk.AllSubMVCModels());
                    }
                }
            }

            return models;
        }

        /// <summary>
        /// Called lazily from the controller getter the first time it is read.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMSequence_Controller));
        }
        /// <summary>
        /// Called lazily from the view getter the first time it is read.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMSequence_View));
        }

        /// <summary>
        /// Each root track is deleted before the base class clears the sequence's own references.
        /// Deeper tracks are reached only if Delete on a track handles its own children.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            // Delete references
            if (m_tracks != null)
            {
                foreach (var trk in m_tracks)
                {
                    if (trk != null) trk.Delete();
                }
            }


            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            // Destroy references
            if (m_tracks != null)
            {
                // Iterates over a snapshot, so destroying a track may change m_tracks without
                // breaking the enumeration.
                var list = new List<GMBaseTrack_Model>(m_tracks);
                foreach (var trk in list)
                {
                    if (trk != null) trk.Destroy();
                }
            }

            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            // Dispose references
            if (m_tracks != null)
            {
                // A snapshot is used for the same reason as in DestroyMVCObjectReferences.
                var list = new List<GMBaseTrack_Model>(m_tracks);
                foreach (var trk in list)
                {
                    if (trk != null) trk.Dispose();
                }
            }

            base.DisposeMVCObjectReferences();
        }

        /// <summary>
        /// Only the tracks list is checked for per-config list changes; the scalar properties go
        /// through the config property helpers instead.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> result = new List<string>();

            if (ListHasDeltaChanges(tracks, _configName))
            {
                result.Add("tracks");
            }

            return result;
        }

        /// <summary>
        /// Reapplies any stored list changes for the named config to the tracks list before the
        /// base class restores the rest.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            MVC.ConfigDelta delta;
            if (ConfigDeltas.TryGetValue(_configName, out delta))
            {
                delta.RestoreListChanges(tracks, "tracks");
            }

            //Always call base!
            base.PushConfig_Collections(_configName);
        }

        /// <summary>
        /// With an empty stack the method returns early, and base.PopConfig_Collections is not
        /// called either.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            //pop off the delta from the stack
            if (ConfigStack.Count == 0)
                return;

            // Popping and pushing back amounts to a peek: the top delta stays on the stack but
            // receives the tracks list's current changes.
            MVC.ConfigDelta delta = ConfigStack.Pop();
            delta.EnumerateListChanges(tracks, "tracks");
            ConfigStack.Push(delta);

            //Always call base!
            base.PopConfig_Collections();
        }

        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }
        
        /// <summary>
        /// Reads tracks through the config-aware getter, so the tracks of the active config absorb
        /// the deltas. No base call is made here.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, MVC.ConfigDelta>> _configDeltas)
        {
            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    if (track != null) track.AbsorbConfigDeltas(_configDeltas);
                }
            }
        }

        /// <summary>
        /// Stops at the first dirty track, so later tracks are not checked once one is found.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_tracks != null)
            {
                foreach (var track in m_tracks)
                {
                    if (track != null && track.CheckDirty())
                        return true;
                }
            }

            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Passes true as the second argument so each track can pass the flag on down its own
        /// subtree.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_tracks != null)
            {
                foreach (var track in m_tracks)
                {
                    if (track != null) track.SetDirty(_dirty, true);
                }
            }

            base.SetSubMVCDirty(_dirty);
        }

        /// <summary>
        /// Each track is registered with the manager before its own children, so parents are known
        /// before their descendants.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_tracks != null)
            {
                foreach (var track in m_tracks)
                {
                    if (track != null)
                    {
                        ModelManager.RegisterObject(track);
                        track.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }
        /// <summary>
        /// Same order as RegisterSubMVCModels, using ReregisterObject.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_tracks != null)
            {
                foreach (var track in m_tracks)
                {
                    if (track != null)
                    {
                        ModelManager.ReregisterObject(track);
                        track.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }
        /// <summary>
        /// Clears the named config's delta on every non-null track of the active list before
        /// clearing this model's own.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    if (track != null) track.ClearConfigDelta(_config);
                }
            }
            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Tracks are finalised before the sequence itself.
        /// </summary>
        public override void Finalise()
        {
            if (m_tracks != null)
            {
                foreach (var track in m_tracks)
                {
                    if (track != null) track.Finalise();
                }
            }
            base.Finalise();
        }
        #endregion ModelBase overrides

        #region Public
        /// <summary>
        /// Hides the base Clone only to return the derived type; the cast holds as long as the base
        /// creates an instance of the runtime type.
        /// </summary>
        public new GMSequence_Model Clone()
        {
            return (GMSequence_Model)base.Clone();
        }

        /// <summary>
        /// Relays a track's change as a nested property name, for example "name" becomes
        /// "tracks.name".
        /// </summary>
        public void TrackChanged(object sender, string property)
        {
            Throw_OnChange("tracks." + property);
        }

        /// <summary>
        /// The controller is created on first access and then kept in m_controller.
        /// </summary>
        public GMSequence_Controller controller
        {
            get
            {
                if (m_controller == null) CreateController();
                return m_controller as GMSequence_Controller;
            }
        }
        /// <summary>
        /// The view is created on first access in the same way as the controller.
        /// </summary>
        public GMSequence_View view
        {
            get
            {
                if (m_view == null) CreateView();
                return m_view as GMSequence_View;
            }
        }

        /// <summary>
        /// Reports the resource base type as the parent type, while parent returns the sequence
        /// itself.
        /// </summary>
        public Type parentType
        {
            get
            {
                return typeof(GMResource_Model);
            }
        }

        public GMResource_Model parent
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Getters / Setters
        /// <summary>
        /// Static, so one set is shared by every sequence instance. The names listed match
        /// properties declared in this class.
        /// </summary>
        private static HashSet<string> m_blacklistProperties = new HashSet<string>
        {
            "backdropWidth",
            "backdropHeight",
            "showBackdrop",
            "playback",
            "playbackSpeed",
            "playbackSpeedType",
            "volume",
            "lockOrigin",
            "supportedResourceFilter",
        };

        /// <summary>
        /// Hides the base member. Because the backing set is static, the setter replaces it for all
        /// sequences and marks only this model dirty, without raising a change event.
        /// </summary>
        public new HashSet<string> blacklistProperties
        {
            get { return m_blacklistProperties; }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, blacklistProperties))
                    {
                        m_blacklistProperties = value;
                        Dirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pattern shared by the properties below: the getter returns the config override when one
        /// exists, or the field. The setter compares against the getter, so "unchanged" means equal
        /// to the value seen in the current config.
        /// </summary>
        [DataMember]
        public Guid spriteId
        {
            get { return (Guid)GetConfigProperty("spriteId", m_spriteId); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, spriteId))
                    {
                        SetConfigProperty<Guid>("spriteId", value, ref m_spriteId);
                        Throw_OnChange("spriteId");
                    }
                }
            }
        }

        private Guid m_spriteId;

        [DataMember]
        public eSequencePlayback playback
        {
            get { return (eSequencePlayback)(GetConfigProperty("playback", m_playback)); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, playback))
                    {
                        this.SetConfigProperty<eSequencePlayback>("playback", value, ref m_playback);
                        Throw_OnChange("playback");
                    }
                }
            }
        }

        private eSequencePlayback m_playback;

        /// <summary>
        /// Default of 30, read as frames per second or per game frame depending on
        /// playbackSpeedType.
        /// </summary>
        private float m_playbackSpeed = 30.0f;
        [DataMember]
        public float playbackSpeed
        {
            get { return (float)(GetConfigProperty("playbackSpeed", m_playbackSpeed)); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, playbackSpeed))
                    {
                        SetConfigProperty<float>("playbackSpeed", value, ref m_playbackSpeed);
                        Throw_OnChange("playbackSpeed");
                    }
                }
            }
        }
        [DataMember]
        public eAnimSpeedType playbackSpeedType
        {
            get { return (eAnimSpeedType)GetConfigProperty("playbackSpeedType", m_playbackSpeedType); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, playbackSpeedType))
                    {
                        SetConfigProperty<eAnimSpeedType>("playbackSpeedType", value, ref m_playbackSpeedType);
                        Throw_OnChange("playbackSpeedType");
                    }
                }
            }
        }

        eAnimSpeedType m_playbackSpeedType;

        /// <summary>
        /// Converts the stored speed into frames per second. With FramesPerGameFrame, a speed of
        /// 0.5 and 60 game frames per second gives 30. It reads the raw fields, so config overrides
        /// of speed or type are ignored here.
        /// </summary>
        public float actualSpeed
        {
            get
            {
                if (m_playbackSpeedType == eAnimSpeedType.FramesPerGameFrame)
                {
                    return m_playbackSpeed * MVC.ResourceManager.GetGameFramesPerSecond();
                }
                else
                    return m_playbackSpeed;
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, actualSpeed))
                    {
                        // Reverses the getter's conversion: 30 at 60 game frames per second stores
                        // 0.5. Writing through playbackSpeed also raises "playbackSpeed" before
                        // "actualSpeed" is raised.
                        if (m_playbackSpeedType == eAnimSpeedType.FramesPerGameFrame)
                            playbackSpeed = (float)(value / MVC.ResourceManager.GetGameFramesPerSecond());
                        else
                            playbackSpeed = value;
                        Throw_OnChange("actualSpeed");
                    }
                }
            }
        }

        private float m_actualSpeed;

        /// <summary>
        /// Default volume of 1.0.
        /// </summary>
        private float m_volume = 1.0f;
        [DataMember]
        public float volume
        {
            get { return (float)(GetConfigProperty("volume", m_volume)); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, volume))
                    {
                        SetConfigProperty<float>("volume", value, ref m_volume);
                        Throw_OnChange("volume");
                    }
                }
            }
        }

        [DataMember]
        public float headPosition
        {
            get { return (float)GetConfigProperty("headPosition", m_headPosition); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, headPosition))
                    {
                        SetConfigProperty<float>("headPosition", value, ref m_headPosition);
                        Throw_OnChange("headPosition");
                    }
                }
            }
        }

        private float m_headPosition;

        /// <summary>
        /// Default timeline length of 50.
        /// </summary>
        private float m_length = 50f;
        [DataMember]
        public float length
        {
            get { return (float)(GetConfigProperty("length", m_length)); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, length))
                    {
                        SetConfigProperty<float>("length", value, ref m_length);
                        Throw_OnChange("length");
                    }
                }
            }
        }

        private List<GMBaseTrack_Model> m_tracks;
        [DataMember]
        public List<GMBaseTrack_Model> tracks
        {
            get { return (List<GMBaseTrack_Model>)GetConfigProperty("tracks", m_tracks); }
            // Unlike the other setters, there is no equality check, so assigning the same list
            // still re-parents the tracks and raises "tracks". Old tracks lose their
            // parentSequence link before the swap. New tracks become root tracks of this sequence.
            // A null list is accepted and leaves no tracks to update.
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (m_tracks != null)
                    {
                        for (int i = 0; i < m_tracks.Count; i++)
                        {
                            m_tracks[i].parentSequence = null;
                        }
                    }
                    SetConfigProperty<List<GMBaseTrack_Model>>("tracks", value, ref m_tracks);
                    if (m_tracks != null)
                    {
                        for (int i = 0; i < m_tracks.Count; i++)
                        {
                            m_tracks[i].parentSequence = this;
                            m_tracks[i].parentTrack = null;
                        }
                    }
                    Throw_OnChange("tracks");
                }
            }
        }

        /// <summary>
        /// Stored as a point, whose fields are not interpreted in this class.
        /// </summary>
        private point m_visibleRange;
        [DataMember]
        public point visibleRange
        {
            get { return (point)GetConfigProperty("visibleRange", m_visibleRange); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, visibleRange))
                    {
                        SetConfigProperty<point>("visibleRange", value, ref m_visibleRange);
                        Throw_OnChange("visibleRange");
                    }
                }
            }
        }

        private bool m_lockOrigin;
        [DataMember]
        public bool lockOrigin
        {
            get { return (bool)GetConfigProperty("lockOrigin", m_lockOrigin); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, lockOrigin))
                    {
                        SetConfigProperty<bool>("lockOrigin", value, ref m_lockOrigin);
                        Throw_OnChange("lockOrigin");
                    }
                }
            }
        }

        private bool m_showBackdrop = true;
        [DataMember]
        public bool showBackdrop
        {
            get { return (bool)GetConfigProperty("showBackdrop", m_showBackdrop); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, showBackdrop))
                    {
                        SetConfigProperty<bool>("showBackdrop", value, ref m_showBackdrop);
                        Throw_OnChange("showBackdrop");
                    }
                }
            }
        }

        private int m_backdropWidth = 1920;
        [DataMember]
        public int backdropWidth
        {
            get { return (int)GetConfigProperty("backdropWidth", m_backdropWidth); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, backdropWidth))
                    {
                        SetConfigProperty<int>("backdropWidth", value, ref m_backdropWidth);
                        Throw_OnChange("backdropWidth");
                    }
                }
            }
        }
        
        private int m_backdropHeight = 1080;
        [DataMember]
        public int backdropHeight
        {
            get { return (int)GetConfigProperty("backdropHeight", m_backdropHeight); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, backdropHeight))
                    {
                        SetConfigProperty<int>("backdropHeight", value, ref m_backdropHeight);
                        Throw_OnChange("backdropHeight");
                    }
                }
            }
        }

        /// <summary>
        /// Origin coordinates are integers. The lock check comes after the equality check and uses
        /// the raw m_lockOrigin field.
        /// </summary>
        private int m_xorigin;
        [DataMember]
        public int xorigin
        {
            get { return (int)GetConfigProperty("xorigin", m_xorigin); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, xorigin))
                    {
                        //ignore updates if lock origin is set and the sequence has been loaded
                        if (m_lockOrigin && m_loaded) return;

                        SetConfigProperty<int>("xorigin", value, ref m_xorigin);
                        Throw_OnChange("xorigin");
                    }
                }
            }
        }

        private int m_yorigin;
        [DataMember]
        public int yorigin
        {
            get { return (int)GetConfigProperty("yorigin", m_yorigin); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, yorigin))
                    {
                        //ignore updates if lock origin is set and the sequence has been loaded
                        if (m_lockOrigin && m_loaded) return;

                        SetConfigProperty<int>("yorigin", value, ref m_yorigin);
                        Throw_OnChange("yorigin");
                    }
                }
            }
        }

        private MVC.eResource m_supportedResourceFilter;
        public MVC.eResource supportedResourceFilter
        {
            get
            {
                // Returns a fixed mask of resource kinds no matter what was stored, and
                // canAddResource tests against this mask.
                return MVC.eResource.Sprite | MVC.eResource.TileSet | MVC.eResource.Path | MVC.eResource.ParticleSystem | MVC.eResource.Object | MVC.eResource.Room | MVC.eResource.Sound;
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, supportedResourceFilter))
                    {
                        SetConfigProperty<MVC.eResource>("supportedResourceFilter", value, ref m_supportedResourceFilter);
                    }
                }
            }
        }

        #endregion Getters / Setters

        /// <summary>
        /// A sequence cannot be added to itself or to a sequence it already contains, which keeps
        /// nesting free of cycles. Any other resource is then allowed only if its type shares a bit
        /// with the filter mask.
        /// </summary>
        public bool canAddResource(MVC.ControllerBase _res)
        {
            MVC.eResource filter = supportedResourceFilter; // Getter

            MVC.eResource type = MVC.ResourceHelper.GetTypeFromModelName(_res.modelName);
            if (type == MVC.eResource.Sequence)
            {
                // The cast assumes any controller whose model name maps to Sequence is a
                // GMSequence_Controller.
                var sequence = ((GMSequence_Controller)_res);
                if (ReferenceEquals(sequence, this.controller))
                {
                    return false;
                }

                if (sequence.containsSequence(id))
                {
                    return false;
                }
            }

            // A bitwise test: for example, a Sound resource passes because Sound is one of the
            // flags in the mask.
            if ((type & filter) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches through the root tracks, and each track's containsSequence decides how deep to
        /// look. A null track list gives false. The sequence's own id is not compared.
        /// </summary>
        public bool containsSequence(Guid _sequenceId)
        {
            List<GMBaseTrack_Model> children = m_tracks;
            if (children == null)
            {
                return false;
            }
            foreach (GMBaseTrack_Model child in children)
            {
                if (child.containsSequence(_sequenceId))
                {
                    return true;
                }
            }
            return false;
        }

        public GMBaseTrack_Controller getRootTrackByName(string _trackName)
        {
            // The hash is computed once and passed to every comparison. A null name uses -2 in
            // place of a hash.
            int hash = _trackName?.GetHashCode() ?? -2;

            // Only root tracks are searched, and the first one whose name matches wins.
            List<GMBaseTrack_Model> children = m_tracks;
            if (children == null)
            {
                return null;
            }
            foreach (GMBaseTrack_Model child in children)
            {
                if (child.compareName(_trackName, hash))
                {
                    return child.controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order flattening: for [A holding A1, B] it returns A, A1, B. A null input returns
        /// null, but the recursive calls never receive null because they are guarded.
        /// </summary>
        public List<GMBaseTrack_Controller> getFlattenedTracks(List<GMBaseTrack_Controller> _children)
        {
            if (_children == null)
            {
                return null;
            }

            List<GMBaseTrack_Controller> list = new List<GMBaseTrack_Controller>();
            foreach (GMBaseTrack_Controller child in _children)
            {
                list.Add(child);
                List<GMBaseTrack_Controller> grandChildren = child.tracks;
                if (grandChildren != null)
                {
                    list.AddRange(getFlattenedTracks(grandChildren));
                }
            }
            return list;
        }

        /// <summary>
        /// Frames divided by frames per second, in milliseconds: a length of 60 at an actualSpeed
        /// of 30 gives 2000. With an actualSpeed of 0, float division yields infinity or NaN
        /// instead of throwing.
        /// </summary>
        public float getSequenceDurationInMilliseconds()
        {
            return length / actualSpeed * 1000;
        }

        /// <summary>
        /// Length cancels out, leaving 1000 divided by actualSpeed: about 33.3 ms at 30. A length
        /// of 0 gives 0/0, which is NaN.
        /// </summary>
        public float getKeyDurationInMilliseconds()
        {
            return length / actualSpeed * 1000 / length;
        }
    }
}
