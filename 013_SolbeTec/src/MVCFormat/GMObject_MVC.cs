/*
 * Exposes a game object's model through two wrappers: a controller that reads and writes its
 * fields and a view that only reads them. Data members read from the model reached through
 * m_pObject, and every controller setter does nothing while that model reports locked. Child
 * collections are stored as model lists. Each getter therefore builds a fresh list of wrappers on
 * every call, and each controller setter rebuilds the model list by looking up every wrapper's id
 * in the model manager. Operations such as event lookup, child retrieval and property overriding
 * are passed straight through to the model with unchanged arguments.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Inspector;
using SolbeTec.MVC;
#pragma warning disable CA1822 // Mark members as static
#pragma warning disable 1591

namespace SolbeTec.MVCFormat
{
#region view / controller

/// <summary>
/// Registers the controller with the inspector under the name GMObject with no tooltip key; each
/// inspectable property below carries its own name and tooltip key.
/// </summary>
[InspectableAttribute("GMObject", null, 3267)]
public class GMObject_Controller : GMResource_Controller
{
    /// <summary>
    /// Uses an as cast, so it yields null rather than throwing when m_pObject is not a
    /// GMObject_Model; every data member and forwarded method below reads through it.
    /// </summary>
    private GMObject_Model objectModel { get { return m_pObject as GMObject_Model; } }
    /// <summary>
    /// Reports GMObject_Model as the model type this controller expects, matching the cast in
    /// objectModel.
    /// </summary>
    internal override Type ModelType
    {
        get { return typeof(GMObject_Model); }
    }
    
    /// <summary>
    /// Reaches the view of the same underlying object, giving null if that object's view is not a
    /// GMObject_View.
    /// </summary>
    public GMObject_View view
    {
        get { return m_pObject.view as GMObject_View; }
    }
    /// <summary>
    /// parentType and parent let callers treat this controller as its base GMResource_Controller;
    /// parent is this same instance, not a separate object.
    /// </summary>
    public Type parentType
    {
        get { return typeof(GMResource_Controller); }
    }
    public GMResource_Controller parent
    {
        get { return this; }
    }
    
    /// <summary>
    /// Like every setter in this class, this one silently leaves the model untouched while it is
    /// locked, so a caller can only tell a skipped write from a done one by reading the value back.
    /// </summary>
    [InspectableAttribute("spriteModelView", "Inspector_Tooltip_spriteModelView", 3296)]
    public GMSprite_View spriteModelView
    {
        get
        {
            return objectModel.spriteModelView;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.spriteModelView = value;
            }
        }
    }
    [InspectableAttribute("solid", "Inspector_Tooltip_solid", 3306)]
    public bool solid
    {
        get
        {
            return objectModel.solid;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.solid = value;
            }
        }
    }
    [InspectableAttribute("visible", "Inspector_Tooltip_visible", 3316)]
    public bool visible
    {
        get
        {
            return objectModel.visible;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.visible = value;
            }
        }
    }
    [InspectableAttribute("maskSpriteView", "Inspector_Tooltip_maskSpriteView", 3326)]
    public GMSprite_View maskSpriteView
    {
        get
        {
            return objectModel.maskSpriteView;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.maskSpriteView = value;
            }
        }
    }
    [InspectableAttribute("persistent", "Inspector_Tooltip_persistent", 3336)]
    public bool persistent
    {
        get
        {
            return objectModel.persistent;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.persistent = value;
            }
        }
    }
    [InspectableAttribute("parentObjectView", "Inspector_Tooltip_parentObjectView", 3346)]
    public GMObject_View parentObjectView
    {
        get
        {
            return objectModel.parentObjectView;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.parentObjectView = value;
            }
        }
    }
    [InspectableAttribute("physicsObject", "Inspector_Tooltip_physicsObject", 3356)]
    public bool physicsObject
    {
        get
        {
            return objectModel.physicsObject;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsObject = value;
            }
        }
    }
    [InspectableAttribute("physicsSensor", "Inspector_Tooltip_physicsSensor", 3366)]
    public bool physicsSensor
    {
        get
        {
            return objectModel.physicsSensor;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsSensor = value;
            }
        }
    }
    /// <summary>
    /// Stored as a plain int; this setter applies no range check before the value reaches the
    /// model.
    /// </summary>
    [InspectableAttribute("physicsShape", "Inspector_Tooltip_physicsShape", 3376)]
    public int physicsShape
    {
        get
        {
            return objectModel.physicsShape;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsShape = value;
            }
        }
    }
    [InspectableAttribute("physicsGroup", "Inspector_Tooltip_physicsGroup", 3386)]
    public int physicsGroup
    {
        get
        {
            return objectModel.physicsGroup;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsGroup = value;
            }
        }
    }
    /// <summary>
    /// Float values pass through unchanged; any limits on density, restitution, damping or friction
    /// are not enforced in this controller.
    /// </summary>
    [InspectableAttribute("physicsDensity", "Inspector_Tooltip_physicsDensity", 3396)]
    public float physicsDensity
    {
        get
        {
            return objectModel.physicsDensity;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsDensity = value;
            }
        }
    }
    [InspectableAttribute("physicsRestitution", "Inspector_Tooltip_physicsRestitution", 3406)]
    public float physicsRestitution
    {
        get
        {
            return objectModel.physicsRestitution;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsRestitution = value;
            }
        }
    }
    [InspectableAttribute("physicsLinearDamping", "Inspector_Tooltip_physicsLinearDamping", 3416)]
    public float physicsLinearDamping
    {
        get
        {
            return objectModel.physicsLinearDamping;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsLinearDamping = value;
            }
        }
    }
    [InspectableAttribute("physicsAngularDamping", "Inspector_Tooltip_physicsAngularDamping", 3426)]
    public float physicsAngularDamping
    {
        get
        {
            return objectModel.physicsAngularDamping;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsAngularDamping = value;
            }
        }
    }
    [InspectableAttribute("physicsFriction", "Inspector_Tooltip_physicsFriction", 3436)]
    public float physicsFriction
    {
        get
        {
            return objectModel.physicsFriction;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsFriction = value;
            }
        }
    }
    [InspectableAttribute("physicsStartAwake", "Inspector_Tooltip_physicsStartAwake", 3446)]
    public bool physicsStartAwake
    {
        get
        {
            return objectModel.physicsStartAwake;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsStartAwake = value;
            }
        }
    }
    [InspectableAttribute("physicsKinematic", "Inspector_Tooltip_physicsKinematic", 3456)]
    public bool physicsKinematic
    {
        get
        {
            return objectModel.physicsKinematic;
        }
        set
        {
            if (!objectModel.locked)
            {
                objectModel.physicsKinematic = value;
            }
        }
    }
    [InspectableAttribute("physicsShapePoints", "Inspector_Tooltip_physicsShapePoints", 3466)]
    public List<GMPoint_Controller> physicsShapePoints
    {
        // Builds a new list on every call, turning each point model into its controller and
        // dropping null entries, so the count can be lower than the model's list. A null model
        // list gives null, not an empty list. Changing the returned list does not change the
        // model; the list has to be assigned back through the setter.
        get
        {
            if (objectModel.physicsShapePoints == null)
            {
                return null;
            }
            List<GMPoint_Controller> controllers = new List<GMPoint_Controller>();
            foreach (GMPoint_Model model in objectModel.physicsShapePoints)
            {
                if (model != null)
                {
                    controllers.Add(model.controller);
                }
            }
            return controllers;
        }
        // Replaces the whole model list rather than editing it. A null value clears the stored
        // list to null rather than to an empty list.
        set
        {
            if (!objectModel.locked)
            {                
                if (value == null)
                {
                    objectModel.physicsShapePoints = null;
                    return;
                }
                // Each controller's id is looked up in the model manager and the lookup result is
                // added in the same order, so three controllers become three model entries. A null
                // element in value throws at controller.id.
                List<GMPoint_Model> models = new List<GMPoint_Model>();
                foreach (GMPoint_Controller controller in value)
                {
                    models.Add(m_pObject.ModelManager.FindObject<GMPoint_Model>(controller.id));
                }
                objectModel.physicsShapePoints = models;
            }
        }
    }
    [InspectableAttribute("eventList", "Inspector_Tooltip_eventList", 3476)]
    public List<GMEvent_Controller> eventList
    {
        // Uses the same copy-on-read pattern as physicsShapePoints, so adding an event to the
        // returned list does not store it in the model.
        get
        {
            if (objectModel.eventList == null)
            {
                return null;
            }
            List<GMEvent_Controller> controllers = new List<GMEvent_Controller>();
            foreach (GMEvent_Model model in objectModel.eventList)
            {
                if (model != null)
                {
                    controllers.Add(model.controller);
                }
            }
            return controllers;
        }
        set
        {
            // Rebuilds the event list from ids in the given order; assigning back a list with one
            // entry removed is how an event is dropped through this property.
            if (!objectModel.locked)
            {                
                if (value == null)
                {
                    objectModel.eventList = null;
                    return;
                }
                List<GMEvent_Model> models = new List<GMEvent_Model>();
                foreach (GMEvent_Controller controller in value)
                {
                    models.Add(m_pObject.ModelManager.FindObject<GMEvent_Model>(controller.id));
                }
                objectModel.eventList = models;
            }
        }
    }
    [InspectableAttribute("properties", "Inspector_Tooltip_properties", 3486)]
    public List<GMObjectProperty_Controller> properties
    {
        // Returns a fresh list of property controllers with null models skipped, or null when the
        // model holds no list.
        get
        {
            if (objectModel.properties == null)
            {
                return null;
            }
            List<GMObjectProperty_Controller> controllers = new List<GMObjectProperty_Controller>();
            foreach (GMObjectProperty_Model model in objectModel.properties)
            {
                if (model != null)
                {
                    controllers.Add(model.controller);
                }
            }
            return controllers;
        }
        set
        {
            // As with the other list setters, the whole list is replaced, so removing one property
            // means assigning back a list without it.
            if (!objectModel.locked)
            {                
                if (value == null)
                {
                    objectModel.properties = null;
                    return;
                }
                List<GMObjectProperty_Model> models = new List<GMObjectProperty_Model>();
                foreach (GMObjectProperty_Controller controller in value)
                {
                    models.Add(m_pObject.ModelManager.FindObject<GMObjectProperty_Model>(controller.id));
                }
                objectModel.properties = models;
            }
        }
    }
    [InspectableAttribute("overriddenProperties", "Inspector_Tooltip_overriddenProperties", 3496)]
    public List<GMOverriddenProperty_Controller> overriddenProperties
    {
        // Maps each overridden-property model to its controller in a new list, skipping null
        // models; edits to the result do not reach the model.
        get
        {
            if (objectModel.overriddenProperties == null)
            {
                return null;
            }
            List<GMOverriddenProperty_Controller> controllers = new List<GMOverriddenProperty_Controller>();
            foreach (GMOverriddenProperty_Model model in objectModel.overriddenProperties)
            {
                if (model != null)
                {
                    controllers.Add(model.controller);
                }
            }
            return controllers;
        }
        set
        {
            // Null clears the overridden list; otherwise ids are resolved to models through the
            // model manager in the given order.
            if (!objectModel.locked)
            {                
                if (value == null)
                {
                    objectModel.overriddenProperties = null;
                    return;
                }
                List<GMOverriddenProperty_Model> models = new List<GMOverriddenProperty_Model>();
                foreach (GMOverriddenProperty_Controller controller in value)
                {
                    models.Add(m_pObject.ModelManager.FindObject<GMOverriddenProperty_Model>(controller.id));
                }
                objectModel.overriddenProperties = models;
            }
        }
    }
    [InspectableAttribute("inheritedProperties", "Inspector_Tooltip_inheritedProperties", 3506)]
    public List<ControllerBase> inheritedProperties
    {
        // Read-only. The result is a shallow copy of the model's list with no null filtering or
        // mapping, because its elements are already ControllerBase objects; replacing entries in
        // the copy leaves the model's list alone.
        get
        {
            if (objectModel.inheritedProperties == null)
            {
                return null;
            }
            return new List<ControllerBase>(objectModel.inheritedProperties);
        }
    }
    
    public GMObject_Controller(GMObject_Model _model)
        : base(_model)
    {
    }
    
    /// <summary>
    /// Casts the base clone back to this type; the cast throws InvalidCastException if the base
    /// returns another type.
    /// </summary>
    public GMObject_Controller Clone()
    {
        return (GMObject_Controller)base.Clone();
    }
    // additional functions
    public void ChildrenUpdated()  { objectModel.ChildrenUpdated(); }
    /// <summary>
    /// These members forward straight to the model with the same arguments and results. AddNewEvent
    /// passes _undoContext through untouched, and FindInheritedEvent hands back the object the
    /// event came from through its out argument.
    /// </summary>
    public List<GMObject_View> RetrieveChildren()  { return objectModel.RetrieveChildren(); }
    public GMEvent_View FindInheritedEvent(GMEvent_Controller _event, out GMObject_View _parentObject)  { return objectModel.FindInheritedEvent(_event, out _parentObject); }
    public GMEvent_Controller FindEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject)  { return objectModel.FindEvent(_eventNum, _subEventNum, _collisionObject); }
    public GMEvent_Controller AddNewEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject, object _undoContext)  { return objectModel.AddNewEvent(_eventNum, _subEventNum, _collisionObject, _undoContext); }
    public void SetDefaultPhysicsShape()  { objectModel.SetDefaultPhysicsShape(); }
    public bool IsPropertyNameUnique(string _name, GMObjectProperty_Controller _except)  { return objectModel.IsPropertyNameUnique(_name, _except); }
    public GMObjectProperty_Controller AddNewProperty()  { return objectModel.AddNewProperty(); }
    public GMOverriddenProperty_Controller OverrideProperty(Guid _propertyId, Guid _objectId)  { return objectModel.OverrideProperty(_propertyId, _objectId); }
}

/// <summary>
/// Read-only counterpart of the controller over the same model. It has the same getters but no
/// setters, and its list getters map each model to its view instead of its controller.
/// </summary>
public class GMObject_View : GMResource_View
{
    private GMObject_Model objectModel { get { return m_pObject as GMObject_Model; } }
    internal override Type ModelType
    {
        get { return typeof(GMObject_Model); }
    }
    public Type parentType
    {
        get { return typeof(GMResource_View); }
    }
    /// <summary>
    /// Same pattern as the controller: parent is this instance typed as its base view.
    /// </summary>
    public GMResource_View parent
    {
        get { return this; }
    }
    
    public GMSprite_View spriteModelView
    {
        get
        {
            return objectModel.spriteModelView;
        }
    }
    public bool solid
    {
        get
        {
            return objectModel.solid;
        }
    }
    public bool visible
    {
        get
        {
            return objectModel.visible;
        }
    }
    public GMSprite_View maskSpriteView
    {
        get
        {
            return objectModel.maskSpriteView;
        }
    }
    public bool persistent
    {
        get
        {
            return objectModel.persistent;
        }
    }
    public GMObject_View parentObjectView
    {
        get
        {
            return objectModel.parentObjectView;
        }
    }
    public bool physicsObject
    {
        get
        {
            return objectModel.physicsObject;
        }
    }
    public bool physicsSensor
    {
        get
        {
            return objectModel.physicsSensor;
        }
    }
    public int physicsShape
    {
        get
        {
            return objectModel.physicsShape;
        }
    }
    public int physicsGroup
    {
        get
        {
            return objectModel.physicsGroup;
        }
    }
    public float physicsDensity
    {
        get
        {
            return objectModel.physicsDensity;
        }
    }
    public float physicsRestitution
    {
        get
        {
            return objectModel.physicsRestitution;
        }
    }
    public float physicsLinearDamping
    {
        get
        {
            return objectModel.physicsLinearDamping;
        }
    }
    public float physicsAngularDamping
    {
        get
        {
            return objectModel.physicsAngularDamping;
        }
    }
    public float physicsFriction
    {
        get
        {
            return objectModel.physicsFriction;
        }
    }
    public bool physicsStartAwake
    {
        get
        {
            return objectModel.physicsStartAwake;
        }
    }
    public bool physicsKinematic
    {
        get
        {
            return objectModel.physicsKinematic;
        }
    }
    public List<GMPoint_View> physicsShapePoints
    {
        get
        {
            // Performs the same null-skipping copy as the controller's getter but collects
            // model.view, so a caller holding only a view gets views back here rather than
            // controllers.
            if (objectModel.physicsShapePoints == null)
            {
                return null;
            }
            List<GMPoint_View> views = new List<GMPoint_View>();
            foreach (GMPoint_Model model in objectModel.physicsShapePoints)
            {
                if (model != null)
                {
                    views.Add(model.view);
                }
            }
            return views;
        }
    }
    public List<GMEvent_View> eventList
    {
        get
        {
            if (objectModel.eventList == null)
            {
                return null;
            }
            List<GMEvent_View> views = new List<GMEvent_View>();
            foreach (GMEvent_Model model in objectModel.eventList)
            {
                if (model != null)
                {
                    views.Add(model.view);
                }
            }
            return views;
        }
    }
    public List<GMObjectProperty_View> properties
    {
        get
        {
            if (objectModel.properties == null)
            {
                return null;
            }
            List<GMObjectProperty_View> views = new List<GMObjectProperty_View>();
            foreach (GMObjectProperty_Model model in objectModel.properties)
            {
                if (model != null)
                {
                    views.Add(model.view);
                }
            }
            return views;
        }
    }
    public List<GMOverriddenProperty_View> overriddenProperties
    {
        get
        {
            if (objectModel.overriddenProperties == null)
            {
                return null;
            }
            List<GMOverriddenProperty_View> views = new List<GMOverriddenProperty_View>();
            foreach (GMOverriddenProperty_Model model in objectModel.overriddenProperties)
            {
                if (model != null)
                {
                    views.Add(model.view);
                }
            }
            return views;
        }
    }
    /// <summary>
    /// Unlike the other view lists, this one hands out the model's own ControllerBase entries in a
    /// shallow copy, so a view caller receives controller objects here.
    /// </summary>
    public List<ControllerBase> inheritedProperties
    {
        get
        {
            if (objectModel.inheritedProperties == null)
            {
                return null;
            }
            return new List<ControllerBase>(objectModel.inheritedProperties);
        }
    }
    
    public GMObject_View(GMObject_Model _model)
        : base(_model)
    {
    }
    
    /// <summary>
    /// Casts the base clone to this type and throws InvalidCastException if the base returns
    /// anything else.
    /// </summary>
    public GMObject_View Clone()
    {
        return (GMObject_View)base.Clone();
    }
    // additional functions
    public List<GMObject_View> RetrieveChildren()  { return objectModel.RetrieveChildren(); }
    /// <summary>
    /// The view exposes the same model operations as the controller apart from ChildrenUpdated.
    /// These include AddNewEvent, AddNewProperty, OverrideProperty and SetDefaultPhysicsShape, so
    /// holding a view does not by itself keep the model unchanged.
    /// </summary>
    public GMEvent_View FindInheritedEvent(GMEvent_Controller _event, out GMObject_View _parentObject)  { return objectModel.FindInheritedEvent(_event, out _parentObject); }
    public GMEvent_Controller FindEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject)  { return objectModel.FindEvent(_eventNum, _subEventNum, _collisionObject); }
    public GMEvent_Controller AddNewEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject, object _undoContext)  { return objectModel.AddNewEvent(_eventNum, _subEventNum, _collisionObject, _undoContext); }
    public void SetDefaultPhysicsShape()  { objectModel.SetDefaultPhysicsShape(); }
    public bool IsPropertyNameUnique(string _name, GMObjectProperty_Controller _except)  { return objectModel.IsPropertyNameUnique(_name, _except); }
    public GMObjectProperty_Controller AddNewProperty()  { return objectModel.AddNewProperty(); }
    public GMOverriddenProperty_Controller OverrideProperty(Guid _propertyId, Guid _objectId)  { return objectModel.OverrideProperty(_propertyId, _objectId); }
}
#endregion
}
