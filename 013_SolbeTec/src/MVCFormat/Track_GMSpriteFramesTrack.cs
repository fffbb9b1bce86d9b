/*
 * Models a sprite-frames track: a serializable model holding a sprite Guid, a keyframe store of
 * SpriteFrameKeyframe and three flags, plus a controller that passes edits and keyframe-store
 * calls to it and a read-only view. The three flag getters return fixed values (true, false,
 * false), while their setters still store into backing fields that Copy and OverwriteWithModel
 * carry across. Both Copy and OverwriteWithModel set the flags and spriteId directly on the
 * fields, whereas Copy assigns keyframes through the guarded setter. findFrameById scans the store
 * and returns the first keyframe whose frame id matches.
 */
namespace SolbeTec.MVCFormat
{
  using System;
  using System.Runtime.Serialization;
  using System.Collections.Generic;
  using SolbeTec.Inspector;
  using SolbeTec.MVC;
  using SolbeTec.Core;
  using System.Reflection;
  using SolbeTec.MVC.Sequences;
  using System.Diagnostics.CodeAnalysis;

  #region --- Model ---

  [DataContract]
  public class GMSpriteFramesTrack_Model : SolbeTec.MVCFormat.GMResourceTrack_Model
  {
    /// <summary>
    /// Stamped into m_mvcversion by the two non-copy constructors; the copy constructor leaves the
    /// version to the base.
    /// </summary>
    internal new static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");
    /// <summary>
    /// The first read calls CreateController; the as-cast yields null if m_controller holds some
    /// other type.
    /// </summary>
    new public SolbeTec.MVCFormat.GMSpriteFramesTrack_Controller controller
    {
      get
      {
        if (m_controller == null)
          CreateController();
        return m_controller as SolbeTec.MVCFormat.GMSpriteFramesTrack_Controller;
      }
    }

    new public SolbeTec.MVCFormat.GMSpriteFramesTrack_View view
    {
      get
      {
        if (m_view == null)
          CreateView();
        return m_view as SolbeTec.MVCFormat.GMSpriteFramesTrack_View;
      }
    }

    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_Model);
    public SolbeTec.MVCFormat.GMResourceTrack_Model parent => this;

