/*
 * Builds and maintains a room layer that holds placed items, and accepts only sprite and sequence
 * types. Its asset list goes through GetValue and SetValueAndAlwaysThrowChange, so a rebuilt list
 * is always assigned back through the property rather than changed in place. Inheritance runs from
 * parent to child: InheritAll copies items the inherited layer has and this layer lacks, then
 * hands off to each item. Lifecycle calls (PostDeserialise, Restore, Delete, RemoveInheritance)
 * also pass down to every item and to the base layer. Lookups walk this layer, then its items,
 * then its sub-layers.
 */
namespace SolbeTec.ResourcesLTS22 {
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
/*
 * @class GMRAssetLayer
 * @brief Class for Assets types of Rooms
*/
[DataContract] public class GMRAssetLayer : GMRLayer, IResourceContainer
{
    /// <summary>
    /// Uses exact type equality, so a subclass of either accepted type returns false.
    /// </summary>
    public static Boolean LayerAcceptsType(Type type)
    {
        return type == typeof(GMSprite) ||
                type == typeof(GMSequence);
    }
    [DataMember]
    [Inspectable("Inspector_RoomLayerAssets", null, UIMode.None, Order = 100, CustomLayout = "Inspector_RoomLayer_Assets", AllowCoalesce = false)]
    public ResourceList<GMRItem> assets
    {
        get
        {
            return GetValue(mAssets, "assets");
        }
        set
        {
            SetValueAndAlwaysThrowChange(value, ref mAssets, "assets");
        }
    }
    private ResourceList<GMRItem> mAssets = new ResourceList<GMRItem>();

    public override void UpdateInheritance()
    {
        // Inheritance is refreshed only for layers in the Active state; any other state skips both
        // the base call and the items.
        if (ResourceState.Active != this.State)
        {
            return;
        }
        base.UpdateInheritance();

        for (int i = 0; i < assets.Count; i++)
        {
            assets[i].UpdateInheritance();
        }
    }

	/// <summary>
	/// The base call runs first, so the parent layer structure is settled before items are copied
	/// from the inherited layer.
	/// </summary>
	public override void InheritAll(Boolean _fromNewRoom = true)
    {
		base.InheritAll(_fromNewRoom); // for parent layers

        // Nothing is copied when there is no project or while it is saving, but the loop at the
        // end still reaches existing items.
        if (null != project)
        {
            if (!project.isSaving)
            {
                var iLayer = inheritedLayer as GMRAssetLayer;
                if (null != iLayer)
                {
                    List<GMRItem> newAssets = null;
                    foreach (var iItem in iLayer.assets)
                    {
                        // An inherited item is skipped if this layer has one with the same name,
                        // or one already linked to it through inheritedItem; this stops duplicates
                        // on repeated calls.
                        if (null == assets.Find(x => iItem.name == x.name) &&
                            null == assets.Find(x => iItem == x.inheritedItem))
                        {
                            // The copy keeps the inherited name, is parented here, and is
                            // post-deserialised before its own inheritance is updated.
                            var thisItem = iItem.Duplicate(true) as GMRItem;
                            thisItem.name = iItem.name;
                            thisItem.parent = this;
                            thisItem.PostDeserialise(project);
                            thisItem.UpdateInheritance();

                            // The working list is created only on the first addition, so when
                            // nothing is missing the assets property is never reassigned.
                            if (null == newAssets)
                            {
                                newAssets = new List<GMRItem>(assets);
                            }
                            newAssets.Add(thisItem);
                        }
                    }
                    if (null != newAssets)
                    {
                        assets = newAssets.ToResourceList();
                    }
                }
            }
        }

        // This loop also reaches items added just above.
        foreach (var it in assets)
        {
            it.InheritAll(_fromNewRoom);
        }
    }

    internal override void RemoveInheritance()
    {
        for (int i = 0; i < assets.Count; i++)
        {
            assets[i].RemoveInheritance();
        }
        base.RemoveInheritance();
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

		var items = new List<GMRItem>();
        foreach (var item in assets)
        {
			// Only items whose runtime type is exactly GMRItem are dropped; subclass instances are
			// parented and post-deserialised.
			if (item.GetType() == typeof(GMRItem))
			{
				items.Add(item);
			}
			else
			{
				item.parent = this;
				item.PostDeserialise(_project);
			}
		}
		// get rid of invalid items
		foreach (var item in items)
		{
			assets.Remove(item);
		}
        UpdateInheritance();
        // References this layer gathered for patching are passed up to the parent's list.
        if (null != parent)
        {
            parent.m_refPatchList.AddRange(m_refPatchList);
        }
        RemoveBadReferences();
    }

    protected override void SetIChangeableOwners()
    {
        base.SetIChangeableOwners();
        if (null != assets)
        {
            assets.Owner = this;
        }
    }

    public override void Restore()
    {
        foreach (var thisAsset in assets)
        {
            thisAsset.Restore();
        }
        // do for base (children)
        base.Restore();
    }

    public override void Delete()
    {
        foreach (var thisAsset in assets)
        {
            thisAsset.Delete();
        }
        // do for base (children)
        base.Delete();
    }

    public override Boolean ContainsChildren()
    {
        return false;
    }

    public override bool ContainsSubResources()
    {
        return true;
    }

    public override System.Collections.Generic.IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, Boolean _recursive)
    {
        var sub = new List<ResourceBase>();
        foreach (var it in layers)
        {
            sub.Add(it);
            if (_recursive)
            {
                sub.AddRange(it.GetResources(_sort, _recursive));
            }
        }
        foreach (var it in assets)
        {
            sub.Add(it);
        }
        return _sort(sub);
    }

    public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        // Search order is the layer's own name, then the first item with a matching name, then
        // each sub-layer by name and, if recursive, inside it.
        if (_resourceName == name)
        {
            _res = this;
            return true;
        }

        var item = assets.Find(x => x.name == _resourceName);
        if (null != item)
        {
            _res = item;
            return true;
        }

        foreach (var lay in layers)
        {
            if (_resourceName == lay.name)
            {
                _res = lay;
                return true;
            }
            if (_recursive && lay.GetResource(_resourceName, _resourcePath, _recursive, out _res))
            {
                return true;
            }
        }

        _res = null;
        return false;
    }

    override internal void RemoveDeletedItem(GMRItem _item)
    {
        if (null != _item)
        {
            if (assets.Remove(_item))
            {
                // Assigning the list to itself sends it through the setter, so the change is
                // reported even though the reference is unchanged.
                this.assets = this.assets;
            }
        }
    }
}
}
