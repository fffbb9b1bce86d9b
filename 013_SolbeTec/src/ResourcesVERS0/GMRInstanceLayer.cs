/*
 * Represents a room layer that holds object instances and passes lifecycle calls on to each of
 * them: inheritance updates, inherit-all, inheritance removal, post-deserialise, restore and
 * delete. The ordering matters: instances are updated after the layer itself, but restored,
 * deleted and de-inherited before it. When a room inherits everything, missing instances from the
 * inherited layer are duplicated into this layer and linked back by name. Lookups search the
 * layer, then its instances, then its child layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SolbeTec;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMRInstanceLayer : GMRLayer
    {
        [DataMember]
        [Inspectable("Inspector_RoomLayerInstances", Order = 100, CustomLayout = "Inspector_RoomLayer_Instances", AllowCoalesce = false)]
        public ResourceList<GMRInstance> instances
        {
            get { return GetValue<ResourceList<GMRInstance>>(mInstances, "instances"); }
            set { SetValueAndAlwaysThrowChange<ResourceList<GMRInstance>>(value, ref mInstances, "instances"); }
        }
        ResourceList<GMRInstance> mInstances = new ResourceList<GMRInstance>();

        /// <summary>
        /// Only object resources can be placed on an instance layer.
        /// </summary>
        public static bool LayerAcceptsType(Type type)
        {
            return type == typeof(GMObject);
        }

        /// <summary>
        /// The layer updates first, so each instance sees the layer's current inheritance settings
        /// when it looks for its same-named counterpart.
        /// </summary>
        public override void UpdateInheritance()
        {
            if (State != ResourceState.Active) return;
            base.UpdateInheritance();

            for (int i = 0; i < instances.Count; i++)
                instances[i].UpdateInheritance();
        }

        public override void InheritAll(bool _fromNewRoom = true)
        {
            base.InheritAll(_fromNewRoom);

            // Skipped while the project is saving, and when the inherited layer is not an instance
            // layer.
            if (project != null && !project.isSaving)
            {
                // add any instances that are missing from the inherited layer into this one
                var listCopy = inheritedLayer as GMRInstanceLayer;
                if (listCopy != null)
                {
                    // The undo-ability of this is limited without duping the whole layer and putting it in a command, which is a bit extreme considering it can only be triggered by creating/deleting a room.
                    List<GMRInstance> instanceCopy = null;
                    foreach (var old in listCopy.instances)
                    {
                        // An inherited instance is copied only if no local instance has its name
                        // and none already links to it. For example, a renamed local child of it
                        // still counts as present.
                        if (instances.Find((GMRInstance x) => { return old.name == x.name; }) == null &&
                            instances.Find((GMRInstance x) => { return old == x.inheritedItem; }) == null)
                        {
                            // The copy list is created only on the first missing instance, so the
                            // list is reassigned once and only when something was added.
                            if (instanceCopy == null)
                                instanceCopy = new List<GMRInstance>(instances);

                            var newInst = old.Duplicate(true) as GMRInstance;
                            // The duplicate takes the exact original name and starts with no
                            // overridden properties.
                            newInst.name = old.name;
                            newInst.parent = this;
                            newInst.properties = new ResourceList<GMOverriddenProperty>();

                            // This will create a duplicate again but with our name
                            newInst.inheritedItemId = null;
                            // With the link cleared, PostDeserialise registers the copy and
                            // UpdateInheritance can relink it to the same-named instance in the
                            // inherited layer.
                            newInst.PostDeserialise(project);
                            newInst.UpdateInheritance();

                            // Inherit changes, that'll be easier to track
                            newInst.inheritCode = true;

                            instanceCopy.Add(newInst);
                        }
                    }

                    if (instanceCopy != null)
                        instances = instanceCopy.ToResourceList();
                }
            }

            // Every instance, old or newly copied, then applies its own inherit-all.
            foreach (var inst in instances)
                inst.InheritAll(_fromNewRoom);
        }

        /// <summary>
        /// Instances are unlinked before the layer's own inheritance is removed.
        /// </summary>
        internal override void RemoveInheritance()
        {
            // Break the instance inheritance
            for (int i = 0; i < instances.Count; i++)
                instances[i].RemoveInheritance();

            base.RemoveInheritance();
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Parents are set before each instance is post-deserialised so that OwnerLayer
            // resolves during that call. UpdateInheritance runs only after all instances are
            // ready.
            foreach (GMRInstance inst in instances)
            {
                inst.parent = this;
                inst.PostDeserialise(_project);
            }

            UpdateInheritance();

            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if (instances != null)
                instances.Owner = this;
        }

        /// <summary>
        /// Instances are restored before the layer, and deleted before it in Delete.
        /// </summary>
        public override void Restore()
        {
            foreach (var inst in instances)
                inst.Restore();

            base.Restore();
        }

        public override void Delete()
        {
            foreach (var inst in instances)
                inst.Delete();

            base.Delete();
        }

        /// <summary>
        /// Child layers come first, followed by their contents when _recursive is set. Instances
        /// are added after them, then the sort delegate orders the whole list.
        /// </summary>
        public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var subResources = new List<ResourceBase>();

            // Layers first
            foreach (var layer in layers)
            {
                subResources.Add(layer);

                if (_recursive)
                {
                    subResources.AddRange(layer.GetResources(_sort, _recursive));
                }
            }

            // Instances below
            foreach (var inst in instances)
                subResources.Add(inst);

            return _sort(subResources);
        }
        /// <summary>
        /// Matching is by name only at this level. _resourcePath is passed on only to recursive
        /// child-layer lookups.
        /// </summary>
        public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            var thisInst = instances.Find((x) => { return x.name == _resourceName; });
            if (thisInst != null)
            {
                _res = thisInst;
                return true;
            }

            foreach (var layer in layers)
            {
                if (_resourceName == layer.name)
                {
                    _res = layer;
                    return true;
                }

                if (_recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                    return true;
            }
            
            _res = null;
            return false;
        }

        internal override void RemoveDeletedItem(GMRItem _item)
        {
            var inst = _item as GMRInstance;

            // Items that are not instances, or are not in the list, are ignored and raise nothing.
            if (inst != null && instances.Remove(inst))
                instances = instances; // Throw change only
        }
    }
}
