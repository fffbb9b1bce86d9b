/*
 * Extends the point model with a speed value and pairs it with a controller that can set it and a
 * view that can only read it. Ordinary reads and writes of speed go through the config property
 * helpers. Copy and OverwriteWithModel move the stored field directly and report a change either
 * as an event or as an entry in a change list. The model creates its controller and view lazily on
 * first access.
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
public class GMPathPoint_Model : GMPoint_Model
{
    /// <summary>
    /// Backing field for speed; Copy and OverwriteWithModel read and write it directly, bypassing
    /// the config helpers the property uses.
    /// </summary>
    private float m_speed;

    internal static MVCVersion LatestMVCVersion
    {
        get { return MVCVersion.Parse("1.0"); }
    }

    public GMPathPoint_Controller controller
    {
        get
        {
            if (m_controller == null) CreateController();
            return m_controller as GMPathPoint_Controller;
        }
    }
    public GMPathPoint_View view
    {
        get
        {
            if (m_view == null) CreateView();
            return m_view as GMPathPoint_View;
        }
    }
    public Type parentType
    {
        get { return typeof(GMPoint_Model); }
    }
    public GMPoint_Model parent
    {
        get { return this; }
    }
    [DataMember]
    public float speed
    {
        // Passes the name and the field's value to GetConfigProperty and unboxes the result to
        // float, so whatever that call returns must be a boxed float.
        get { return (float)GetConfigProperty("speed", m_speed); }
        set
        {
            // Skips the write when the model is locked or deleted, or when ComparePropertyValue
            // finds the new value equal to what the getter returns now. Only a real change reaches
            // SetConfigProperty and raises the change event, so setting 3 twice in a row raises
            // one event.
            if (!m_locked && !m_deleted && !ComparePropertyValue(value, speed))
            {
                SetConfigProperty("speed", value, ref m_speed);
                Throw_OnChange("speed");
            }
        }
    }
    
    public GMPathPoint_Model()
    {
        m_modelName = "GMPathPoint";
        m_mvcversion = LatestMVCVersion;
    }

    public GMPathPoint_Model(Guid _id, ModelManager _pModelManager)
        : base(_id, _pModelManager)
    {
        m_modelName = "GMPathPoint";
        m_mvcversion = LatestMVCVersion;
    }
    /// <summary>
    /// Sets only the name; m_mvcversion is not assigned in this constructor.
    /// </summary>
    public GMPathPoint_Model(Guid _id, ModelManager _pModelManager, GMPathPoint_Model _cloneModel)
        : base(_id, _pModelManager, _cloneModel)
    {
        m_modelName = "GMPathPoint";
    }

    public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
    {
        // Copies the base point data first, then speed; if the source is not a path point, only
        // the base part is copied. Example: own speed 2 and source 5 make speed 5 and raise a
        // change event when _sendEvents is true, while equal speeds change nothing. Because != is
        // used, a NaN speed counts as different on every copy.
        base.Copy(_copyModel, _sendEvents);
        GMPathPoint_Model model = _copyModel as GMPathPoint_Model;
        if (model != null)
        {
            if (m_speed != model.m_speed)
            {
                m_speed = model.m_speed;
                if (_sendEvents) Throw_OnChange("speed");
            }
        }
    }
    internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
    {
        // Performs the same transfer as Copy but records the change in _changeList instead of
        // raising an event, so _changeList must not be null whenever the speeds differ.
        base.OverwriteWithModel(_copyModel, _changeList);
        GMPathPoint_Model model = _copyModel as GMPathPoint_Model;
        if (model != null)
        {
            if (m_speed != model.m_speed)
            {
                m_speed = model.m_speed;
                _changeList.Add(new ModelPropertyChange(this, "speed"));
            }
        }
    }

    public override List<ModelBase> AllSubMVCModels()
    {
        List<ModelBase> ret = base.AllSubMVCModels();
        return ret;
    }

    protected override void CreateController()
    {
        m_controller = CreateAccess(typeof(GMPathPoint_Controller));
    }
    protected override void CreateView()
    {
        m_view = CreateAccess(typeof(GMPathPoint_View));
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
    /// Empty and does not call the base implementation.
    /// </summary>
    protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
    {
    }

    protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
    {
    }

    // additional functions
    public GMPathPoint_Model Clone() { return (GMPathPoint_Model)base.Clone(); }
}
#region view / controller

[Inspectable("GMPathPoint", null, 211)]
public class GMPathPoint_Controller : GMPoint_Controller
{
    private GMPathPoint_Model objectModel { get { return m_pObject as GMPathPoint_Model; } }
    internal override Type ModelType
    {
        get { return typeof(GMPathPoint_Model); }
    }
    
    public GMPathPoint_View view
    {
        get { return m_pObject.view as GMPathPoint_View; }
    }
    public Type parentType
    {
        get { return typeof(GMPoint_Controller); }
    }
    public GMPoint_Controller parent
    {
        get { return this; }
    }
    
    [InspectableAttribute("speed", "Inspector_Tooltip_speed", 240)]
    public float speed
    {
        get
        {
            return objectModel.speed;
        }
        // The controller checks locked before assigning, and the model setter then checks locked
        // again along with deleted and equality, so a write to a deleted model is also ignored.
        set
        {
            if (!objectModel.locked)
            {
                objectModel.speed = value;
            }
        }
    }
    
    public GMPathPoint_Controller(GMPathPoint_Model _model)
        : base(_model)
    {
    }
    
    public GMPathPoint_Controller Clone()
    {
        return (GMPathPoint_Controller)base.Clone();
    }
}

public class GMPathPoint_View : GMPoint_View
{
    private GMPathPoint_Model objectModel { get { return m_pObject as GMPathPoint_Model; } }
    internal override Type ModelType
    {
        get { return typeof(GMPathPoint_Model); }
    }
    public Type parentType
    {
        get { return typeof(GMPoint_View); }
    }
    public GMPoint_View parent
    {
        get { return this; }
    }
    
    /// <summary>
    /// Returns the value the model getter computes through GetConfigProperty; the view offers no
    /// way to set it.
    /// </summary>
    public float speed
    {
        get
        {
            return objectModel.speed;
        }
    }
    
    public GMPathPoint_View(GMPathPoint_Model _model)
        : base(_model)
    {
    }
    
    public GMPathPoint_View Clone()
    {
        return (GMPathPoint_View)base.Clone();
    }
}
#endregion
}
