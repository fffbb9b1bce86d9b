/*
 * Defines a model for a base options resource that adds no data of its own, plus the controller
 * and view that wrap it. The model sets its name and format version at construction and creates
 * its controller and view lazily on first access. It passes each copy, delete, dispose and
 * config-collection step straight to its base class. It declares config support and treats every
 * property name as configurable; the controller and view answer SupportsConfigs by asking the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;
#pragma warning disable CA1822 // Mark members as static
#pragma warning disable 1591

namespace SolbeTec.MVCFormat
{
[DataContract]
public class GMOptionsBase_Model : GMResource_Model
{

    /// <summary>
    /// Parses the version string on every read, so each access yields a freshly parsed value rather
    /// than a cached one.
    /// </summary>
    internal static MVCVersion LatestMVCVersion
    {
        get { return MVCVersion.Parse("1.0"); }
    }

    /// <summary>
    /// Created on first read through CreateController and kept in m_controller, so later reads
    /// return the stored instance.
    /// </summary>
    public GMOptionsBase_Controller controller
    {
        get
        {
            if (m_controller == null) CreateController();
            return m_controller as GMOptionsBase_Controller;
        }
    }
    /// <summary>
    /// Built on first read through CreateView and then reused from m_view.
    /// </summary>
    public GMOptionsBase_View view
    {
        get
        {
            if (m_view == null) CreateView();
            return m_view as GMOptionsBase_View;
        }
    }
    public Type parentType
    {
        get { return typeof(GMResource_Model); }
    }
    public GMResource_Model parent
    {
        get { return this; }
    }

    public GMOptionsBase_Model()
    {
        m_modelName = "GMOptionsBase";
        m_mvcversion = LatestMVCVersion;
    }

    public GMOptionsBase_Model(Guid _id, ModelManager _pModelManager)
        : base(_id, _pModelManager)
    {
        m_modelName = "GMOptionsBase";
        m_mvcversion = LatestMVCVersion;
    }
    /// <summary>
    /// The clone constructor sets only the name; unlike the other two constructors it does not
    /// assign m_mvcversion here, leaving that to the base constructor that receives _cloneModel.
    /// </summary>
    public GMOptionsBase_Model(Guid _id, ModelManager _pModelManager, GMOptionsBase_Model _cloneModel)
        : base(_id, _pModelManager, _cloneModel)
    {
        m_modelName = "GMOptionsBase";
    }

    /// <summary>
    /// The overrides from here through PopConfig_Collections only call the base, because this model
    /// declares no fields of its own to copy, clear or push.
    /// </summary>
    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
        base.Copy(_copyModel, _sendEvents);
    }
    internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
    {
        base.OverwriteWithModel(_copyModel, _changeList);
    }

    public override List<ModelBase> AllSubMVCModels()
    {
        List<ModelBase> ret = base.AllSubMVCModels();
        return ret;
    }

    protected override void CreateController()
    {
        m_controller = CreateAccess(typeof(GMOptionsBase_Controller));
    }
    protected override void CreateView()
    {
        m_view = CreateAccess(typeof(GMOptionsBase_View));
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
    /// Left empty and, unlike the overrides above, does not call the base implementation.
    /// </summary>
    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
    }

    /// <summary>
    /// Adds nothing to _configDeltas and does not call the base implementation.
    /// </summary>
    protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
    {
    }

    // additional functions
    public GMOptionsBase_Model Clone() { return (GMOptionsBase_Model)base.Clone(); }
    /// <summary>
    /// Returning true here and from IsPropConfigurable, whatever the name, marks this model and
    /// each of its properties as configurable.
    /// </summary>
    internal override bool SupportsConfigs() { return true; }
    protected override bool IsPropConfigurable(string _name) { return true; }
}
#region view / controller

/// <summary>
/// Adds no data properties beyond its base; its one addition, SupportsConfigs, returns the model's
/// answer.
/// </summary>
[Inspectable("GMOptionsBase", null, 195)]
public class GMOptionsBase_Controller : GMResource_Controller
{
    private GMOptionsBase_Model objectModel { get { return m_pObject as GMOptionsBase_Model; } }
    internal override Type ModelType
    {
        get { return typeof(GMOptionsBase_Model); }
    }
    
    public GMOptionsBase_View view
    {
        get { return m_pObject.view as GMOptionsBase_View; }
    }
    public Type parentType
    {
        get { return typeof(GMResource_Controller); }
    }
    public GMResource_Controller parent
    {
        get { return this; }
    }
    
    public GMOptionsBase_Controller(GMOptionsBase_Model _model)
        : base(_model)
    {
    }
    
    public GMOptionsBase_Controller Clone()
    {
        return (GMOptionsBase_Controller)base.Clone();
    }
    // additional functions
    internal override bool SupportsConfigs()  { return objectModel.SupportsConfigs(); }
}

/// <summary>
/// Read-side wrapper that, like the controller, only adds SupportsConfigs, answered by the model.
/// </summary>
public class GMOptionsBase_View : GMResource_View
{
    private GMOptionsBase_Model objectModel { get { return m_pObject as GMOptionsBase_Model; } }
    internal override Type ModelType
    {
        get { return typeof(GMOptionsBase_Model); }
    }
    public Type parentType
    {
        get { return typeof(GMResource_View); }
    }
    public GMResource_View parent
    {
        get { return this; }
    }
    
    public GMOptionsBase_View(GMOptionsBase_Model _model)
        : base(_model)
    {
    }
    
    public GMOptionsBase_View Clone()
    {
        return (GMOptionsBase_View)base.Clone();
    }
    // additional functions
    internal override bool SupportsConfigs()  { return objectModel.SupportsConfigs(); }
}
#endregion
}
