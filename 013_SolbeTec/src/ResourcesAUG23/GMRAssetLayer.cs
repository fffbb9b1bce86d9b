/*
 * A room layer that holds a list of placed items and takes part in room-layer inheritance. It also
 * answers name lookups across its items and child layers. When a parent room's asset layer
 * supplies items, InheritAll copies in the ones that are missing and then pushes inheritance down
 * into every item. Lifecycle calls such as restore, delete, remove-inheritance and post-load are
 * forwarded to each item. The asset list is replaced as a whole rather than changed in place, so
 * its setter raises one change notification.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMRAssetLayer : GMRLayer, IResourceContainer
{
    [DataMember]
    [Inspectable("Inspector_RoomLayerAssets", null, 18, Order = 100, CustomLayout = "Inspector_RoomLayer_Assets", AllowCoalesce = false)]
    public ResourceList<GMRItem> assets
    {
        get
        {
            return GetValue(mAssets);
        }
        set
        {
            SetValueAndAlwaysThrowChange(value, ref mAssets);
        }
    }

    private ResourceList<GMRItem> mAssets = new ResourceList<GMRItem>();

    /// <summary>
    /// Uses exact type equality, so only GMSprite, GMSequence and GMParticleSystem return true;
    /// subclasses of them are rejected.
    /// </summary>
    public static bool LayerAcceptsType(System.Type type)
    {
        if (!(type == typeof(GMSprite)) && !(type == typeof(GMSequence)))
        {
            return type == typeof(GMParticleSystem);
        }

        return true;
    }

    public override void UpdateInheritance()
    {
        // Layers that are not in the Active state skip inheritance updates completely, for
        // themselves and for their items.
        if (ResourceState.Active != base.State)
        {
            return;
        }
        base.UpdateInheritance();
        for (int i = 0; i < assets.Count; i++)
        {
            assets[i].UpdateInheritance();
        }
    }

    public override void InheritAll(bool _fromNewRoom = true)
    {
        base.InheritAll(_fromNewRoom);
        // Copying items is skipped while the project is missing or saving, and when the inherited
        // layer is not an asset layer. Existing items still get InheritAll below in those cases.
        if (project != null && !project.isSaving && inheritedLayer is GMRAssetLayer gMRAssetLayer)
        {
            List<GMRItem> list = null;
            foreach (GMRItem item2 in gMRAssetLayer.assets)
            {
                GMRItem item = item2;
                // An inherited item is copied only if no local item has the same name and no local
                // item already points at it through inheritedItem. This stops a renamed local copy
                // from being duplicated again.
                if (assets.Find((GMRItem x) => item.name == x.name) == null && assets.Find((GMRItem x) => (object)item == (object)x.inheritedItem) == null)
                {
                    GMRItem gMRItem = item.Duplicate(true) as GMRItem;
                    // The duplicate is given the source item's name, parented to this layer and
                    // post-loaded before its inheritance is updated.
                    gMRItem.name = item.name;
                    gMRItem.parent = this;
                    gMRItem.PostDeserialise(project);
                    gMRItem.UpdateInheritance();
                    // The new list is created only when the first missing item turns up. With no
                    // additions the assets setter is never called and no change is raised.
                    if (list == null)
                    {
                        list = new List<GMRItem>(assets);
                    }

                    list.Add(gMRItem);
                }
            }
            if (list != null)
            {
                // A single assignment replaces the list and raises one change for all added items.
                assets = list.ToResourceList();
            }
        }
        foreach (GMRItem asset in assets)
        {
            asset.InheritAll(_fromNewRoom);
        }
    }

    internal override void RemoveInheritance()
    {
        // Items drop their inheritance before the layer itself does.
        for (int i = 0; i < assets.Count; i++)
        {
            assets[i].RemoveInheritance();
        }
        base.RemoveInheritance();
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);
        foreach (GMRItem asset in assets)
        {
            // Parent has to be set before each item's PostDeserialise and before
            // UpdateInheritance, because items find their owning layer through it.
            asset.parent = this;
            asset.PostDeserialise(_project);
        }
        UpdateInheritance();
        // Pending reference patches gathered on this layer are handed up to the parent layer, if
        // there is one, before bad references are removed.
        parent?.m_refPatchList.AddRange(m_refPatchList);
        RemoveBadReferences();
    }

    protected override void SetIChangeableOwners()
    {
        base.SetIChangeableOwners();
        if (assets != null)
        {
            assets.Owner = this;
        }
    }

    public override void Restore()
    {
        foreach (GMRItem asset in assets)
        {
            asset.Restore();
        }
        base.Restore();
    }

    public override void Delete()
    {
        foreach (GMRItem asset in assets)
        {
            asset.Delete();
        }
        base.Delete();
    }

    public override bool ContainsChildren()
    {
        return false;
    }

    public override bool ContainsSubResources()
    {
        return true;
    }

    /// <summary>
    /// Child layers come first, each followed by its own resources when recursive, then this
    /// layer's items. The sort delegate gets the whole list.
    /// </summary>
    public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        List<ResourceBase> list = new List<ResourceBase>();
        foreach (GMRLayer layer in layers)
        {
            list.Add(layer);
            if (_recursive)
            {
                list.AddRange(layer.GetResources(_sort, _recursive));
            }
        }
        foreach (GMRItem asset in assets)
        {
            list.Add(asset);
        }
        return _sort(list);
    }

    /// <summary>
    /// Search order is this layer's own name, then its items by name without recursing into them,
    /// then each child layer by name, then that layer's subtree when recursive. The first match
    /// wins.
    /// </summary>
    public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        if (_resourceName == name)
        {
            _res = this;
            return true;
        }
        GMRItem gMRItem = assets.Find((GMRItem x) => x.name == _resourceName);
        if (gMRItem != null)
        {
            _res = gMRItem;
            return true;
        }
        foreach (GMRLayer layer in layers)
        {
            if (_resourceName == layer.name)
            {
                _res = layer;
                return true;
            }
            if (_recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
            {
                return true;
            }
        }
        _res = null;
        return false;
    }

    internal override void RemoveDeletedItem(GMRItem _item)
    {
        if (_item != null && assets.Remove(_item))
        {
            // Assigning the list back to itself is how the removal gets announced, since the
            // setter always raises a change even when the reference is unchanged.
            assets = assets;
        }
    }
}
