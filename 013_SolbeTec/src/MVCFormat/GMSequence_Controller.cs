/*
 * Presents a sequence model to the inspector. Each property getter reads the model through
 * objectModel. Each setter writes to the model only while its locked flag is false; otherwise the
 * value is silently dropped. Tracks are the one property that changes shape on the way through:
 * reads turn the model's track list into a list of their controllers, and writes resolve each
 * given controller back to its model by id through the model manager. actualSpeed,
 * supportedResourceFilter and blacklistProperties have no setter, so the inspector can show but
 * not change them here.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
  [Inspectable("GMSequence")]
  public class GMSequence_Controller : GMResource_Controller
  {
    #region Constructors

    public GMSequence_Controller(GMSequence_Model _model) :
      base(_model)
    { }

    #endregion

    #region MVC methods

    /// <summary>
    /// Hides the base Clone to give callers a typed result; the cast throws InvalidCastException if
    /// the base clone is not a GMSequence_Controller.
    /// </summary>
    new public GMSequence_Controller Clone()
    {
      return (GMSequence_Controller)base.Clone();
    }

    #endregion

    #region Model Shortcut

    /// <summary>
    /// The as cast yields null instead of throwing when m_pObject is not a sequence model, so every
    /// member below would then fail with NullReferenceException on first use.
    /// </summary>
    private GMSequence_Model objectModel {
      get { return m_pObject as GMSequence_Model; }
    }

    internal override System.Type ModelType {
      get { return typeof(GMSequence_Model); }
    }

    /// <summary>
    /// Hides the base view with a typed one; returns null when the model's view is not a
    /// GMSequence_View.
    /// </summary>
    public new GMSequence_View view {
      get { return m_pObject.view as GMSequence_View; }
    }

    #endregion

    #region Inheritance

    public System.Type parentType { get { return typeof(GMResource_Controller); } }

    /// <summary>
    /// Returns this object itself typed as the base controller, so base-level members can be
    /// reached without a cast.
    /// </summary>
    public GMResource_Controller parent { get { return this; } }

    #endregion

    #region Inspectable variables

    [Inspectable("blacklistProperties", "Inspector_Tooltip_blacklistProperties")]
    public HashSet<string> blacklistProperties
    {
      get
      {
        return objectModel.blacklistProperties;
      }
    }

    [Inspectable("spriteId", "Inspector_Tooltip_spriteId")]
    public Guid spriteId
    {
      get
      {
        return objectModel.spriteId;
      }
      set
      {
        // Same lock rule as every setter here: a locked model keeps its old value and the caller
        // gets no error.
        if (!objectModel.locked) objectModel.spriteId = value;
      }
    }

    [Inspectable("playback", "Inspector_Tooltip_playback")]
    public eSequencePlayback playback
    {
      get
      {
        return objectModel.playback;
      }
      set
      {
        if (!objectModel.locked) objectModel.playback = value;
      }
    }

    [Inspectable("playbackSpeed", "Inspector_Tooltip_playbackSpeed")]
    public float playbackSpeed
    {
      get
      {
        return objectModel.playbackSpeed;
      }
      set
      {
        if (!objectModel.locked) objectModel.playbackSpeed = value;
      }
    }

    [Inspectable("playbackSpeedType", "Inspector_Tooltip_playbackSpeedType")]
    public eAnimSpeedType playbackSpeedType {
      get
      {
        return objectModel.playbackSpeedType;
      }
      set
      {
        if (!objectModel.locked) objectModel.playbackSpeedType = value;
      }
    }

    [Inspectable("actualSpeed", "Inspector_Tooltip_actualSpeed")]
    public float actualSpeed
    {
      get
      {
        return objectModel.actualSpeed;
      }
    }

    [Inspectable("volume", "Inspector_Tooltip_volume")]
    public float volume
    {
      get
      {
        return objectModel.volume;
      }
      set
      {
        if (!objectModel.locked) objectModel.volume = value;
      }
    }

    [Inspectable("headPosition", "Inspector_Tooltip_headPosition")]
    public float headPosition
    {
      get
      {
        return objectModel.headPosition;
      }
      set
      {
        if (!objectModel.locked) objectModel.headPosition = value;
      }
    }

    [Inspectable("length", "Inspector_Tooltip_length")]
    public float length
    {
      get
      {
        return objectModel.length;
      }
      set
      {
        if (!objectModel.locked) objectModel.length = value;
      }
    }

    [Inspectable("tracks", "Inspector_Tooltip_tracks")]
    public List<GMBaseTrack_Controller> tracks
    {
      get
      {
        // A missing list is passed on as null, not as an empty list, so callers must check for
        // null.
        if (objectModel.tracks == null)
          return null;

        // A fresh list is built on every read, so adding to or removing from it leaves the model's
        // tracks alone; assign it back through the setter to apply changes.
        List<GMBaseTrack_Controller> controllerList = new List<GMBaseTrack_Controller>();

        foreach (GMBaseTrack_Model model in objectModel.tracks)
        {
          // Null entries are skipped, so the result can be shorter than the model list and indexes
          // may not line up: models [A, null, B] give [A's controller, B's controller].
          if (model != null)
            controllerList.Add(model.controller);
        }
        return controllerList;
      }
      set
      {
        if (!objectModel.locked)
        {
          // Assigning null clears the model's list rather than setting it to an empty one.
          if (value == null)
            objectModel.tracks = null;
          else
          {
            List<GMBaseTrack_Model> modelList = new List<GMBaseTrack_Model>();
            // Each element must be non-null, since controller.id is read directly; whatever
            // FindObject returns for that id, including for an id it does not know, is added as
            // is.
            foreach (GMBaseTrack_Controller controller in value)
            {
              modelList.Add(m_pObject.ModelManager.FindObject<GMBaseTrack_Model>(controller.id));
            }
            // The model's list is replaced with the new one in a single assignment, not edited in
            // place.
            objectModel.tracks = modelList;
          }
        }
      }
    }

    [Inspectable("visibleRange", "Inspector_Tooltip_visibleRange")]
    public point visibleRange
    {
      get
      {
        return objectModel.visibleRange;
      }
      set
      {
        if (!objectModel.locked) objectModel.visibleRange = value;
      }
    }

    [Inspectable("lockOrigin", "Inspector_Tooltip_lockOrigin")]
    public bool lockOrigin {
      get
      {
        return objectModel.lockOrigin;
      }
      set
      {
        if (!objectModel.locked) objectModel.lockOrigin = value;
      }
    }

    [Inspectable("showBackdrop", "Inspector_Tooltip_showBackdrop")]
    public bool showBackdrop
    {
      get
      {
        return objectModel.showBackdrop;
      }
      set
      {
        if (!objectModel.locked) objectModel.showBackdrop = value;
      }
    }

    [Inspectable("backdropWidth", "Inspector_Tooltip_backdropWidth")]
    public int backdropWidth
    {
      get
      {
        return objectModel.backdropWidth;
      }
      set
      {
        if (!objectModel.locked) objectModel.backdropWidth = value;
      }
    }


    [Inspectable("backdropHeight", "Inspector_Tooltip_backdropHeight")]
    public int backdropHeight
    {
      get
      {
        return objectModel.backdropHeight;
      }
      set
      {
        if (!objectModel.locked) objectModel.backdropHeight = value;
      }
    }


    [Inspectable("xorigin", "Inspector_Tooltip_xorigin")]
    public int xorigin
    {
      get
      {
        return objectModel.xorigin;
      }
      set
      {
        if (!objectModel.locked) objectModel.xorigin = value;
      }
    }
  

    [Inspectable("yorigin", "Inspector_Tooltip_yorigin")]
    public int yorigin
    {
      get
      {
        return objectModel.yorigin;
      }
      set
      {
        if (!objectModel.locked) objectModel.yorigin = value;
      }
    }

    [Inspectable("supportedResourceFilter", "Inspector_Tooltip_supportedResourceFilter")]
    public eResource supportedResourceFilter
    {
      get
      {
        return objectModel.supportedResourceFilter;
      }
    }

    /// <summary>
    /// Answers by delegating to the model's containsSequence with the same id.
    /// </summary>
    public bool containsSequence(Guid _sequenceId)
    {
      return objectModel.containsSequence(_sequenceId);
    }

    #endregion

  }
}
