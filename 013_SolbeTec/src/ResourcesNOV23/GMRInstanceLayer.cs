/*
 * Holds a room layer's instances and passes inheritance, loading, restore and delete calls down to
 * them. When the layer inherits from a parent room's layer, InheritAll copies in the parent's
 * instances that have no local counterpart, and each copy then links to its parent by name.
 * Resource lookups search the instances and child layers, matching this layer and its instances by
 * name only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.Resources;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMRInstanceLayer :  GMRLayer
    {
        private ResourceList<GMRInstance> mInstances = new ();

        [DataMember]
        [Inspectable(uiString: "Inspector_RoomLayerInstances", null, 18, Order = 100, CustomLayout = "Inspector_RoomLayer_Instances", AllowCoalesce = false)]
        public ResourceList<GMRInstance> instances
        {
            get => GetValue(mInstances);
            set => SetValueAndAlwaysThrowChange(value, ref mInstances);
        }

        public static bool LayerAcceptsType(Type type)
        { return type == typeof(GMObject); }


        public override void UpdateInheritance()
        {
            if (State != ResourceState.Active) { return; }
            // Instances are updated after the layer so they see its current inheritance settings.
            base.UpdateInheritance();
            // update all instances!
            for (int i = 0; i < instances.Count; i++) { instances[i].UpdateInheritance(); }
        }

        public override void InheritAll(bool _fromNewRoom = true)
        {
            base.InheritAll(_fromNewRoom);

            // Copying is skipped while the project is unset or saving, and when the inherited
            // layer is not an instance layer; the per-instance InheritAll below still runs.
            if (project != null && !project.isSaving && inheritedLayer is GMRInstanceLayer baseLayer)
            {
                List<GMRInstance> newInstances = null;

                foreach (GMRInstance item in baseLayer.instances)
                {
                    // A parent instance is copied only if no local instance shares its name and
                    // none is already linked to it, so repeated calls add no duplicates.
                    if (   instances.Find(x => item.name == x.name) == null
                        && instances.Find(x => item == x.inheritedItem) == null)
                    {
                        GMRInstance dupe = item.Duplicate(true) as GMRInstance;
                        dupe.name = item.name;
                        dupe.parent = this;
                        // The copy starts with no overrides and no link; with the link cleared,
                        // UpdateInheritance on an active copy looks up the same-named parent
                        // instance, which the copy's name now matches.
                        dupe.properties = new();
                        dupe.inheritedItemId = null;
                        dupe.PostDeserialise(project);
                        dupe.UpdateInheritance();
                        // Set after UpdateInheritance so the copy takes its creation code from the
                        // parent.
                        dupe.inheritCode = true;
                        // The existing list is copied only when the first new instance appears,
                        // and the setter is used once at the end, so nothing is raised when no
                        // instance was added.
                        newInstances ??= new(instances);
                        newInstances.Add(dupe);
                    } 
                }
                if (newInstances != null) { instances = newInstances.ToResourceList(); }
            }

            foreach (GMRInstance item in instances) { item.InheritAll(_fromNewRoom); }
        }

        internal override void RemoveInheritance()
        {
            // Children lose their links before the layer does.
            for (int i = 0; i < instances.Count; i++) { instances[i].RemoveInheritance(); }
            base.RemoveInheritance();
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Instances are parented and loaded before UpdateInheritance, which needs their owner
            // layer.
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
            if (instances != null) { instances.Owner = this; }
        }


        public override void Restore()
        { foreach (GMRInstance inst in instances) { inst.Restore(); } base.Restore(); }

        public override void Delete()
        { foreach (GMRInstance inst in instances) { inst.Delete(); } base.Delete(); }


        public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var ret = new List<ResourceBase>();
            // Child layers come first, with their contents when _recursive is set, then this
            // layer's instances; the sort delegate orders the result.
            foreach (GMRLayer lay in layers)
            {
                ret.Add(lay);
                if (_recursive) { ret.AddRange(lay.GetResources(_sort, _recursive)); }
            }
            foreach (GMRInstance inst in instances) { ret.Add(inst); }
            return _sort.Invoke(ret);
        }


        public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // Matching is by name only; _resourcePath is used only in the recursive search of
            // child layers.
            if (_resourceName == name) { _res = this; return true; }
            
            GMRInstance inst = instances.Find(x => x.name == _resourceName);
            if (inst != null) { _res = inst; return true; }

            foreach (GMRLayer lay in layers)
            {
                if (_resourceName == lay.name) { _res = lay; return true; }
                if (_recursive && lay.GetResource(_resourceName, _resourcePath, _recursive, out _res)) { return true; }
            }
            _res = null; return false;
        }

        internal override void RemoveDeletedItem(GMRItem _item)
        {
            // Assigning the list to itself makes the setter raise a change after a successful
            // removal.
            if (_item is GMRInstance inst && instances.Remove(inst))
            { instances = instances; }
        }
    }
}
