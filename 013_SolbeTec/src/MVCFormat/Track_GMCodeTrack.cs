/*
 * Models a code track in the sequence MVC layer with three classes: a serializable model that owns
 * a keyframe store of CodeKeyframe, a controller that passes inspector edits and keyframe-store
 * calls to that model, and a read-only view. The model creates its controller and view lazily,
 * through CreateAccess, the first time either is read. Keyframe writes go through
 * SetConfigProperty and raise a "keyframes" change event, but only while the model is neither
 * locked nor deleted. Copy builds a new store from the source's store and then calls
 * GMTracks.PostCloneBaseTrack. OverwriteWithModel instead takes the source's store reference and
 * records the change in a caller-supplied list without raising an event.
 */
namespace SolbeTec.MVCFormat
{
  using System;
  using System.Runtime.Serialization;
  using SolbeTec.Core;
  using SolbeTec.Inspector;
  using SolbeTec.MVC;
  using SolbeTec.MVC.Sequences;

  #region --- Model ---

  [DataContract]
  public class GMCodeTrack_Model : SolbeTec.MVCFormat.GMResourceTrack_Model
  {
    /// <summary>
    /// Stamped into m_mvcversion by the two non-copy constructors; the copy constructor leaves the
    /// version to the base constructor.
    /// </summary>
    internal new static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");
    /// <summary>
    /// Hides the base controller property with the concrete type; the first read calls
    /// CreateController, and the as-cast yields null if m_controller holds some other controller
    /// type.
    /// </summary>
    new public SolbeTec.MVCFormat.GMCodeTrack_Controller controller
    {
      get
      {
        if (m_controller == null)
          CreateController();
        return m_controller as SolbeTec.MVCFormat.GMCodeTrack_Controller;
      }
    }

    /// <summary>
    /// Same lazy pattern as controller: CreateView runs only on the first read while m_view is
    /// null.
    /// </summary>
    new public SolbeTec.MVCFormat.GMCodeTrack_View view
    {
      get
      {
        if (m_view == null)
          CreateView();
        return m_view as SolbeTec.MVCFormat.GMCodeTrack_View;
      }
    }

    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_Model);
    /// <summary>
    /// Returns this object typed as the base track model, and parentType names that same base type.
    /// </summary>
    public SolbeTec.MVCFormat.GMResourceTrack_Model parent => this;

    /// <summary>
    /// Backing field for keyframes; the getter passes it to GetConfigProperty together with the
    /// config name and casts the result back to the concrete store type.
    /// </summary>
    private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe> m_keyframes;
    [DataMember]
    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe> keyframes
    {
      get => (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>)GetConfigProperty("keyframes", m_keyframes);
      set
      {
        // A locked or deleted model silently drops the write and raises no event; unlike guarded
        // setters that compare values, any other assignment, even of the same store, raises the
        // change event.
        if (m_locked || m_deleted) return;
        SetConfigProperty("keyframes", value, ref m_keyframes);
        Throw_OnChange("keyframes");
      }
    }

    #region --- Construction ---

    /// <summary>
    /// Starts every new track with an empty store; the assignment goes through the keyframes
    /// setter, so it also passes through SetConfigProperty and raises a change event.
    /// </summary>
    public GMCodeTrack_Model()
    {
      m_modelName = "GMCodeTrack";
      m_mvcversion = LatestMVCVersion;
      keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>();
    }

    /// <summary>
    /// Constructor method with given GUID.
    /// </summary>
    /// <param name="_id">The id of this model</param>
    /// <param name="_pModelManager">The manager that this model belongs to</param>
    public GMCodeTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
    {
      m_modelName = "GMCodeTrack";
      m_mvcversion = LatestMVCVersion;
      keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>();
    }

    /// <summary>
    /// Copy constructor with given GUID.
    /// </summary>
    /// <param name="_id">The id of this model</param>
    /// <param name="_pModelManager">The manager that this model belongs to</param>
    /// <param name="_cloneModel">The model to copy</param>
    public GMCodeTrack_Model(Guid _id, ModelManager _pModelManager, SolbeTec.MVCFormat.GMCodeTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
    {
      // Only the model name is set here; the keyframes and version come from the base copy
      // constructor, which receives _cloneModel.
      m_modelName = "GMCodeTrack";
    }

    #endregion


    /// <summary>
    /// Copies the base configs first and then the keyframes; PostCloneBaseTrack runs last, so it
    /// sees the store that was just assigned.
    /// </summary>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
      // now copy the simple configs
      base.Copy(_copyModel, _sendEvents);
      SolbeTec.MVCFormat.GMCodeTrack_Model _model = _copyModel as SolbeTec.MVCFormat.GMCodeTrack_Model;
      // A source of another model type skips the keyframe step, but PostCloneBaseTrack still runs
      // on the current store.
      if (_model != null)
      {
        // When the != test finds the stores equal, nothing is reassigned and no event is raised.
        if (this.m_keyframes != _model.m_keyframes)
        {
          // Builds a fresh store from the source's store and assigns it through the setter; that
          // applies the locked/deleted guard, and the setter raises its own change event whatever
          // _sendEvents is.
          this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>(_model.m_keyframes);
          if (_sendEvents)
            Throw_OnChange("keyframes");
        }
      }

      // force an update on the track resource
      GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
    }

