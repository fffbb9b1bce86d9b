using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23LTS22;


namespace SolbeTec.ResourcesLTS22;


/// <summary>
/// GMRInstanceLayer definition
/// </summary>
[DataContract]
public class GMRInstanceLayer : GMRLayer
{
    private ResourceList<GMRInstance> mInstances = new ResourceList<GMRInstance>();


    /// <summary>
    /// Determine if the layer can accept the type as a direct flat child (will attempt to find and create available sub-layers to fit others, only returns true if no layer can be found for the type).
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>True if the type is accepted, false if not.</returns>
    public static bool LayerAcceptsType(Type type) => type == typeof(GMObject);


    /// <summary>
    /// The list of instances.
    /// </summary>
    [Inspectable("Inspector_RoomLayerInstances", null, 16, Order = 100, CustomLayout = "Inspector_RoomLayer_Instances", AllowCoalesce = false)]
    [DataMember]
    public ResourceList<GMRInstance> instances { get => GetValue(mInstances); set => SetValueAndAlwaysThrowChange(value, ref mInstances); }


    /// <summary>
    /// Update instance inheritance settings if an inherited item has been altered
    /// </summary>
    public override void UpdateInheritance()
    {
        // Inactive layers, such as deleted ones, do not touch inheritance.
        if (State != ResourceState.Active) return;
        base.UpdateInheritance();
        // Setup instances
        for (int i = 0; i < instances.Count; ++i)
            instances[i].UpdateInheritance();
    }


    /// <summary>
    /// Setup the instance for inheritance from a parent.  Should only be called when creating a new instance in a room with a parent.
    /// </summary>
    public override void InheritAll(bool _fromNewRoom = true)
    {
        // First recurse to parents
        base.InheritAll(_fromNewRoom);
        // Now add any instances from the parent
        if (project != null && !project.isSaving && inheritedLayer is GMRInstanceLayer igl)
        {
            // The list is copied only if something is added, so instances is reassigned, and
            // raises one change, at most once.
            System.Collections.Generic.List<GMRInstance> _new = null;
            foreach (GMRInstance inst in igl.instances)
            {
                // Not in this instances layer either name or parent match
                if (instances.Find(x => inst.name == x.name) == null && instances.Find(x => inst == x.inheritedItem) == null)
                {
                    // We add them ourselves to avoid triggering loads of name-lookups
                    GMRInstance newInst = inst.Duplicate(true) as GMRInstance;
                    // The original name is restored, because Duplicate may produce a new unique
                    // name.
                    newInst.name = inst.name;
                    newInst.parent = this;
                    newInst.properties = new ResourceList<GMOverriddenProperty>(); //Don't inherit properties
                    // The link is cleared before PostDeserialise, so that the name-based lookup in
                    // UpdateInheritance can link the copy back by name.
                    newInst.inheritedItemId = null; //Avoid stuff trying to remove it
                    newInst.PostDeserialise(project);
                    newInst.UpdateInheritance();
                    // This is set after UpdateInheritance, so that the copy uses the parent's
                    // creation code.
                    newInst.inheritCode = true;
                    if (_new == null) _new = new System.Collections.Generic.List<GMRInstance>(instances);
                    _new.Add(newInst);
                }
            }
            if (_new != null)
                instances = _new.ToResourceList();
        }
        // Inherit further
        foreach (GMRInstance inst in instances)
            inst.InheritAll(_fromNewRoom);
    }


    internal override void RemoveInheritance()
    {
        // Instances are unlinked before the layer breaks its own inheritance.
        for (int i = 0; i < instances.Count; ++i)
            instances[i].RemoveInheritance();
        base.RemoveInheritance();
    }


    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        foreach (GMRInstance inst in instances)
        {
            inst.parent = this;
            inst.PostDeserialise(_project);
        }
        // This must run after every instance has been deserialised and parented, because instance
        // lookups depend on it.
        UpdateInheritance();
        parent?.m_refPatchList.AddRange(m_refPatchList);
        RemoveBadReferences();
    }

    protected override void SetIChangeableOwners()
    {
        base.SetIChangeableOwners();
        if (instances != null) instances.Owner = this;
    }


    /// <summary>
    /// Restore deleted objects when undoing.
    /// </summary>
    public override void Restore()
    {
        foreach (GMRInstance inst in instances)
            inst.Restore();
        base.Restore();
    }


    /// <summary>
    /// Delete the layer - recurse to sub-children.
    /// </summary>
    public override void Delete()
    {
        foreach (GMRInstance inst in instances)
            inst.Delete();
        base.Delete();
    }


    /// <summary>
    /// Add all sub-resources to the list.
    /// </summary>
    /// <param name="_sort">The sort applied to the list.</param>
    /// <param name="_recursive">Whether to include the sub-resources of sub-layers.</param>
    /// <returns>The list of sub-resources.</returns>
    public override System.Collections.Generic.IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        var list = new System.Collections.Generic.List<ResourceBase>();
        foreach (GMRLayer lay in layers)
        {
            list.Add(lay);
            if (_recursive) list.AddRange(lay.GetResources(_sort, _recursive));
        }
        foreach (GMRInstance inst in instances)
            list.Add(inst);
        return _sort(list);
    }


    /// <summary>
    /// Get a viewable (in the AssetBrowser) resource that is a sub-child of this resource (or this resource)
    /// </summary>
    /// <param name="_resourceName">The name of the resource to find.</param>
    /// <param name="_resourcePath">The path of the resource to find (if not used just pass null or use the .GetResource(name) extension method).</param>
    /// <param name="_res">The found resource.</param>
    /// <returns>True if found, otherwise false.</returns>
    public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        // The path is ignored here. Matches are by name only, and direct instances are checked
        // before sub-layers.
        if (_resourceName == name) { _res = this; return true; }
        GMRInstance inst = instances.Find(x => x.name == _resourceName);
        if (inst != null) { _res = inst; return true; }
        foreach (GMRLayer lay in layers)
        {
            if (_resourceName == lay.name) { _res = lay; return true; }
            if (_recursive && lay.GetResource(_resourceName, _resourcePath, _recursive, out _res)) return true;
        }
        _res = null;
        return false;
    }


    internal override void RemoveDeletedItem(GMRItem _item)
    {
        if (_item is GMRInstance inst && instances.Remove(inst))
            instances = instances;
    }
}
