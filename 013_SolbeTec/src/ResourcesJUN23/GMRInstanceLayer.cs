/*
 * Implements a room layer that holds placed instances and passes layer-level work on to each of
 * them. Inheritance updates, deserialisation, restore and delete go through the instance list
 * after or before the layer's own step. InheritAll also copies in any instance present in the
 * inherited layer that has no match here, either by name or by link. GetResources and GetResource
 * cover both nested layers and instances. RemoveDeletedItem is how an instance removes itself from
 * the list through GMRItem.DeleteOnNullId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMRInstanceLayer : GMRLayer
    {
        // The layer's child instances
        private ResourceList<GMRInstance> mInstances = new ResourceList<GMRInstance>();
        [DataMember]
        [Inspectable("Inspector_RoomLayerInstances", null, 18, Order = 100, CustomLayout = "Inspector_RoomLayer_Instances", AllowCoalesce = false)]
        public ResourceList<GMRInstance> instances { get => GetValue(mInstances, "instances"); set => SetValueAndAlwaysThrowChange(value, ref mInstances, "instances"); }


        /// <summary>
        /// Exact type comparison, so only GMObject itself is accepted, not a subclass.
        /// </summary>
        public static bool LayerAcceptsType(Type type) => type == typeof(GMObject);

        /// <summary>
        /// The layer's own inheritance is settled before its instances, which read
        /// OwnerLayer.inheritLayerSettings and inheritedLayer.
        /// </summary>
        public override void UpdateInheritance()
        {
            if (State != ResourceState.Active)
                return;

            base.UpdateInheritance();

            for (int i = 0; i < instances.Count; i++)
            {
                instances[i].UpdateInheritance();
            }
        }

        public override void InheritAll(bool _fromNewRoom = true)
        {
            base.InheritAll(_fromNewRoom);

            var project = this.project;
            // Copying is skipped with no project or while the project is saving; the per-instance
            // InheritAll at the end still runs.
            if (project != null && !project.isSaving)
            {
                if (inheritedLayer is GMRInstanceLayer inherited)
                {
                    List<GMRInstance> instancesList = null;

                    // Dedupe to copy instances that exist in parent but not in child
                    // This is useful in case someone grabbed and edited a .room after we introduced the original inherited layer
                    foreach (GMRInstance instance in inherited.instances)
                    {
                        // A parent instance counts as present if a child has the same name or
                        // already links to it, so renamed linked children are not copied twice.
                        GMRInstance dupeInstance = instances.Find(x => instance.name == x.name);
                        GMRInstance dupeInstanceAlt = instances.Find(x => instance == x.inheritedItem);

                        if (dupeInstance == null && dupeInstanceAlt == null)
                        {
                            // The parent has this instance, but the child doesn't
                            // Copy it in

                            GMRInstance duplicated = instance.Duplicate(true) as GMRInstance;
                            // The parent's name is kept so that UpdateInheritance, which links by
                            // name through the inherited layer, can reconnect the copy after its
                            // link is cleared.
                            duplicated.name = instance.name;
                            duplicated.parent = this;

                            // Override the duplicate's override list to not inherit
                            duplicated.properties = new ResourceList<GMOverriddenProperty>();
                            // The copy is unlinked, given this layer as parent, deserialised and
                            // then relinked by name, so its listeners and link are set up the same
                            // way as for a loaded instance.
                            duplicated.inheritedItemId = null;
                            duplicated.PostDeserialise(project);
                            duplicated.UpdateInheritance();

                            // Inherit the instance creation code
                            duplicated.inheritCode = true;

                            // The list is built lazily and assigned once, so instances is
                            // reassigned only when at least one copy was made.
                            if (instancesList == null)
                                instancesList = new List<GMRInstance>(instances);

                            instancesList.Add(duplicated);
                        }
                    }

                    if (instancesList != null)
                        instances = instancesList.ToResourceList();
                }
            }

            // Covers every instance, copies included.
            foreach (GMRInstance instance in instances)
            {
                instance.InheritAll(_fromNewRoom);
            }
        }

        internal override void RemoveInheritance()
        {
            // Instances drop their links before the layer does.
            for (int i = 0; i < instances.Count; i++)
            {
                instances[i].RemoveInheritance();
            }
            base.RemoveInheritance();
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            foreach (GMRInstance instance in instances)
            {
                // parent must be set first: GMRInstance.PostDeserialise appends its patch list to
                // parent.
                instance.parent = this;
                instance.PostDeserialise(_project);
            }

            // Runs after all instances are loaded, so their name-based lookups see the whole list.
            UpdateInheritance();

            // Update ownerless resources
            parent?.m_refPatchList.AddRange(m_refPatchList);

            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (instances != null)
            {
                instances.Owner = this;
            }
        }

        public override void Restore()
        {
            // Instances are restored before the layer, and deleted before it below.
            foreach (GMRInstance instance in this.instances)
                instance.Restore();
            base.Restore();
        }

        public override void Delete()
        {
            foreach (GMRInstance instance in this.instances)
                instance.Delete();
            base.Delete();
        }

        public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new List<ResourceBase>();
            // Nested layers come first, each followed by its own resources when recursive, then
            // this layer's instances. The sort is applied once to the combined list.
            foreach (GMRLayer rl in layers)
            {
                resources.Add(rl);
                if (_recursive)
                    resources.AddRange(rl.GetResources(_sort, _recursive));
            }

            foreach (GMRInstance instance in instances)
            {
                resources.Add(instance);
            }

            return _sort(resources);
        }

        public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // The layer and its instances match by name only; _resourcePath is used only by nested
            // layers.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            GMRInstance _inst = instances.Find(x => x.name == _resourceName);
            if (_inst != null)
            {
                _res = _inst;
                return true;
            }

            // Searches depth-first: a nested layer's name is checked before descending into it.
            foreach (GMRLayer rl in layers)
            {
                if (_resourceName == rl.name)
                {
                    _res = rl;
                    return true;
                }
                else if (_recursive)
                {
                    if (rl.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                        return true;
                }
            }

            _res = null;
            return false;
        }

        internal override void RemoveDeletedItem(GMRItem _item)
        {
            if (_item is GMRInstance resource && instances.Remove(resource))
            {
                // Assigning the same list runs the instances setter, which is how the removal is
                // announced.
                instances = instances;
            }
        }
    }
}
