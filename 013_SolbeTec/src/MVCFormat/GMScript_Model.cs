using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
  /*********************************/
  /*********************************/
  [DataContract]
  public class GMScript_Model : GMResource_Model
  {
    /// <summary>
    /// Backing values used when no per-configuration value is stored; GetConfigProperty falls back
    /// to them.
    /// </summary>
    private bool m_IsCompatibility = false;
    private bool m_IsDnD = false;

    /// <summary>
    /// Stamped on newly created models only; the clone constructor keeps whatever version the base
    /// copies.
    /// </summary>
    internal static MVCVersion LatestMVCVersion
    {
      get
      {
        return MVCVersion.Parse("1.0");
      }
    }

    /// <summary>
    /// Created lazily on first access, so each model builds at most one controller until the
    /// reference is cleared.
    /// </summary>
    public GMScript_Controller controller
    {
      get
      {
        if(m_controller == null)
        {
          CreateController();
        }
        return m_controller as GMScript_Controller;
      }
    }

    public GMScript_View view
    {
      get
      {
        if(m_view == null)
        {
          CreateView();
        }
        return m_view as GMScript_View;
      }
    }

    public Type parentType { get { return typeof(GMResource_Model); } }
    public GMResource_Model parent { get { return this; } }

    /// <summary>
    /// Reads go through the active configuration, so the value can differ per configuration while
    /// the field holds the default.
    /// </summary>
    [DataMember]
    public bool IsCompatibility
    {
      get
      {
        return (bool)GetConfigProperty("IsCompatibility", m_IsCompatibility);
      }
      set
      {
        // Locked or deleted models ignore writes, and an unchanged value returns early so no
        // change event fires.
        if(m_locked || m_deleted || ComparePropertyValue(value, IsCompatibility))
          return;

        this.SetConfigProperty("IsCompatibility", value, ref m_IsCompatibility);

        // Raised only after the store so listeners read the new value.
        Throw_OnChange(nameof(IsCompatibility));
      }
    }

    [DataMember]
    public bool IsDnD
    {
      get
      {
        return (bool)GetConfigProperty("IsDnD", m_IsDnD);
      }
      set
      {
        if(m_locked || m_deleted || ComparePropertyValue(value, IsDnD))
          return;

        this.SetConfigProperty("IsDnD", value, ref m_IsDnD);

        Throw_OnChange(nameof(IsDnD));
      }
    }

    public GMScript_Model()
      : base()
    {
      m_modelName = "GMScript";
      m_mvcversion = LatestMVCVersion;
      // The default follows the current project's DnD setting, so a project controller must exist
      // before a script model is built.
      IsDnD = ResourceManager.ProjectController.IsDnDProject;
    }

    public GMScript_Model(Guid _id, ModelManager _pModelManager)
      : base(_id, _pModelManager)
    {
      m_modelName = "GMScript";
      m_mvcversion = LatestMVCVersion;
      IsDnD = ResourceManager.ProjectController.IsDnDProject;
    }

    /// <summary>
    /// No IsDnD default here, so the project setting cannot overwrite the flag taken from the clone
    /// source.
    /// </summary>
    public GMScript_Model(Guid _id, ModelManager _pModelManager, GMScript_Model _cloneModel)
      : base(_id, _pModelManager, _cloneModel)
    {
      m_modelName = "GMScript";
    }


    /// <summary>
    /// Copy all properties across to this from the passed in model.
    /// </summary>
    /// <param name="_copyModel">The model to copy the properties from.</param>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
      // Pass this on to the Parent class always.
      base.Copy(_copyModel, _sendEvents);

      // Cast the model to this type.
      GMScript_Model copyModel = _copyModel as GMScript_Model;

      // Make sure its not null before using.
      if(copyModel == null)
      {
        // A model of another type has had its base properties copied but no script flags.
        return;
      }

      // Copy all main values across.
      if(m_IsDnD != copyModel.m_IsDnD)
      {
        // The field is written directly, bypassing the lock check and the configuration store of
        // the IsDnD setter.
        m_IsDnD = copyModel.m_IsDnD;

        // Tell the system this has changed. But if it sending events
        if(_sendEvents == true)
        {
          Throw_OnChange(nameof(IsDnD));
        }
      }

      if(m_IsCompatibility != copyModel.m_IsCompatibility)
      {
        m_IsCompatibility = copyModel.m_IsCompatibility;

        if(_sendEvents == true)
        {
          Throw_OnChange(nameof(IsCompatibility));
        }
      }
    }

    /// <summary>
    /// Changes are recorded in _changeList instead of raised as events, so the caller decides when
    /// to notify.
    /// </summary>
    internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
    {
      // Pass this on to the Parent class always.
      base.OverwriteWithModel(_copyModel, _changeList);

      // Cast the model to this type.
      GMScript_Model copyModel = _copyModel as GMScript_Model;

      // Make sure its not null before using.
      if(copyModel == null)
      {
        return;
      }

      // Copy all main values across.
      if(m_IsDnD != copyModel.m_IsDnD)
      {
        m_IsDnD = copyModel.m_IsDnD;
        _changeList.Add(new ModelPropertyChange(this, nameof(IsDnD)));
      }

      if(m_IsCompatibility != copyModel.m_IsCompatibility)
      {
        m_IsCompatibility = copyModel.m_IsCompatibility;
        _changeList.Add(new ModelPropertyChange(this, nameof(IsCompatibility)));
      }
    }

    /// <summary>
    /// Get all MVC Models that are assigned to this model.
    /// </summary>
    /// <returns></returns>
    public override List<ModelBase> AllSubMVCModels()
    {
      // Create a list to add the results to.
      List<ModelBase> results = base.AllSubMVCModels();

      return results;
    }

    /// <summary>
    /// Create the controller for this model instance.
    /// </summary>
    protected override void CreateController()
    {
      m_controller = CreateAccess(typeof(GMScript_Controller));
    }

    /// <summary>
    /// Create the View for this model instance
    /// </summary>
    protected override void CreateView()
    {
      m_view = CreateAccess(typeof(GMScript_View));
    }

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

    internal override void PushConfig_Collections(string _configName)
    {
      base.PushConfig_Collections(_configName);
    }

    internal override void PopConfig_Collections()
    {
      base.PopConfig_Collections();
    }

    /// <summary>
    /// Empty because this model has no sub-models to forward configuration calls to.
    /// </summary>
    protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
    {
    }

    protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
    {
    }

    /// <summary>
    /// Clone the model. Create an identical copy.
    /// NOTE: This is required to exist per Model, as its a strongly typed implementation.
    /// </summary>
    /// <returns></returns>
    public new GMScript_Model Clone()
    {
      // The cast holds because base.Clone builds the same runtime type.
      return (GMScript_Model)base.Clone();
    }
  }
}
