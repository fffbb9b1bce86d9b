/*
 * Models an object resource. It holds flags, physics settings, lists of owned sub-models (shape
 * points, events, variables and overridden variables), and three references: sprite, mask sprite
 * and parent object. The references are serialized as ids and resolved to views on demand. The
 * parent references form a chain that inheritedProperties and FindInheritedEvent walk nearest
 * first, stopping at a repeated id so that a cyclic chain cannot loop forever. SubModels lists the
 * owned sub-models, and every lifecycle override goes through it: deletion, destruction, disposal,
 * registration, dirty state, config deltas, config calls and finalisation. Copy clones the
 * sub-model lists, so a copied object never shares sub-models with its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// A 2.2 object resource: its sprite, mask and parent (kept by id, resolved to views), flags,
    /// physics settings, events and variables. Read by GMObject_Controller/GMObject_View, the
    /// GMX importer and the conversion.
    /// </summary>
    [DataContract]
    public class GMObject_Model : GMResource_Model
    {
        /// <summary>
        /// Set on new models by the two plain constructors. The cloning constructor does not set
        /// it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// The controller and view are created on first access and cached, so every caller shares
        /// one instance of each.
        /// </summary>
        public GMObject_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMObject_Controller; } }
        public GMObject_View view { get { if (m_view == null) { CreateView(); } return m_view as GMObject_View; } }
        public Type parentType { get { return typeof(GMResource_Model); } }
        public GMResource_Model parent { get { return this; } }
        /// <summary>
        /// The scalar properties below all follow one pattern. The getter goes through
        /// GetConfigProperty with the field as the fallback. The setter does nothing while the
        /// model is locked or deleted, or when the value is unchanged. Otherwise it stores the
        /// value through SetConfigProperty and raises a change event named after the property.
        /// </summary>
        private bool m_solid = false;
        [DataMember]
        public bool solid { get { return (bool)GetConfigProperty("solid", m_solid); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, solid)) { SetConfigProperty<bool>("solid", value, ref m_solid); Throw_OnChange("solid"); } } }
        private bool m_visible = true;
        [DataMember]
        public bool visible { get { return (bool)GetConfigProperty("visible", m_visible); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, visible)) { SetConfigProperty<bool>("visible", value, ref m_visible); Throw_OnChange("visible"); } } }
        private bool m_persistent = false;
        [DataMember]
        public bool persistent { get { return (bool)GetConfigProperty("persistent", m_persistent); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, persistent)) { SetConfigProperty<bool>("persistent", value, ref m_persistent); Throw_OnChange("persistent"); } } }
        private bool m_physicsObject = false;
        [DataMember]
        public bool physicsObject { get { return (bool)GetConfigProperty("physicsObject", m_physicsObject); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsObject)) { SetConfigProperty<bool>("physicsObject", value, ref m_physicsObject); Throw_OnChange("physicsObject"); } } }
        private bool m_physicsSensor = false;
        [DataMember]
        public bool physicsSensor { get { return (bool)GetConfigProperty("physicsSensor", m_physicsSensor); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsSensor)) { SetConfigProperty<bool>("physicsSensor", value, ref m_physicsSensor); Throw_OnChange("physicsSensor"); } } }
        private int m_physicsShape = 1;
        [DataMember]
        public int physicsShape { get { return (int)GetConfigProperty("physicsShape", m_physicsShape); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsShape)) { SetConfigProperty<int>("physicsShape", value, ref m_physicsShape); Throw_OnChange("physicsShape"); } } }
        private int m_physicsGroup = 0;
        [DataMember]
        public int physicsGroup { get { return (int)GetConfigProperty("physicsGroup", m_physicsGroup); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsGroup)) { SetConfigProperty<int>("physicsGroup", value, ref m_physicsGroup); Throw_OnChange("physicsGroup"); } } }
        private float m_physicsDensity = 0.5f;
        [DataMember]
        public float physicsDensity { get { return (float)GetConfigProperty("physicsDensity", m_physicsDensity); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsDensity)) { SetConfigProperty<float>("physicsDensity", value, ref m_physicsDensity); Throw_OnChange("physicsDensity"); } } }
        private float m_physicsRestitution = 0.1f;
        [DataMember]
        public float physicsRestitution { get { return (float)GetConfigProperty("physicsRestitution", m_physicsRestitution); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsRestitution)) { SetConfigProperty<float>("physicsRestitution", value, ref m_physicsRestitution); Throw_OnChange("physicsRestitution"); } } }
        private float m_physicsLinearDamping = 0.1f;
        [DataMember]
        public float physicsLinearDamping { get { return (float)GetConfigProperty("physicsLinearDamping", m_physicsLinearDamping); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsLinearDamping)) { SetConfigProperty<float>("physicsLinearDamping", value, ref m_physicsLinearDamping); Throw_OnChange("physicsLinearDamping"); } } }
        private float m_physicsAngularDamping = 0.1f;
        [DataMember]
        public float physicsAngularDamping { get { return (float)GetConfigProperty("physicsAngularDamping", m_physicsAngularDamping); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsAngularDamping)) { SetConfigProperty<float>("physicsAngularDamping", value, ref m_physicsAngularDamping); Throw_OnChange("physicsAngularDamping"); } } }
        private float m_physicsFriction = 0.2f;
        [DataMember]
        public float physicsFriction { get { return (float)GetConfigProperty("physicsFriction", m_physicsFriction); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsFriction)) { SetConfigProperty<float>("physicsFriction", value, ref m_physicsFriction); Throw_OnChange("physicsFriction"); } } }
        private bool m_physicsStartAwake = true;
        [DataMember]
        public bool physicsStartAwake { get { return (bool)GetConfigProperty("physicsStartAwake", m_physicsStartAwake); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsStartAwake)) { SetConfigProperty<bool>("physicsStartAwake", value, ref m_physicsStartAwake); Throw_OnChange("physicsStartAwake"); } } }
        private bool m_physicsKinematic = false;
        [DataMember]
        public bool physicsKinematic { get { return (bool)GetConfigProperty("physicsKinematic", m_physicsKinematic); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, physicsKinematic)) { SetConfigProperty<bool>("physicsKinematic", value, ref m_physicsKinematic); Throw_OnChange("physicsKinematic"); } } }
        /// <summary>
        /// The list setters skip the equality test, so every assignment stores the list and raises
        /// the change event.
        /// </summary>
        private List<GMPoint_Model> m_physicsShapePoints = new List<GMPoint_Model>();
        [DataMember]
        public List<GMPoint_Model> physicsShapePoints { get { return (List<GMPoint_Model>)GetConfigProperty("physicsShapePoints", m_physicsShapePoints); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<GMPoint_Model>>("physicsShapePoints", value, ref m_physicsShapePoints); Throw_OnChange("physicsShapePoints"); } } }
        private List<GMEvent_Model> m_eventList = new List<GMEvent_Model>();
        [DataMember]
        public List<GMEvent_Model> eventList { get { return (List<GMEvent_Model>)GetConfigProperty("eventList", m_eventList); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<GMEvent_Model>>("eventList", value, ref m_eventList); Throw_OnChange("eventList"); } } }
        private List<GMObjectProperty_Model> m_properties = new List<GMObjectProperty_Model>();
        [DataMember]
        public List<GMObjectProperty_Model> properties { get { return (List<GMObjectProperty_Model>)GetConfigProperty("properties", m_properties); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<GMObjectProperty_Model>>("properties", value, ref m_properties); Throw_OnChange("properties"); } } }
        private List<GMOverriddenProperty_Model> m_overriddenProperties = new List<GMOverriddenProperty_Model>();
        [DataMember]
        public List<GMOverriddenProperty_Model> overriddenProperties { get { return (List<GMOverriddenProperty_Model>)GetConfigProperty("overriddenProperties", m_overriddenProperties); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<GMOverriddenProperty_Model>>("overriddenProperties", value, ref m_overriddenProperties); Throw_OnChange("overriddenProperties"); } } }
        private Guid m_spriteId = Guid.Empty;
        /// <summary>
        /// Cache for the resolved sprite view. Only the id beside it is serialized, and null here
        /// means not yet looked up or no sprite.
        /// </summary>
        private GMSprite_View m_spriteModelView;
        /// <summary>Setting the id drops the resolved view; it is looked up again on the next read.</summary>
        [DataMember]
        public Guid spriteId { get { return m_spriteId; } set { if (!m_locked && !m_deleted && m_spriteId != value) { m_spriteId = value; m_spriteModelView = null; Dirty = true; Throw_OnChange("spriteId"); } } }
        public GMSprite_View spriteModelView
        {
            // Looks up the view only when nothing is cached and an id is set. A failed lookup
            // leaves the cache null, so the next read tries again.
            get { if (m_spriteModelView == null && m_spriteId != Guid.Empty) m_spriteModelView = ResourceManager.RetrieveResourceView<GMSprite_View>(m_spriteId); return m_spriteModelView; }
            // Setting the view also writes its id, and a null view clears the id. The change event
            // here is named spriteModelView, while setting the id raises spriteId.
            set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, spriteModelView)) { m_spriteModelView = value; m_spriteId = value != null ? value.id : Guid.Empty; Dirty = true; Throw_OnChange("spriteModelView"); } }
        }
        private Guid m_maskSpriteId = Guid.Empty;
        private GMSprite_View m_maskSpriteView;
        /// <summary>Setting the id drops the resolved view; it is looked up again on the next read.</summary>
        [DataMember]
        public Guid maskSpriteId { get { return m_maskSpriteId; } set { if (!m_locked && !m_deleted && m_maskSpriteId != value) { m_maskSpriteId = value; m_maskSpriteView = null; Dirty = true; Throw_OnChange("maskSpriteId"); } } }
        public GMSprite_View maskSpriteView
        {
            // Uses the same on-demand lookup as the sprite, cached in m_maskSpriteView.
            get { if (m_maskSpriteView == null && m_maskSpriteId != Guid.Empty) m_maskSpriteView = ResourceManager.RetrieveResourceView<GMSprite_View>(m_maskSpriteId); return m_maskSpriteView; }
            set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, maskSpriteView)) { m_maskSpriteView = value; m_maskSpriteId = value != null ? value.id : Guid.Empty; Dirty = true; Throw_OnChange("maskSpriteView"); } }
        }
        private Guid m_parentObjectId = Guid.Empty;
        private GMObject_View m_parentObjectView;
        /// <summary>Setting the id drops the resolved view; it is looked up again on the next read.</summary>
        [DataMember]
        public Guid parentObjectId { get { return m_parentObjectId; } set { if (!m_locked && !m_deleted && m_parentObjectId != value) { m_parentObjectId = value; m_parentObjectView = null; Dirty = true; Throw_OnChange("parentObjectId"); } } }
        public GMObject_View parentObjectView
        {
            get { if (m_parentObjectView == null && m_parentObjectId != Guid.Empty) m_parentObjectView = ResourceManager.RetrieveResourceView<GMObject_View>(m_parentObjectId); return m_parentObjectView; }
            // A null view clears the parent id. Because of ComparePropertyValue, assigning the
            // current parent stores nothing and raises no event.
            set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentObjectView)) { m_parentObjectView = value; m_parentObjectId = value != null ? value.id : Guid.Empty; Dirty = true; Throw_OnChange("parentObjectView"); } }
        }
        /// <summary>The variables this object gets from its parents (nearest first), as their controllers.</summary>
        public List<ControllerBase> inheritedProperties
        {
            get
            {
                var inherited = new List<ControllerBase>();
                var seen = new HashSet<Guid> { id };
                // seen starts with this object's id, and seen.Add returns false for an id already
                // visited, which ends the walk. For example, if A's parent is B and B's parent is
                // A, A collects B's variables, then reaches A again and stops. Each step reads the
                // parent from the current parent's model, so a parent whose model is not found
                // ends the chain.
                for (GMObject_View p = parentObjectView; p != null && seen.Add(p.id); p = (ModelManager.FindObject<GMObject_Model>(p.id))?.parentObjectView)
                {
                    GMObject_Model pm = ModelManager.FindObject<GMObject_Model>(p.id);
                    // Variables are appended nearest parent first, each parent's in its own list
                    // order. A parent with no model or a null list adds nothing.
                    if (pm?.properties != null) inherited.AddRange(pm.properties.Select(x => (ControllerBase)x.controller));
                }
                return inherited;
            }
        }

        public GMObject_Model() : base()
        {
            m_modelName = "GMObject";
            m_mvcversion = LatestMVCVersion;
        }

        public GMObject_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMObject";
            m_mvcversion = LatestMVCVersion;
        }

        public GMObject_Model(Guid _id, ModelManager _pModelManager, GMObject_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMObject";
        }

        /// <summary>Tells the objects that have this one as parent that it changed.</summary>
        public void ChildrenUpdated()
        {
            // Raises parentObjectView on each child's model, so anything listening to a child
            // hears that its parent changed. Children whose model is not found are skipped.
            foreach (GMObject_View child in RetrieveChildren())
                ModelManager.FindObject<GMObject_Model>(child.id)?.Throw_OnChange("parentObjectView");
        }

        /// <summary>The objects whose parent is this object.</summary>
        public List<GMObject_View> RetrieveChildren()
        {
            // Scans every object resource and keeps those whose resolved parent view has this
            // object's id. Each check may resolve and cache that object's parent view.
            return ResourceManager.RetrieveResourceListByType<GMObject_Controller>().Where(o => o.view.parentObjectView?.id == id).Select(o => o.view).ToList();
        }

        /// <summary>The nearest parent's event of the same kind as _event, with that parent.</summary>
        public GMEvent_View FindInheritedEvent(GMEvent_Controller _event, out GMObject_View _parentObject)
        {
            var seen = new HashSet<Guid> { id };
            // Walks the parents nearest first with the same repeat guard as inheritedProperties.
            // It returns the first match, so a nearer parent's event hides a farther parent's.
            for (GMObject_View p = parentObjectView; p != null && seen.Add(p.id); p = ModelManager.FindObject<GMObject_Model>(p.id)?.parentObjectView)
            {
                GMObject_Model pm = ModelManager.FindObject<GMObject_Model>(p.id);
                // An event matches when its type, sub-number and collision object id all equal
                // those of _event. A null collision view on _event is compared as an empty id.
                GMEvent_Model found = pm?.eventList?.FirstOrDefault(e => e.eventtype == _event.eventtype && e.enumb == _event.enumb && e.collisionObjectId == (_event.view.collisionObjectView?.id ?? Guid.Empty));
                if (found != null)
                {
                    _parentObject = p;
                    return found.view;
                }
            }
            // When no parent has a matching event, both results are null.
            _parentObject = null;
            return null;
        }

        public GMEvent_Controller FindEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject)
        {
            // A null collision object is compared as an empty id, the same convention
            // FindInheritedEvent uses. The first matching event wins, and a null event list gives
            // null.
            Guid collision = _collisionObject != null ? _collisionObject.id : Guid.Empty;
            return eventList?.FirstOrDefault(e => e.eventtype == _eventNum && e.enumb == _subEventNum && e.collisionObjectId == collision)?.controller;
        }

        public GMEvent_Controller AddNewEvent(int _eventNum, int _subEventNum, GMObject_View _collisionObject, object _undoContext)
        {
            // The event is created through the model manager under this object's id, and its owner
            // is set explicitly. It is added to the field rather than through the eventList
            // setter, so Dirty and the change event are set by hand below. No check is made for an
            // existing event of the same kind.
            GMEvent_Model evnt = ModelManager.CreateObject<GMEvent_Model>("GMEvent", id);
            evnt.m_owner = id;
            evnt.eventtype = _eventNum;
            evnt.enumb = _subEventNum;
            evnt.collisionObjectView = _collisionObject;
            // The list can be null after a Copy from a model with a null list, so it is recreated
            // before the add.
            if (m_eventList == null) m_eventList = new List<GMEvent_Model>();
            m_eventList.Add(evnt);
            Dirty = true;
            Throw_OnChange("eventList");
            return evnt.controller;
        }

        /// <summary>A box shape around the sprite's size (or 32x32 without a sprite).</summary>
        public void SetDefaultPhysicsShape()
        {
            // Without a sprite id, or when the sprite model is not found, the shape uses 32 by 32.
            GMSprite_Model spr = m_spriteId != Guid.Empty ? ModelManager.FindObject<GMSprite_Model>(m_spriteId) : null;
            int w = spr != null ? spr.width : 32, h = spr != null ? spr.height : 32;
            var points = new List<GMPoint_Model>();
            // The corners run in order around the box from the origin. For example, a 64 by 48
            // sprite gives (0,0), (64,0), (64,48), (0,48).
            foreach (var (x, y) in new[] { (0, 0), (w, 0), (w, h), (0, h) })
            {
                GMPoint_Model p = ModelManager.CreateObject<GMPoint_Model>("GMPoint");
                p.x = x; p.y = y;
                points.Add(p);
            }
            // Both assignments go through the setters, so on a locked or deleted model the shape
            // is left unchanged.
            physicsShape = 1;
            physicsShapePoints = points;
        }

        public bool IsPropertyNameUnique(string _name, GMObjectProperty_Controller _except)
        {
            // A name is unique when neither this object's variables nor any inherited variable
            // uses it. _except is matched by id and left out, so a variable being renamed is not
            // counted against itself. Names are compared exactly.
            return !(properties ?? new List<GMObjectProperty_Model>()).Any(p => p.varName == _name && (_except == null || p.id != _except.id))
                && !inheritedProperties.OfType<GMObjectProperty_Controller>().Any(p => p.varName == _name && (_except == null || p.id != _except.id));
        }

        public GMObjectProperty_Controller AddNewProperty()
        {
            GMObjectProperty_Model prop = ModelManager.CreateObject<GMObjectProperty_Model>("GMObjectProperty", id);
            string name = "variable";
            // Tries "variable", then "variable1", "variable2" and so on. For example, if
            // "variable" and "variable1" are taken, the result is "variable2". The new variable is
            // not yet in the list, so it never collides with itself.
            for (int i = 1; !IsPropertyNameUnique(name, null); i++) name = "variable" + i;
            prop.varName = name;
            // Added to the field directly rather than through the properties setter, so Dirty and
            // the change event are set by hand.
            if (m_properties == null) m_properties = new List<GMObjectProperty_Model>();
            m_properties.Add(prop);
            Dirty = true;
            Throw_OnChange("properties");
            return prop.controller;
        }

        public GMOverriddenProperty_Controller OverrideProperty(Guid _propertyId, Guid _objectId)
        {
            // An existing override for the same property is returned as it is, whatever its object
            // id. Only a missing override is created.
            GMOverriddenProperty_Model existing = overriddenProperties?.FirstOrDefault(o => o.propertyId == _propertyId);
            if (existing != null) return existing.controller;
            GMOverriddenProperty_Model over = ModelManager.CreateObject<GMOverriddenProperty_Model>("GMOverriddenProperty");
            over.propertyId = _propertyId;
            over.objectId = _objectId;
            // The starting value is the overridden variable's current value, or null if that
            // variable's model is not found.
            over.value = ModelManager.FindObject<GMObjectProperty_Model>(_propertyId)?.value;
            if (m_overriddenProperties == null) m_overriddenProperties = new List<GMOverriddenProperty_Model>();
            m_overriddenProperties.Add(over);
            Dirty = true;
            Throw_OnChange("overriddenProperties");
            return over.controller;
        }

        IEnumerable<ModelBase> SubModels()
        {
            // Yields the sub-models lazily in a fixed order: shape points, events, variables, then
            // overrides. Null lists and null entries are skipped.
            if (m_physicsShapePoints != null) foreach (var m in m_physicsShapePoints) if (m != null) yield return m;
            if (m_eventList != null) foreach (var m in m_eventList) if (m != null) yield return m;
            if (m_properties != null) foreach (var m in m_properties) if (m != null) yield return m;
            if (m_overriddenProperties != null) foreach (var m in m_overriddenProperties) if (m != null) yield return m;
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMObject_Model obj = _copyModel as GMObject_Model;
            if (obj != null)
            {
                // Scalars are compared directly and written to the fields, bypassing the setters'
                // lock checks. An event fires only for a changed field and only when _sendEvents
                // is true. Floats are compared exactly.
                if (m_solid != obj.m_solid) { m_solid = obj.m_solid; if (_sendEvents) Throw_OnChange("solid"); }
                if (m_visible != obj.m_visible) { m_visible = obj.m_visible; if (_sendEvents) Throw_OnChange("visible"); }
                if (m_persistent != obj.m_persistent) { m_persistent = obj.m_persistent; if (_sendEvents) Throw_OnChange("persistent"); }
                if (m_physicsObject != obj.m_physicsObject) { m_physicsObject = obj.m_physicsObject; if (_sendEvents) Throw_OnChange("physicsObject"); }
                if (m_physicsSensor != obj.m_physicsSensor) { m_physicsSensor = obj.m_physicsSensor; if (_sendEvents) Throw_OnChange("physicsSensor"); }
                if (m_physicsShape != obj.m_physicsShape) { m_physicsShape = obj.m_physicsShape; if (_sendEvents) Throw_OnChange("physicsShape"); }
                if (m_physicsGroup != obj.m_physicsGroup) { m_physicsGroup = obj.m_physicsGroup; if (_sendEvents) Throw_OnChange("physicsGroup"); }
                if (m_physicsDensity != obj.m_physicsDensity) { m_physicsDensity = obj.m_physicsDensity; if (_sendEvents) Throw_OnChange("physicsDensity"); }
                if (m_physicsRestitution != obj.m_physicsRestitution) { m_physicsRestitution = obj.m_physicsRestitution; if (_sendEvents) Throw_OnChange("physicsRestitution"); }
                if (m_physicsLinearDamping != obj.m_physicsLinearDamping) { m_physicsLinearDamping = obj.m_physicsLinearDamping; if (_sendEvents) Throw_OnChange("physicsLinearDamping"); }
                if (m_physicsAngularDamping != obj.m_physicsAngularDamping) { m_physicsAngularDamping = obj.m_physicsAngularDamping; if (_sendEvents) Throw_OnChange("physicsAngularDamping"); }
                if (m_physicsFriction != obj.m_physicsFriction) { m_physicsFriction = obj.m_physicsFriction; if (_sendEvents) Throw_OnChange("physicsFriction"); }
                if (m_physicsStartAwake != obj.m_physicsStartAwake) { m_physicsStartAwake = obj.m_physicsStartAwake; if (_sendEvents) Throw_OnChange("physicsStartAwake"); }
                if (m_physicsKinematic != obj.m_physicsKinematic) { m_physicsKinematic = obj.m_physicsKinematic; if (_sendEvents) Throw_OnChange("physicsKinematic"); }
                // The id and the cached view are taken together so they stay consistent. The event
                // raised carries the view property's name, not spriteId.
                if (m_spriteId != obj.m_spriteId) { m_spriteId = obj.m_spriteId; m_spriteModelView = obj.m_spriteModelView; if (_sendEvents) Throw_OnChange("spriteModelView"); }
                if (m_maskSpriteId != obj.m_maskSpriteId) { m_maskSpriteId = obj.m_maskSpriteId; m_maskSpriteView = obj.m_maskSpriteView; if (_sendEvents) Throw_OnChange("maskSpriteView"); }
                if (m_parentObjectId != obj.m_parentObjectId) { m_parentObjectId = obj.m_parentObjectId; m_parentObjectView = obj.m_parentObjectView; if (_sendEvents) Throw_OnChange("parentObjectView"); }
                // Each sub-model list is rebuilt from clones of the source's entries, so the two
                // objects own separate sub-models. A null list copies as null. The change event
                // fires whenever _sendEvents is true, whether or not the list changed.
                m_physicsShapePoints = obj.m_physicsShapePoints != null ? obj.m_physicsShapePoints.Select(m => m.Clone()).ToList() : null; if (_sendEvents) Throw_OnChange("physicsShapePoints");
                m_eventList = obj.m_eventList != null ? obj.m_eventList.Select(m => m.Clone()).ToList() : null; if (_sendEvents) Throw_OnChange("eventList");
                m_properties = obj.m_properties != null ? obj.m_properties.Select(m => m.Clone()).ToList() : null; if (_sendEvents) Throw_OnChange("properties");
                m_overriddenProperties = obj.m_overriddenProperties != null ? obj.m_overriddenProperties.Select(m => m.Clone()).ToList() : null; if (_sendEvents) Throw_OnChange("overriddenProperties");
            }
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> all = base.AllSubMVCModels();
            // Flattens the tree depth first: the base's list, then each sub-model followed by all
            // of its own sub-models.
            foreach (ModelBase m in SubModels()) { all.Add(m); all.AddRange(m.AllSubMVCModels()); }
            return all;
        }

        protected override void CreateController() { m_controller = CreateAccess(typeof(GMObject_Controller)); }
        protected override void CreateView() { m_view = CreateAccess(typeof(GMObject_View)); }

        /// <summary>
        /// The sub-models are copied to a list first, so the loop does not run over the live lists
        /// while each sub-model is deleted. Destroy and Dispose below do the same.
        /// </summary>
        internal override void DeleteMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Delete(); }
        internal override void DestroyMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Destroy(); }
        internal override void DisposeMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Dispose(); }

        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, System.Object[] _params)
        {
            // The same reflected method is invoked on every sub-model before this model's base
            // handling.
            foreach (ModelBase m in SubModels()) _method.Invoke(m, _params);
            base.MVCConfigsFunction(_method, _params);
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // Each sub-model adds its own config deltas into the shared dictionary before the base
            // adds its part.
            foreach (ModelBase m in SubModels()) m.AbsorbConfigDeltas(_configDeltas);
            base.AddSubMVCDeltas(_configDeltas);
        }

        /// <summary>
        /// Any stops at the first dirty sub-model, and the base check runs only when no sub-model
        /// is dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty() { return SubModels().Any(m => m.CheckDirty()) || base.CheckSubMVCDirty(); }
        protected override void SetSubMVCDirty(bool _dirty) { foreach (ModelBase m in SubModels()) m.SetDirty(_dirty, true); base.SetSubMVCDirty(_dirty); }

        public override void RegisterSubMVCModels()
        {
            // Each sub-model is registered with the model manager and then registers its own
            // sub-models, before the base registration.
            foreach (ModelBase m in SubModels()) { ModelManager.RegisterObject(m); m.RegisterSubMVCModels(); }
            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            // Follows the same order as registration, using ReregisterObject.
            foreach (ModelBase m in SubModels()) { ModelManager.ReregisterObject(m); m.ReregisterSubMVCModels(); }
            base.ReregisterSubMVCModels();
        }

        public override void Finalise()
        {
            // Sub-models are finalised before this model.
            foreach (ModelBase m in SubModels()) m.Finalise();
            base.Finalise();
        }

        public new GMObject_Model Clone() { return (GMObject_Model)(base.Clone()); }
    }
}
