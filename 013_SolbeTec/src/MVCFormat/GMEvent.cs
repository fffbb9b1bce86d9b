/*
 * Defines the model, controller and view for one event entry. The model stores an owner id, a
 * collision object id, a DnD flag, two integers and a live link to a GMObject_View. Scalar
 * properties read through GetConfigProperty and write through SetConfigProperty behind a locked,
 * deleted and unchanged-value guard, then raise OnChange. Only the collision id is serialized:
 * Finalise resolves it back to a view. The model then listens to that view, relays its changes
 * with a prefix, and when the view is deleted removes itself from the owner's event list and
 * deletes itself. Copy and OverwriteWithModel move backing fields across, reporting through events
 * or a change list, while the controller wraps lock-checked setters and the view exposes getters
 * only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMEvent_Model : ModelBase
    {
        /// <summary>
        /// Public serialized field holding the id of the owning object. DeleteScript and
        /// CollisionObjectDeleted look that object up by this id in the ModelManager.
        /// </summary>
        [DataMember]
        public Guid m_owner;

        /// <summary>
        /// Guid.Empty stands for no collision object. The collisionObjectView setter writes
        /// Guid.Empty here when given null.
        /// </summary>
        private Guid m_collisionObjectId = Guid.Empty;
        private bool m_IsDnD;
        private int m_enumb;
        private int m_eventtype;
        
        /// <summary>
        /// Not a DataMember, so a DataContract serializer leaves it out. Only m_collisionObjectId
        /// is stored, and Finalise rebuilds this link from it.
        /// </summary>
        private GMObject_View m_collisionObjectView;
        
        /// <summary>
        /// Parsed on every call. Only the first two constructors stamp it into m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get
            {
                return MVCVersion.Parse("1.0");
            }
        }

        /// <summary>
        /// Created lazily on first access and reused while m_controller stays set. The as cast
        /// returns null if CreateController produced another type.
        /// </summary>
        public GMEvent_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMEvent_Controller;
            }
        }

        public GMEvent_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMEvent_View;
            }
        }

        public Type parentType
        {
            get
            {
                return typeof(ModelBase);
            }
        }
                
        public ModelBase parent
        {
            get
            {
                return this;
            }
        }
                

        /// <summary>
        /// Writing the id through this setter changes only m_collisionObjectId. The live
        /// collisionObjectView link and its event subscriptions stay as they are until Finalise or
        /// the view setter runs.
        /// </summary>
        [DataMember]
       public Guid collisionObjectId
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (Guid)GetConfigProperty("collisionObjectId", m_collisionObjectId);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, collisionObjectId)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<Guid>("collisionObjectId", value, ref m_collisionObjectId);

                    // Send OnChange event
                    Throw_OnChange("collisionObjectId");
                }
            }
        }
        
        [DataMember]
       public bool IsDnD
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (bool)GetConfigProperty("IsDnD", m_IsDnD);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, IsDnD)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<bool>("IsDnD", value, ref m_IsDnD);

                    // Send OnChange event
                    Throw_OnChange("IsDnD");
                }
            }
        }
        
        /// <summary>
        /// Stored and compared as a plain int. The getter's (int) unbox needs the config value to
        /// be a boxed int, or it throws InvalidCastException.
        /// </summary>
        [DataMember]
       public int enumb
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (int)GetConfigProperty("enumb", m_enumb);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, enumb)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<int>("enumb", value, ref m_enumb);

                    // Send OnChange event
                    Throw_OnChange("enumb");
                }
            }
        }
        
        [DataMember]
       public int eventtype
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (int)GetConfigProperty("eventtype", m_eventtype);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, eventtype)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<int>("eventtype", value, ref m_eventtype);

                    // Send OnChange event
                    Throw_OnChange("eventtype");
                }
            }
        }
        
        /// <summary>
        /// Unlike the scalar properties, the setter writes the backing field directly instead of
        /// through SetConfigProperty, and it sets Dirty itself, while the getter still reads
        /// through the config lookup.
        /// </summary>
        public GMObject_View collisionObjectView
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (GMObject_View)GetConfigProperty("collisionObjectView", m_collisionObjectView);
            }
            set 
            {
                // Guard against setting whilst Model is locked
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, collisionObjectView)))
                {
                    // Handlers are detached from the old view before the field is replaced.
                    // Otherwise the old view's change and delete events would keep reaching this
                    // model. The ?. makes each line a no-op when no view was linked.
                    m_collisionObjectView?.OnChange.Remove(collisionObjectViewChanged);
                    m_collisionObjectView?.OnDelete.Remove(collisionObjectViewDeleted);
                    m_collisionObjectView = value;
                    // DoEveryTime registers the handlers on the new view, and the ?. skips this
                    // when value is null, so clearing the link leaves nothing subscribed.
                    m_collisionObjectView?.OnChange.DoEveryTime(collisionObjectViewChanged);
                    m_collisionObjectView?.OnDelete.DoEveryTime(collisionObjectViewDeleted);

                    // Set id internal string
                    m_collisionObjectId = value != null ? value.id : Guid.Empty;

                   Dirty = true;

                    // Send OnChange Events
                    Throw_OnChange("collisionObjectView");
                }
            }
        }
        /// <summary>
        /// Relays a change on the linked view as a nested property name. For example, a change to
        /// name on that view is raised here as collisionObjectView.name. Nothing is raised once
        /// this model is deleted.
        /// </summary>
        private void collisionObjectViewChanged(object _sender, string _property)
        {
            if (!m_deleted)
            {
                Throw_OnChange("collisionObjectView." + _property);
            }
        }

        /// <summary>
        /// Turns deletion of the linked view into the clean-up in CollisionObjectDeleted.
        /// </summary>
        private void collisionObjectViewDeleted( object _sender)
        {
            CollisionObjectDeleted();
        }
        
        /// <summary>
        /// The DnD flag is copied from the project through the guarded setter, so it is written and
        /// OnChange fires only when the project value differs from the current one.
        /// </summary>
        public GMEvent_Model(Guid _owner) :
            base()
        {
            m_modelName = "GMEvent";
            m_mvcversion = LatestMVCVersion;
            
            IsDnD = ResourceManager.ProjectController.IsDnDProject;
        }

        
        /// <summary>
        /// Stores the owner id and stamps the version, then takes the DnD flag from the project the
        /// same way as the parameterless constructor.
        /// </summary>
        public GMEvent_Model(Guid _id, ModelManager _pModelManager, Guid _owner) :
            base(_id, _pModelManager)
        {
            m_modelName = "GMEvent";
            m_mvcversion = LatestMVCVersion;
            m_owner = _owner;
            
            IsDnD = ResourceManager.ProjectController.IsDnDProject;
        }

        /// <summary>
        /// Sets only the model name. It neither stamps the version nor reads the project's DnD
        /// flag.
        /// </summary>
        public GMEvent_Model(Guid _id, ModelManager _pModelManager, GMEvent_Model _cloneModel) :
                     base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMEvent";
            
        }
        
        /// <summary>
        /// Runs the base copy first, then copies owner, collision id, DnD flag, enumb and eventtype
        /// when the source is a GMEvent_Model; for any other type only the base copy happens. The
        /// owner is overwritten with no event. Each other field is written, and OnChange raised
        /// when _sendEvents is true, only when it differs. The live view link is not copied.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            // Cast _copyModel as this type
            GMEvent_Model _model = _copyModel as GMEvent_Model;
            if (_model != null)
            {
                m_owner = _model.m_owner;
                // Set collisionObjectId property value and raise event when changed
                if (m_collisionObjectId != _model.m_collisionObjectId)
                {
                    m_collisionObjectId = _model.m_collisionObjectId;
                    // With _sendEvents false the field is still updated, but listeners are not
                    // told.
                    if (_sendEvents)
                    {
                        Throw_OnChange("collisionObjectId");
                    }
                }

                // Set IsDnD property value and raise event when changed
                if (m_IsDnD != _model.m_IsDnD)
                {
                    m_IsDnD = _model.m_IsDnD;
                    if (_sendEvents)
                    {
                        Throw_OnChange("IsDnD");
                    }
                }

                // Set enumb property value and raise event when changed
                if (m_enumb != _model.m_enumb)
                {
                    m_enumb = _model.m_enumb;
                    if (_sendEvents)
                    {
                        Throw_OnChange("enumb");
                    }
                }

                // Set eventtype property value and raise event when changed
                if (m_eventtype != _model.m_eventtype)
                {
                    m_eventtype = _model.m_eventtype;
                    if (_sendEvents)
                    {
                        Throw_OnChange("eventtype");
                    }
                }
            }            
        }

        /// <summary>
        /// Same field transfer as Copy, but each changed field adds a ModelPropertyChange to
        /// _changeList instead of raising an event. For example, if only eventtype differs, exactly
        /// one entry is added. The owner id is replaced without a list entry.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            // Cast _copyModel as this type
            GMEvent_Model _model = _copyModel as GMEvent_Model;
            if (_model != null)
            {
                m_owner = _model.m_owner;
                // Set collisionObjectId property value and add to list if changed
                if (m_collisionObjectId != _model.m_collisionObjectId)
                {
                    m_collisionObjectId = _model.m_collisionObjectId;
                    _changeList.Add(new ModelPropertyChange(this, "collisionObjectId"));
                }

                // Set IsDnD property value and add to list if changed
                if (m_IsDnD != _model.m_IsDnD)
                {
                    m_IsDnD = _model.m_IsDnD;
                    _changeList.Add(new ModelPropertyChange(this, "IsDnD"));
                }

                // Set enumb property value and add to list if changed
                if (m_enumb != _model.m_enumb)
                {
                    m_enumb = _model.m_enumb;
                    _changeList.Add(new ModelPropertyChange(this, "enumb"));
                }

                // Set eventtype property value and add to list if changed
                if (m_eventtype != _model.m_eventtype)
                {
                    m_eventtype = _model.m_eventtype;
                    _changeList.Add(new ModelPropertyChange(this, "eventtype"));
                }
            }
        }

        /// <summary>
        /// Returns the base list unchanged, because this model adds no sub-models of its own.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> list = base.AllSubMVCModels();
            return list;
        }

        /// <summary>
        /// CreateAccess builds the access object for the given controller type, and the controller
        /// property casts the result back.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMEvent_Controller));
        }
        
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMEvent_View));            
        }
        
        internal override void DeleteMVCObjectReferences()
        {
            
        }
        
        internal override void DestroyMVCObjectReferences()
        {
            
        }
        
        internal override void DisposeMVCObjectReferences()
        {
            
        }

        internal override void PushConfig_Collections(string _configName)
        {
            // Call base class function to ensure factory lists are operated on first
            base.PushConfig_Collections(_configName);

        }
        
        internal override void PopConfig_Collections()
        {
            // Call base class function to ensure factory lists are operated on first
            base.PopConfig_Collections();

        }
        
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // No submodels to add deltas for
        }

        /// <summary>
        /// Resolves the stored id to a GMObject_View before the base Finalise runs. Assigning
        /// through the setter also hooks the change and delete handlers and sets Dirty. The
        /// setter's guard applies, so on a locked or deleted model the link is not restored.
        /// </summary>
        public override void Finalise()
        {
            collisionObjectView = ResourceManager.RetrieveResourceView<GMObject_View>(m_collisionObjectId);
            base.Finalise();
        }

        private void LinkProperties()
        {
        }

        public new GMEvent_Model Clone() 
        {
            return (GMEvent_Model)base.Clone();
        }

        /// <summary>
        /// Looks up the owner as a generic ModelBase by m_owner and asks ResourceManager for the
        /// event code path of this event's view.
        /// </summary>
        public void DeleteScript()
        {
            ModelBase _object = m_pModelManager.FindObject<ModelBase>(m_owner);
            string scriptFile =
                ResourceManager.GetEventCodePath(_object, view, null, false);

            if (!string.IsNullOrEmpty(scriptFile))
            {
                List<string> listFiles = new List<string>();
                listFiles.Add(scriptFile);
            }
        }
        
        /// <summary>
        /// Clearing the link first unsubscribes from the deleted view and sets the id to
        /// Guid.Empty. The event is then removed from the owner's list and deleted only if the
        /// owner exists, has an event list and actually contained this event; otherwise it stays
        /// alive with no collision object.
        /// </summary>
        public void CollisionObjectDeleted()
        {
            collisionObjectView = null;

            // Update parent object
            GMObject_Model _object = m_pModelManager.FindObject<GMObject_Model>(m_owner);
            if(_object != null)
            {
                var eventList = _object.eventList;
                if(eventList != null)
                {
                    var removed = eventList.Remove(this);
                    if(removed)
                    {
                        // The list is assigned back through the owner's eventList property, so the
                        // owner's setter runs with the shortened list before this event is
                        // deleted.
                        _object.eventList = eventList;
                        Delete();
                    }

                }
            }
        }
        
        [DataContract]
        internal class OriginalFormat
        {
            [DataMember]
            internal GMAction_Model action { get; set; }
            [DataMember]
            internal string ename { get; set; }
        }

    }
    
    /// <summary>
    /// Edit surface for an event. Each setter checks locked and then calls the model setter, which
    /// also ignores deleted models and unchanged values.
    /// </summary>
    [Inspectable("GMEvent", null, 397, IsLocalised = false)]
    public class GMEvent_Controller : ControllerBase
    {
        private GMEvent_Model objectModel
        {
            get
            {
                return m_pObject as GMEvent_Model;
            }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMEvent_Model);
            }
        }

        public GMEvent_View view
        {
            get
            {
                return m_pObject.view as GMEvent_View;
            }
        }
        
        public Type parentType
        {
            get
            {
                return typeof(ControllerBase);
            }
        }
        
        public ControllerBase parent
        {
            get
            {
                return this;
            }
        }
                
                        
        /// <summary>
        /// A write here goes through the model's guarded setter, so it updates the config-aware
        /// value and raises OnChange only on a real change.
        /// </summary>
        [Inspectable("IsDnD", "Inspector_Tooltip_IsDnD",426, IsLocalised = false)]
        public bool IsDnD
        {
            get
            {
                return objectModel.IsDnD;
            }
            set
            {
                if(!objectModel.locked)
                {
                    objectModel.IsDnD = value;
                }
            }
        }

        [Inspectable("enumb", "Inspector_Tooltip_enumb",436, IsLocalised = false)]
        public int enumb
        {
            get
            {
                return objectModel.enumb;
            }
            set
            {
                if(!objectModel.locked)
                {
                    objectModel.enumb = value;
                }
            }
        }

        [Inspectable("eventtype", "Inspector_Tooltip_eventtype",446, IsLocalised = false)]
        public int eventtype
        {
            get
            {
                return objectModel.eventtype;
            }
            set
            {
                if(!objectModel.locked)
                {
                    objectModel.eventtype = value;
                }
            }
        }

        /// <summary>
        /// Assigning here rewires the model's subscriptions and rewrites the stored collision id.
        /// Assigning null detaches the event from any collision object.
        /// </summary>
        [Inspectable("collisionObjectView", "Inspector_Tooltip_collisionObjectView",456, IsLocalised = false)]
        public GMObject_View collisionObjectView
        {
            get
            {
                return objectModel.collisionObjectView;
            }
            set {
                if (!objectModel.locked)
                {
                    objectModel.collisionObjectView = value;
                }
            }
        }


        public GMEvent_Controller(GMEvent_Model _model) : base(_model)
        {
                        
        }

        /// <summary>
        /// Hides the base Clone; the cast throws InvalidCastException if the base returns another
        /// controller type.
        /// </summary>
        public new GMEvent_Controller Clone() 
        {
            return  (GMEvent_Controller) base.Clone();
        }
    }

    /// <summary>
    /// Read-only mirror of the controller. Each getter returns the model's current value, including
    /// any config override.
    /// </summary>
    public class GMEvent_View : ViewBase
    {
        private GMEvent_Model objectModel
        {
            get
            {
                return m_pObject as GMEvent_Model;
            }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMEvent_Model);
            }
        }
        
        public Type parentType
        {
            get
            {
                return typeof(ViewBase);
            }
        }
        
        public ViewBase parent
        {
            get
            {
                return this;
            }
        }
                
                        
        public bool IsDnD
        {
            get
            {
                return objectModel.IsDnD;
            }
        }
        public int enumb
        {
            get
            {
                return objectModel.enumb;
            }
        }
        public int eventtype
        {
            get
            {
                return objectModel.eventtype;
            }
        }
        /// <summary>
        /// Returns the live linked view, which is null until Finalise or an assignment resolves the
        /// stored id.
        /// </summary>
        public GMObject_View collisionObjectView
        {
            get
            {
                return objectModel.collisionObjectView;
            }
        }


        public GMEvent_View(GMEvent_Model _model) : base(_model)
        {
                        
        }

        /// <summary>
        /// Hides the base Clone and casts the result to the concrete view type.
        /// </summary>
        public new GMEvent_View Clone() 
        {
            return  (GMEvent_View) base.Clone();
        }
    }
}
