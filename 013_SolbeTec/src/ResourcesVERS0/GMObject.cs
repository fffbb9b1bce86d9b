/*
 * Models one object resource kept in its own folder under objects: its sprite, mask and parent
 * links, flags, physics values, and three child lists of events, variables and overridden
 * variables. After loading, PostDeserialise points every child back at this object and runs the
 * child's own PostDeserialise, then removes bad references. AddResource sets the same parent link
 * for children added later. Each event has a code file in the object's folder: AddNewEvent writes
 * it, GetAllFilePaths lists it and the IProvideText links expose it. FindInheritedEvent walks the
 * parentObjectId chain and stops at the first repeat, returning the nearest ancestor's matching
 * event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    /// <summary>
    /// An object resource (used by e.g. the
    /// 2.2 conversion, GMEvent, GMOverriddenProperty, GMRInstance): its sprite and mask, parent
    /// object, flags, physics settings, its events (sub-resources, each with a code file in the
    /// object's folder) and its variables. Stored as objects/NAME/NAME.yy. Its documents are its
    /// events' code files.
    /// </summary>
    [DataContract]
    public class GMObject : ResourceBase, IResourceContainer, IProvideText
    {
        private GMSprite mSprite;
        private GMSprite mSpriteMask;
        private GMObject mParentObject;
        private bool mSolid;
        /// <summary>
        /// Visible is the only one of the three flags that starts true; solid and persistent start
        /// false.
        /// </summary>
        private bool mVisible = true;
        private bool mPersistent;
        private bool mPhysicsObject;
        private bool mPhysicsSensor;
        /// <summary>
        /// Physics defaults a new object starts with; the setters below store whatever value they
        /// are given.
        /// </summary>
        private int mPhysicsShape = 1;
        private int mPhysicsGroup = 1;
        private float mPhysicsDensity = 0.5f;
        private float mPhysicsRestitution = 0.1f;
        private float mPhysicsLinearDamping = 0.1f;
        private float mPhysicsAngularDamping = 0.1f;
        private float mPhysicsFriction = 0.2f;
        private bool mPhysicsStartAwake = true;
        private bool mPhysicsKinematic;
        /// <summary>
        /// Each list starts empty rather than null, but the list setters accept null. That is why
        /// the methods below guard against a null list.
        /// </summary>
        private ResourceList<Point> mPhysicsShapePoints = new ResourceList<Point>();
        private ResourceList<GMEvent> mEventList = new ResourceList<GMEvent>();
        private ResourceList<GMObjectProperty> mProperties = new ResourceList<GMObjectProperty>();
        private ResourceList<GMOverriddenProperty> mOverriddenProperties = new ResourceList<GMOverriddenProperty>();

        [DataMember]
        [InspectableAssetRef(typeof(GMSprite), "Inspector_AssetRefFW", Order = 10)]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteId
        {
            // Resource links pass the property name to GetValue and go through
            // UpdateResourceReference rather than SetValueAndThrowChange, unlike the scalar flags.
            get => GetValue<GMSprite>(mSprite, "spriteId");
            set => UpdateResourceReference<GMSprite>(value, ref mSprite, "spriteId");
        }

        [DataMember] public bool solid { get => GetValue(mSolid); set => SetValueAndThrowChange(value, ref mSolid); }
        [DataMember] public bool visible { get => GetValue(mVisible); set => SetValueAndThrowChange(value, ref mVisible); }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMSprite spriteMaskId
        {
            get => GetValue<GMSprite>(mSpriteMask, "spriteMaskId");
            set => UpdateResourceReference<GMSprite>(value, ref mSpriteMask, "spriteMaskId");
        }

        [DataMember] public bool persistent { get => GetValue(mPersistent); set => SetValueAndThrowChange(value, ref mPersistent); }

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMObject parentObjectId
        {
            get => GetValue<GMObject>(mParentObject, "parentObjectId");
            set => UpdateResourceReference<GMObject>(value, ref mParentObject, "parentObjectId");
        }

        [DataMember] public bool physicsObject { get => GetValue(mPhysicsObject); set => SetValueAndThrowChange(value, ref mPhysicsObject); }
        [DataMember] public bool physicsSensor { get => GetValue(mPhysicsSensor); set => SetValueAndThrowChange(value, ref mPhysicsSensor); }
        [DataMember] public int physicsShape { get => GetValue(mPhysicsShape); set => SetValueAndThrowChange(value, ref mPhysicsShape); }
        [DataMember] public int physicsGroup { get => GetValue(mPhysicsGroup); set => SetValueAndThrowChange(value, ref mPhysicsGroup); }
        [DataMember] public float physicsDensity { get => GetValue(mPhysicsDensity); set => SetValueAndThrowChange(value, ref mPhysicsDensity); }
        [DataMember] public float physicsRestitution { get => GetValue(mPhysicsRestitution); set => SetValueAndThrowChange(value, ref mPhysicsRestitution); }
        [DataMember] public float physicsLinearDamping { get => GetValue(mPhysicsLinearDamping); set => SetValueAndThrowChange(value, ref mPhysicsLinearDamping); }
        [DataMember] public float physicsAngularDamping { get => GetValue(mPhysicsAngularDamping); set => SetValueAndThrowChange(value, ref mPhysicsAngularDamping); }
        [DataMember] public float physicsFriction { get => GetValue(mPhysicsFriction); set => SetValueAndThrowChange(value, ref mPhysicsFriction); }
        [DataMember] public bool physicsStartAwake { get => GetValue(mPhysicsStartAwake); set => SetValueAndThrowChange(value, ref mPhysicsStartAwake); }
        [DataMember] public bool physicsKinematic { get => GetValue(mPhysicsKinematic); set => SetValueAndThrowChange(value, ref mPhysicsKinematic); }

        [DataMember]
        public ResourceList<Point> physicsShapePoints
        {
            get => GetValue(mPhysicsShapePoints);
            // List properties use SetValueAndAlwaysThrowChange, while every scalar property above
            // uses SetValueAndThrowChange.
            set => SetValueAndAlwaysThrowChange(value, ref mPhysicsShapePoints);
        }

        [DataMember]
        [InspectableIgnore]
        public ResourceList<GMEvent> eventList
        {
            get => GetValue(mEventList);
            set => SetValueAndAlwaysThrowChange(value, ref mEventList);
        }

        [DataMember]
        [Inspectable("ObjectEditor_Variables", Order = 300, CustomLayout = "Inspector_ObjectVars", AllowCoalesce = false)]
        public ResourceList<GMObjectProperty> properties
        {
            get => GetValue(mProperties);
            set => SetValueAndAlwaysThrowChange(value, ref mProperties);
        }

        [DataMember]
        [InspectableIgnore]
        public ResourceList<GMOverriddenProperty> overriddenProperties
        {
            get => GetValue(mOverriddenProperties);
            set => SetValueAndAlwaysThrowChange(value, ref mOverriddenProperties);
        }

        public override string GetDirectory(string _name = null)
        {
            // An explicit _name takes priority over the object's own name, so a caller can get the
            // folder for another name. For example, name "obj_a" gives objects/obj_a, and _name
            // "obj_b" gives objects/obj_b. With both null the empty string is combined.
            return FileIO.PathCombine("objects", _name ?? name ?? string.Empty);
        }

        /// <summary>
        /// Builds a new list on every read, with one link per event in eventList order.
        /// </summary>
        IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => eventList.Select(e => e.DocumentLink).ToList();
        string IProvideText.CreateNewDocumentCommand => null;
        string IProvideText.DeleteDocumentCommand => null;
        string IProvideText.DocumentContextMenuCommand => null;
        string IProvideText.DocumentLinksSourceProperty => nameof(eventList);

        public override List<string> GetAllFilePaths()
        {
            // The object's own .yy path comes first. Each event's code path is then joined to
            // GetDirectory(), so an event whose GetCodePath is "Step_0.gml" on object "obj_a" adds
            // objects/obj_a/Step_0.gml.
            List<string> result = [path];
            if (eventList != null)
            {
                foreach (GMEvent evnt in eventList)
                    result.Add(FileIO.PathCombine(GetDirectory(), evnt.GetCodePath()));
            }
            return result;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // The base runs first. Every child then gets its parent and runs its own
            // PostDeserialise. RemoveBadReferences runs last, only after all three lists are
            // linked.
            base.PostDeserialise(_project);
            // Events and variables point back to their object.
            foreach (var evnt in eventList ?? Enumerable.Empty<GMEvent>())
            {
                evnt.parent = this;
                evnt.PostDeserialise(_project);
            }
            foreach (var prop in properties ?? Enumerable.Empty<GMObjectProperty>())
            {
                prop.parent = this;
                prop.PostDeserialise(_project);
            }
            foreach (var prop in overriddenProperties ?? Enumerable.Empty<GMOverriddenProperty>())
            {
                prop.parent = this;
                prop.PostDeserialise(_project);
            }
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            // physicsShapePoints gets this object as Owner too, even though GetResources does not
            // return it as a sub-resource.
            if (eventList != null) eventList.Owner = this;
            if (properties != null) properties.Owner = this;
            if (overriddenProperties != null) overriddenProperties.Owner = this;
            if (physicsShapePoints != null) physicsShapePoints.Owner = this;
        }

        public bool ContainsChildren()
        {
            // An object holds no child resources of its own kind; its events and variables count
            // as sub-resources instead.
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // Events come first, then variables, then overridden variables, and the combined list
            // is handed to _sort. A null list is skipped rather than failing.
            List<ResourceBase> resources = [];
            if (eventList != null) resources.AddRange(eventList);
            if (properties != null) resources.AddRange(properties);
            if (overriddenProperties != null) resources.AddRange(overriddenProperties);
            return _sort(resources);
        }

        public bool AddResource(ResourceBase _res)
        {
            // The pattern switch picks the list by runtime type. Any other type returns false, and
            // its parent is left untouched.
            switch (_res)
            {
                case GMEvent evnt: eventList.Add(evnt); break;
                case GMObjectProperty prop: properties.Add(prop); break;
                case GMOverriddenProperty over: overriddenProperties.Add(over); break;
                default: return false;
            }
            // The parent is set only after the add, and only for the three accepted types.
            _res.parent = this;
            return true;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            switch (_res)
            {
                // Returns the list's own Remove result, so false means the child was not in that
                // list. The child's parent is left as it was.
                case GMEvent evnt: return eventList.Remove(evnt);
                case GMObjectProperty prop: return properties.Remove(prop);
                case GMOverriddenProperty over: return overriddenProperties.Remove(over);
                default: return false;
            }
        }

        /// <summary>The code a new event starts with: a call of the parent's event when it inherits it.</summary>
        public static string GetDefaultEventContent(bool _inheritEvent) => _inheritEvent ? "event_inherited();\n" : string.Empty;

        /// <summary>Adds an event of the type, number and collision object, with its code file holding the content.</summary>
        public GMEvent AddNewEvent(int _eventType, int _eventNum, GMObject _collisionObject, object _undoContext, string _content)
        {
            // The event gets this object's project before AddResource links it.
            var ev = new GMEvent { eventType = _eventType, eventNum = _eventNum, collisionObjectId = _collisionObject };
            ev.project = project;
            AddResource(ev);
            // The code file lives under pathToResourceFolder. Its folder is created before the
            // write, and null content writes an empty file.
            var path = FileIO.PathCombine(pathToResourceFolder, ev.GetCodePath());
            FileIO.CreateFolder(FileIO.FolderName(path));
            FileIO.WriteTextFile(path, _content ?? string.Empty);
            return ev;
        }

        /// <summary>The object's event of the type, number and collision object, or null.</summary>
        public GMEvent FindEvent(int _eventType, int _eventNum, GMObject _collisionObject)
        {
            // The collision object is compared with ==, so it must be the same GMObject reference.
            // A null eventList gives null.
            return eventList?.FirstOrDefault(e => e.eventType == _eventType && e.eventNum == _eventNum && e.collisionObjectId == _collisionObject);
        }

        /// <summary>The nearest parent's event of the same kind as _event, with that parent (parent loops are stopped).</summary>
        public GMEvent FindInheritedEvent(GMEvent _event, out GMObject _parentObject)
        {
            // The seen set starts with this object, so a chain that loops back stops. For example,
            // with A's parent B and B's parent A, searching from A checks B, then fails to add A
            // and ends with null.
            var seen = new HashSet<GMObject> { this };
            for (GMObject p = parentObjectId; p != null && seen.Add(p); p = p.parentObjectId)
            {
                var found = p.FindEvent(_event.eventType, _event.eventNum, _event.collisionObjectId);
                if (found != null)
                {
                    _parentObject = p;
                    return found;
                }
            }
            _parentObject = null;
            return null;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // When _resourcePath names this object's hosted file, the method reports not found
            // with a null result, even if the name would match.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath == GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            // The object's own name is checked before its children. Only direct children are
            // searched, unsorted, and the first name match wins.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            _res = GetResources(ContainerSorting.None, false).FirstOrDefault(r => r.name == _resourceName);
            return _res != null;
        }

        public override void Delete()
        {
            // Events are deleted from a copy of the list, so the loop stays valid if an event's
            // Delete removes it from eventList. The object's own Delete runs after all its events.
            foreach (GMEvent evnt in (eventList ?? new ResourceList<GMEvent>()).ToList())
                evnt.Delete();
            base.Delete();
        }
    }
}