    /// <summary>
    /// Unlike Copy, this assigns the field directly: there is no lock check, no SetConfigProperty
    /// and no event, and both models end up holding the same store object.
    /// </summary>
    internal override void OverwriteWithModel(ModelBase _copyModel, System.Collections.Generic.List<ModelPropertyChange> _changeList)
    {
      base.OverwriteWithModel(_copyModel, _changeList);

      SolbeTec.MVCFormat.GMCodeTrack_Model _model = _copyModel as SolbeTec.MVCFormat.GMCodeTrack_Model;
      if (_model != null)
      {
        if (this.m_keyframes != _model.m_keyframes)
        {
          this.m_keyframes = _model.m_keyframes;
          // The change is queued for the caller to dispatch rather than fired here.
          _changeList.Add(new ModelPropertyChange(this, "keyframes"));
        }
      }
    }

    /// <summary>
    /// Adds no sub-models of its own and returns the base list unchanged.
    /// </summary>
    public override System.Collections.Generic.List<ModelBase> AllSubMVCModels()
    {
      System.Collections.Generic.List<ModelBase> list = base.AllSubMVCModels();
      return list;
    }

    protected override void CreateController()
    {
      m_controller = CreateAccess(typeof(SolbeTec.MVCFormat.GMCodeTrack_Controller));
    }

    protected override void CreateView()
    {
      m_view = CreateAccess(typeof(SolbeTec.MVCFormat.GMCodeTrack_View));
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
    /// Empty on purpose: this track has no per-method config actions.
    /// </summary>
    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
    }

    #endregion





    #region --- AddSubMVCDeltas ---

    /// <summary>
    /// No nested models, so there are no sub-model deltas to add to _configDeltas.
    /// </summary>
    protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Guid, ConfigDelta>> _configDeltas)
    {

    }

    #endregion





    #region --- MyRegion ---

    public new SolbeTec.MVCFormat.GMCodeTrack_Model Clone()
    {
      // A direct cast, so it throws InvalidCastException if base.Clone returns another type.
      return (SolbeTec.MVCFormat.GMCodeTrack_Model)base.Clone();
    }

    #endregion

    #region --- IKeyframableTrackModel Implementation ---

    public override bool supportsKeyframe(Type _keyframeType)
    {
      // An exact type match: a type derived from CodeKeyframe returns false, as does a null
      // argument.
      return _keyframeType == typeof(SolbeTec.MVC.Sequences.CodeKeyframe);
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore()
    {
      // Reads through the keyframes property, so the GetConfigProperty path applies.
      return keyframes;
    }

    public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore()
    {
      return new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>();
    }

    /// <summary>
    /// The direct cast throws InvalidCastException for a store of any other keyframe type; a valid
    /// store then still meets the setter's locked/deleted guard.
    /// </summary>
    public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store)
    {
      keyframes = (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe>)_store;
    }

    /// <summary>
    /// Code keyframes supply no canvas item, and no dope-sheet key in getDopeSheetKey below.
    /// </summary>
    public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return null;
    }

    public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return null;
    }

    #endregion
  }

  #endregion

  #region --- Controller ---

  [Inspectable("GMCodeTrack", null, 6271, IsLocalised = false)]
  public class GMCodeTrack_Controller : SolbeTec.MVCFormat.GMResourceTrack_Controller
  {
    /// <summary>
    /// Null if m_pObject is not a GMCodeTrack_Model; every member below would then throw
    /// NullReferenceException.
    /// </summary>
    private SolbeTec.MVCFormat.GMCodeTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMCodeTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMCodeTrack_Model);
    public new SolbeTec.MVCFormat.GMCodeTrack_View view => m_pObject.view as SolbeTec.MVCFormat.GMCodeTrack_View;
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_Controller);
    public SolbeTec.MVCFormat.GMResourceTrack_Controller parent => this;




    /// <summary>
    /// The controller checks only locked; the model setter then also rejects writes to a deleted
    /// model.
    /// </summary>
    [Inspectable("keyframes", "Inspector_Tooltip_keyframes", 6300, IsLocalised = false)]
    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe> keyframes { get => objectModel.keyframes; set { if(!objectModel.locked) objectModel.keyframes = value; } }




    public GMCodeTrack_Controller(SolbeTec.MVCFormat.GMCodeTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMCodeTrack_Controller Clone()
    {
      return (SolbeTec.MVCFormat.GMCodeTrack_Controller)base.Clone();
    }


    #region --- IKeyframableTrackController Implementation ---

    /// <summary>
    /// Each keyframe-track method here forwards straight to the model, so the rules live in the
    /// model's overrides.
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

    public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return objectModel.getCanvasItem(canvas, keyframe);
    }

    public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe)
    {
      return objectModel.getDopeSheetKey(dopesheet, keyframe);
    }

    #endregion
  }

  #endregion

  #region --- View ---

  /// <summary>
  /// A read-only view: it exposes the model's keyframes with no setter and adds no state.
  /// </summary>
  public class GMCodeTrack_View : SolbeTec.MVCFormat.GMResourceTrack_View
  {
    private SolbeTec.MVCFormat.GMCodeTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMCodeTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMCodeTrack_Model);
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_View);
    public SolbeTec.MVCFormat.GMResourceTrack_View parent => this;




    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.CodeKeyframe> keyframes => objectModel.keyframes;


    public GMCodeTrack_View(SolbeTec.MVCFormat.GMCodeTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMCodeTrack_View Clone()
    {
      return (SolbeTec.MVCFormat.GMCodeTrack_View)base.Clone();
    }

  }

  #endregion

}
