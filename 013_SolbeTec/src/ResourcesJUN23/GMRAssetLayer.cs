/*
 * Room layer that holds a list of placed items (assets) next to the sublayers it gets from its
 * base class. Each lifecycle override does the base work and also applies the same step to every
 * asset. InheritAll copies any parent-layer asset that has no counterpart here. PostDeserialise
 * sets each asset's parent before deserialising it, then updates inheritance and passes reference
 * patches upward. GetResources and GetResource search this layer, its assets and its sublayers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMRAssetLayer : GMRLayer, IResourceContainer
    {
        private ResourceList<GMRItem> mAssets = new ResourceList<GMRItem>();

        [DataMember]
        [Inspectable("Inspector_RoomLayerAssets", Order = 100, CustomLayout = "Inspector_RoomLayer_Assets", AllowCoalesce = false)]
        public ResourceList<GMRItem> assets
        {
            get { return GetValue(mAssets); }
            // RemoveDeletedItem assigns the same list back through this setter after removing an
            // item. That reassignment is how the removal gets announced.
            set { SetValueAndAlwaysThrowChange(value, ref mAssets); }
        }

        /// <summary>
        /// Types are compared exactly, so a subclass of one of these three types is not accepted.
        /// </summary>
        public static bool LayerAcceptsType(Type type)
        {
            return type == typeof(GMSprite)
                || type == typeof(GMSequence)
                || type == typeof(GMParticleSystem);
        }

        public override void UpdateInheritance()
        {
            // A layer that is not active skips the base update and all of its assets.
            if (State != ResourceState.Active) return;
            base.UpdateInheritance();
            for (int i = 0; i < assets.Count; i++)
                assets[i].UpdateInheritance();
        }

        public override void InheritAll(bool _fromNewRoom = true)
        {
            // Example: the parent layer holds A and B, and this layer holds A and C, where
            // C.inheritedItem is B. Nothing is copied. If this layer held only A, B would be
            // duplicated and the list would become [A, B].
            base.InheritAll(_fromNewRoom);
            // only is project is not null  & we're not saving
            if (project != null && !project.isSaving)
            {
                // get parent layer
                if (inheritedLayer is GMRAssetLayer _asLay)
                {
                    // loop through the parent assets
                    List<GMRItem> tmp = null;
                    // New items go into a copy of the list, not into assets, so the collection
                    // being enumerated here is never modified. The copy is assigned once at the
                    // end, which raises a single change.
                    foreach (GMRItem asset in _asLay.assets)
                    {
                        // if parent asset does not exist in child asset list
                        if (assets.Find(x => (asset.name == x.name)) == null &&
                            assets.Find(x => (asset == x.inheritedItem)) == null) // check if inheritance (name-agnostic)
                        {
                            // duplicate the asset
                            GMRItem newAss = asset.Duplicate(true) as GMRItem;
                            // copy name
                            newAss.name = asset.name;
                            // assign it to this layer
                            newAss.parent = this;
                            // run post desericalise (important)
                            newAss.PostDeserialise(project);
                            // update inheritance
                            newAss.UpdateInheritance();
                            // create the copy of the list on first use
                            if (tmp == null)
                                tmp = new List<GMRItem>(assets);
                            tmp.Add(newAss);
                        }
                    }
                    if (tmp != null)
                    {
                        // if any assets have been added
                        assets = tmp.ToResourceList();
                    }
                }
            }
            // loop through current items
            foreach (GMRItem refSprite in assets)
                refSprite.InheritAll(_fromNewRoom);
        }

        /// <summary>
        /// Items drop their inheritance before the layer drops its own.
        /// </summary>
        internal override void RemoveInheritance()
        {
            for (int i = 0; i < assets.Count; i++)
                assets[i].RemoveInheritance();
            base.RemoveInheritance();
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            foreach (GMRItem item in assets)
            {
                // Parent must be set before the item's PostDeserialise. The item pushes its
                // reference patches into its parent's list during that call.
                item.parent = this;
                item.PostDeserialise(_project);
            }

            /** It has been made into a function to allow each layer type to have its own seperate override
                for updating inheritance as they each have unique assets which have further children.
            */
            UpdateInheritance();

            // Runs after the assets, so the patches they added here are passed up together with
            // this layer's own.
            parent?.m_refPatchList.AddRange(m_refPatchList);
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (assets != null) assets.Owner = this;
        }

        public override void Restore()
        {
            foreach (GMRItem asset in assets)
                asset.Restore();
            base.Restore();
        }

        public override void Delete()
        {
            foreach (GMRItem asset in assets)
                asset.Delete();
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
        /// Each sublayer is added and, when recursive, followed by its own resources. Assets come
        /// after all sublayers. The sort delegate receives the whole flat list.
        /// </summary>
        public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive = true)
        {
            List<ResourceBase> pResourceList = new List<ResourceBase>();
            foreach (GMRLayer layer in layers)
            {
                pResourceList.Add(layer);
                if (_recursive)
                    pResourceList.AddRange(layer.GetResources(_sort, _recursive));
            }
            foreach (GMRItem asset in assets)
                pResourceList.Add(asset);
            return _sort(pResourceList);
        }

        /// <summary>
        /// Match order: this layer's own name, then the first asset with the name, then each
        /// sublayer's name, then a recursive search inside that sublayer.
        /// </summary>
        public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            var asset = assets.Find(x => x.name == _resourceName);
            if (asset != null)
            {
                _res = asset;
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
                    return true;
            }
            _res = null;
            return false;
        }

        internal override void RemoveDeletedItem(GMRItem _item)
        {
            // Remove returns false for an item that is not in the list, in which case no change is
            // raised.
            if (_item != null && assets.Remove(_item))
                assets = assets;
        }
    }
}