    /// <summary>
    /// The getter always returns true whatever m_hasCanvasElement holds. The setter compares
    /// against that getter, so assigning true does nothing, while assigning false stores false and
    /// raises an event even though reads still return true.
    /// </summary>
    [DataMember]
    public override bool hasCanvasElement { get => true; set { if(!m_locked && !m_deleted && !ComparePropertyValue(value, hasCanvasElement)) { SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement); Throw_OnChange("hasCanvasElement"); } } }
    private bool m_hasCanvasElement;

    /// <summary>
    /// The getter is fixed at false, so assigning false is skipped; assigning true stores it in
    /// m_allowChildren and raises an event, but reads stay false.
    /// </summary>
    [DataMember]
    public override bool allowChildren { get => false; set { if(!m_locked && !m_deleted && !ComparePropertyValue(value, allowChildren)) { SetConfigProperty("allowChildren", value, ref m_allowChildren); Throw_OnChange("allowChildren"); } } }
    private bool m_allowChildren;

    /// <summary>
    /// Works like allowChildren: the getter is fixed at false, and only a true assignment reaches
    /// the field and the event.
    /// </summary>
    [DataMember]
    public override bool allowParameters { get => false; set { if(!m_locked && !m_deleted && !ComparePropertyValue(value, allowParameters)) { SetConfigProperty("allowParameters", value, ref m_allowParameters); Throw_OnChange("allowParameters"); } } }
    private bool m_allowParameters;

    

    /// <summary>
    /// Reads through GetConfigProperty; the setter skips locked or deleted models and values equal
    /// to the current one, so a repeated assignment raises no event.
    /// </summary>
    [DataMember]
    public System.Guid spriteId { get => (System.Guid)GetConfigProperty("spriteId", m_spriteId); set { if(!m_locked && !m_deleted && !ComparePropertyValue(value, spriteId)) { SetConfigProperty("spriteId", value, ref m_spriteId); Throw_OnChange("spriteId"); } } }
    private System.Guid m_spriteId;

    

    private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe> m_keyframes;
    [DataMember]
    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe> keyframes
    {
      get => (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>)GetConfigProperty("keyframes", m_keyframes);
      set
      {
        // Unlike spriteId, there is no equality check, so assigning the same store again still
        // raises a change event.
        if (m_locked || m_deleted) return;
        SetConfigProperty("keyframes", value, ref m_keyframes);
        Throw_OnChange("keyframes");
      }
    }

    #region --- Construction ---

    public GMSpriteFramesTrack_Model()
    {
      m_modelName = "GMSpriteFramesTrack";
      m_mvcversion = LatestMVCVersion;
      // Sprite-frames tracks start with reordering turned off, in both non-copy constructors.
      this.allowReorder = false;

      // Goes through the setter, so it also passes through SetConfigProperty and raises a change
      // event.
      keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>();
    }

    /// <summary>
    /// Constructor method with given GUID.
    /// </summary>
    /// <param name="_id">The id of this model</param>
    /// <param name="_pModelManager">The manager that this model belongs to</param>
    public GMSpriteFramesTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
    {
      m_modelName = "GMSpriteFramesTrack";
      m_mvcversion = LatestMVCVersion;
      this.allowReorder = false;

      keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>();
    }

    /// <summary>
    /// Copy constructor with given GUID.
    /// </summary>
    /// <param name="_id">The id of this model</param>
    /// <param name="_pModelManager">The manager that this model belongs to</param>
    /// <param name="_cloneModel">The model to copy</param>
    public GMSpriteFramesTrack_Model(Guid _id, ModelManager _pModelManager, SolbeTec.MVCFormat.GMSpriteFramesTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
    {
      // Only the name is set; all other state, allowReorder included, comes from the base copy
      // constructor.
      m_modelName = "GMSpriteFramesTrack";
    }

    #endregion


    /// <summary>
    /// Copies the base configs first, then this track's fields, and calls PostCloneBaseTrack last
    /// so it sees the final store.
    /// </summary>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
      // now copy the simple configs
      base.Copy(_copyModel, _sendEvents);
      SolbeTec.MVCFormat.GMSpriteFramesTrack_Model _model = _copyModel as SolbeTec.MVCFormat.GMSpriteFramesTrack_Model;
      // For a source of another type, only the base copy and PostCloneBaseTrack take effect.
      if (_model != null)
      {
        // The flags are copied field to field, bypassing the setters, so the locked/deleted guard
        // doesn't apply and the fixed getters are unaffected.
        if (this.m_hasCanvasElement != _model.m_hasCanvasElement)
        {
          this.m_hasCanvasElement = _model.m_hasCanvasElement;
          if (_sendEvents)
            Throw_OnChange("hasCanvasElement");
        }
        if (this.m_allowChildren != _model.m_allowChildren)
        {
          this.m_allowChildren = _model.m_allowChildren;
          if (_sendEvents)
            Throw_OnChange("allowChildren");
        }
        if (this.m_allowParameters != _model.m_allowParameters)
        {
          this.m_allowParameters = _model.m_allowParameters;
          if (_sendEvents)
            Throw_OnChange("allowParameters");
        }
        // spriteId is also written straight to the field, so it skips SetConfigProperty and the
        // lock check that its setter applies.
        if (this.m_spriteId != _model.m_spriteId)
        {
          this.m_spriteId = _model.m_spriteId;
          if (_sendEvents)
            Throw_OnChange("spriteId");
        }
        if (this.m_keyframes != _model.m_keyframes)
        {
          // Only keyframes go through a setter: a fresh store built from the source's, under the
          // locked/deleted guard and with the setter's own event regardless of _sendEvents.
          this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>(_model.m_keyframes);
          if (_sendEvents)
            Throw_OnChange("keyframes");
        }
      }

      // force an update on the track resource
      GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
    }

    /// <summary>
    /// Assigns every field directly and queues a ModelPropertyChange for each one that differs; no
    /// events fire here, and the keyframe store ends up shared with the source.
    /// </summary>
    internal override void OverwriteWithModel(ModelBase _copyModel, System.Collections.Generic.List<ModelPropertyChange> _changeList)
    {
      base.OverwriteWithModel(_copyModel, _changeList);

      SolbeTec.MVCFormat.GMSpriteFramesTrack_Model _model = _copyModel as SolbeTec.MVCFormat.GMSpriteFramesTrack_Model;
      if (_model != null)
      {
        if (this.m_hasCanvasElement != _model.m_hasCanvasElement)
        {
          this.m_hasCanvasElement = _model.m_hasCanvasElement;
          _changeList.Add(new ModelPropertyChange(this, "hasCanvasElement"));
        }
        if (this.m_allowChildren != _model.m_allowChildren)
        {
          this.m_allowChildren = _model.m_allowChildren;
          _changeList.Add(new ModelPropertyChange(this, "allowChildren"));
        }
        if (this.m_allowParameters != _model.m_allowParameters)
        {
          this.m_allowParameters = _model.m_allowParameters;
          _changeList.Add(new ModelPropertyChange(this, "allowParameters"));
        }
        if (this.m_spriteId != _model.m_spriteId)
        {
          this.m_spriteId = _model.m_spriteId;
          _changeList.Add(new ModelPropertyChange(this, "spriteId"));
        }
        if (this.m_keyframes != _model.m_keyframes)
        {
          // A reference assignment, so both models now hold the same store object.
          this.m_keyframes = _model.m_keyframes;
          _changeList.Add(new ModelPropertyChange(this, "keyframes"));
        }
      }
    }

    /// <summary>
    /// Adds no sub-models and returns the base list unchanged.
    /// </summary>
    public override System.Collections.Generic.List<ModelBase> AllSubMVCModels()
    {
      System.Collections.Generic.List<ModelBase> list = base.AllSubMVCModels();
      return list;
    }

    protected override void CreateController()
    {
      m_controller = CreateAccess(typeof(SolbeTec.MVCFormat.GMSpriteFramesTrack_Controller));
    }

    protected override void CreateView()
    {
      m_view = CreateAccess(typeof(SolbeTec.MVCFormat.GMSpriteFramesTrack_View));
    }

    #region --- Functions / Configs ---

    internal override void DeleteMVCObjectReferences()
    {
      base.DeleteMVCObjectReferences();
    }

    internal override void DestroyMVCObjectReferences()
    {
      base.DestroyMVCObjectReferences();
    }

    internal override void DisposeMVCObjectReferences()
    {
      base.DisposeMVCObjectReferences();
    }

    internal override void PushConfig_Collections(String _configName)
    {
      // simpleconfig - no special config actions
      base.PushConfig_Collections(_configName);
    }

    internal override void PopConfig_Collections()
    {
      // simpleconfig - no special config actions
      base.PopConfig_Collections();
    }

    #endregion

    #region --- MVCConfigsFunction ---

    /// <summary>
    /// No per-method config actions for this track.
    /// </summary>
    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
    }

    #endregion





    #region --- AddSubMVCDeltas ---

    /// <summary>
    /// No nested models, so nothing is added to _configDeltas.
    /// </summary>
    protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Guid, ConfigDelta>> _configDeltas)
    {

    }

    #endregion





    #region --- MyRegion ---

    public new SolbeTec.MVCFormat.GMSpriteFramesTrack_Model Clone()
    {
      // A direct cast, so it throws InvalidCastException if base.Clone returns another type.
      return (SolbeTec.MVCFormat.GMSpriteFramesTrack_Model)base.Clone();
    }

    #endregion

    #region --- IKeyframableTrackModel Implementation ---

    public override bool supportsKeyframe(Type _keyframeType)
    {
      // An exact type match: a subclass of SpriteFrameKeyframe, or null, returns false.
      return _keyframeType == typeof(SolbeTec.MVC.Sequences.SpriteFrameKeyframe);
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore()
    {
      return keyframes;
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore()
    {
      return new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>();
    }

    public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store)
    {
      // The direct cast throws InvalidCastException for a store of another keyframe type; the
      // setter's locked/deleted guard then applies.
      keyframes = (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe>)_store;
    }

    #endregion



    /// <summary>
    /// A linear scan in store order that compares each keyframe's GetValue(0).FrameId with _id.
    /// With duplicates, the earliest keyframe wins; for example, two keyframes both carrying the id
    /// G return the first. Returns null when nothing matches.
    /// </summary>
    public Keyframe<SpriteFrameKeyframe> findFrameById( Guid _id) {
			KeyframeStore<SpriteFrameKeyframe> frameKeyframes = keyframes;
			// A null Keyframes collection returns null instead of throwing; an empty one falls
			// through the loop to the same null.
			if (frameKeyframes.Keyframes == null) return null;
			foreach (Keyframe<SpriteFrameKeyframe> frameKf in frameKeyframes.Keyframes) {
				if (frameKf.GetValue(0).FrameId== _id) {
					return frameKf;
				}
			}
			return null;
		}

    public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      // Sprite-frame keyframes supply no canvas item, and no dope-sheet key in getDopeSheetKey
      // below.
      return null;
    }

    public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return null;
    }
  }

  #endregion

  #region --- Controller ---

  [Inspectable("GMSpriteFramesTrack", null, 6744, IsLocalised = false)]
  public class GMSpriteFramesTrack_Controller : SolbeTec.MVCFormat.GMResourceTrack_Controller
  {
    /// <summary>
    /// Null if m_pObject holds another model type; every member below would then throw
    /// NullReferenceException.
    /// </summary>
    private SolbeTec.MVCFormat.GMSpriteFramesTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMSpriteFramesTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMSpriteFramesTrack_Model);
    public new SolbeTec.MVCFormat.GMSpriteFramesTrack_View view => m_pObject.view as SolbeTec.MVCFormat.GMSpriteFramesTrack_View;
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_Controller);
    public SolbeTec.MVCFormat.GMResourceTrack_Controller parent => this;







    /// <summary>
    /// Passing true through here reaches the model setter but is dropped there, because the model's
    /// getter already returns true.
    /// </summary>
    [Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 6773, IsLocalised = false)]
    public bool hasCanvasElement { get => objectModel.hasCanvasElement; set { if(!objectModel.locked) objectModel.hasCanvasElement = value; } }

    

    [Inspectable("allowChildren", "Inspector_Tooltip_allowChildren", 6783, IsLocalised = false)]
    public bool allowChildren { get => objectModel.allowChildren; set { if(!objectModel.locked) objectModel.allowChildren = value; } }

    

    [Inspectable("allowParameters", "Inspector_Tooltip_allowParameters", 6793, IsLocalised = false)]
    public bool allowParameters { get => objectModel.allowParameters; set { if(!objectModel.locked) objectModel.allowParameters = value; } }

    

    /// <summary>
    /// The controller checks only locked; the model setter also rejects deleted models and
    /// unchanged values.
    /// </summary>
    [Inspectable("spriteId", "Inspector_Tooltip_spriteId", 6803, IsLocalised = false)]
    public System.Guid spriteId { get => objectModel.spriteId; set { if(!objectModel.locked) objectModel.spriteId = value; } }

    

    [Inspectable("keyframes", "Inspector_Tooltip_keyframes", 6813, IsLocalised = false)]
    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe> keyframes { get => objectModel.keyframes; set { if(!objectModel.locked) objectModel.keyframes = value; } }




    public GMSpriteFramesTrack_Controller(SolbeTec.MVCFormat.GMSpriteFramesTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMSpriteFramesTrack_Controller Clone()
    {
      return (SolbeTec.MVCFormat.GMSpriteFramesTrack_Controller)base.Clone();
    }


    #region --- IKeyframableTrackController Implementation ---

    /// <summary>
    /// The keyframe-track methods forward to the model, so the exact-type rule and cast behaviour
    /// come from its overrides.
    /// </summary>
    public override bool supportsKeyframe(Type _keyframeType)
    {
      return objectModel.supportsKeyframe(_keyframeType);
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore()
    {
      return objectModel.getKeyframeStore();
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore()
    {
      return objectModel.createEmptyKeyframeStore();
    }

    public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store)
    {
      objectModel.setKeyframeStore(_store);
    }

    #endregion



    /// <summary>
    /// Forwards to the model's linear search, with the same null result when no frame matches.
    /// </summary>
    public SolbeTec.MVC.Sequences.Keyframe<SolbeTec.MVC.Sequences.SpriteFrameKeyframe> findFrameById(Guid _id) {
      return objectModel.findFrameById(_id);
    }

    public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return objectModel.getCanvasItem(canvas, keyframe);
    }

    public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return objectModel.getDopeSheetKey(dopesheet, keyframe);
    }
  }

  #endregion

  #region --- View ---

  /// <summary>
  /// A read-only view: the flag getters show the model's fixed values, not the stored backing
  /// fields.
  /// </summary>
  public class GMSpriteFramesTrack_View : SolbeTec.MVCFormat.GMResourceTrack_View
  {
    private SolbeTec.MVCFormat.GMSpriteFramesTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMSpriteFramesTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMSpriteFramesTrack_Model);
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_View);
    public SolbeTec.MVCFormat.GMResourceTrack_View parent => this;


    public bool hasCanvasElement => objectModel.hasCanvasElement;

    public bool allowChildren => objectModel.allowChildren;

    public bool allowParameters => objectModel.allowParameters;

    public System.Guid spriteId => objectModel.spriteId;

    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.SpriteFrameKeyframe> keyframes => objectModel.keyframes;


    public GMSpriteFramesTrack_View(SolbeTec.MVCFormat.GMSpriteFramesTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMSpriteFramesTrack_View Clone()
    {
      return (SolbeTec.MVCFormat.GMSpriteFramesTrack_View)base.Clone();
    }

  }

  #endregion

}
