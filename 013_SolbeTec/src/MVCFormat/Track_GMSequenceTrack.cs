/*
 * Provides the controller and view for the sequence track model, exposing a hasCanvasElement flag
 * and a keyframe store of GuidKeyframe. Both classes find their model by casting m_pObject. The
 * controller's setters write to the model only while it isn't locked, and its keyframe-track
 * methods forward unchanged to the model. The view offers read-only getters over the same
 * properties.
 */
namespace SolbeTec.MVCFormat
{
  using System;
  using SolbeTec.Core;
  using SolbeTec.Inspector;
  using SolbeTec.MVC;
  using SolbeTec.MVC.Sequences;

  #region --- Controller ---

  [Inspectable("GMSequenceTrack", null, 5900, IsLocalised = false)]
  public class GMSequenceTrack_Controller : SolbeTec.MVCFormat.GMResourceTrack_Controller
  {
    /// <summary>
    /// Null if m_pObject holds another model type; every member below would then throw
    /// NullReferenceException.
    /// </summary>
    private SolbeTec.MVCFormat.GMSequenceTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMSequenceTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMSequenceTrack_Model);
    public new SolbeTec.MVCFormat.GMSequenceTrack_View view => m_pObject.view as SolbeTec.MVCFormat.GMSequenceTrack_View;
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_Controller);
    public SolbeTec.MVCFormat.GMResourceTrack_Controller parent => this;


    /// <summary>
    /// The write is skipped while the model is locked; any further checks happen in the model's own
    /// setter.
    /// </summary>
    [Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 5929, IsLocalised = false)]
    public bool hasCanvasElement { get => objectModel.hasCanvasElement; set { if(!objectModel.locked) objectModel.hasCanvasElement = value; } }



    /// <summary>
    /// The same lock-gated write-through for the GuidKeyframe store.
    /// </summary>
    [Inspectable("keyframes", "Inspector_Tooltip_keyframes", 5939, IsLocalised = false)]
    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes { get => objectModel.keyframes; set { if(!objectModel.locked) objectModel.keyframes = value; } }




    public GMSequenceTrack_Controller(SolbeTec.MVCFormat.GMSequenceTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMSequenceTrack_Controller Clone()
    {
      return (SolbeTec.MVCFormat.GMSequenceTrack_Controller)base.Clone();
    }


    #region --- IKeyframableTrackController Implementation ---

    /// <summary>
    /// Forwards to the model, so which keyframe types count as supported is decided there.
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
      // Forwards the store unchanged; any type check on _store happens in the model.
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
  /// A read-only view over the same two properties, with no setters and no state of its own.
  /// </summary>
  public class GMSequenceTrack_View : SolbeTec.MVCFormat.GMResourceTrack_View
  {
    private SolbeTec.MVCFormat.GMSequenceTrack_Model objectModel => m_pObject as SolbeTec.MVCFormat.GMSequenceTrack_Model;
    internal override Type ModelType => typeof(SolbeTec.MVCFormat.GMSequenceTrack_Model);
    public Type parentType => typeof(SolbeTec.MVCFormat.GMResourceTrack_View);
    public SolbeTec.MVCFormat.GMResourceTrack_View parent => this;


    public bool hasCanvasElement => objectModel.hasCanvasElement;


    public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes => objectModel.keyframes;


    public GMSequenceTrack_View(SolbeTec.MVCFormat.GMSequenceTrack_Model _model) : base(_model)
    {
    }

    public new SolbeTec.MVCFormat.GMSequenceTrack_View Clone()
    {
      return (SolbeTec.MVCFormat.GMSequenceTrack_View)base.Clone();
    }

  }

  #endregion

}
