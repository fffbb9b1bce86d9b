using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents an asset layer.
    /// </summary>
    [DataContract]
    public class GMRAssetLayer : GMRLayer, IResourceContainer
    {
        #region Serialising Properties

        /// <summary>
        /// The assets.
        /// </summary>
        [DataMember]
        [Inspectable("Inspector_RoomLayerAssets", Order = 100, CustomLayout = "Inspector_RoomLayer_Assets", AllowCoalesce = false)]
        public ResourceList<GMRItem> assets
        {
            // The getter goes through GetValue, so reads of the list follow whatever GetValue does
            // with the stored field.
            get { return GetValue(mAssets); }
            // Raises a change even when the same list is assigned again, which RemoveDeletedItem
            // relies on to refresh watchers after an in-place removal.
            set { SetValueAndAlwaysThrowChange(value, ref mAssets); }
        }
        ResourceList<GMRItem> mAssets = new ResourceList<GMRItem>();

        #endregion
        #region Global Static Functions

        /// <summary>
        /// Checks if a particular DataType can be added to this layer type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static bool LayerAcceptsType(Type type)
        {
            //Sprites, sequences, and particle systems.
            return  type == typeof(GMSprite) ||
                    type == typeof(GMSequence) ||
                    type == typeof(GMParticleSystem);
        }

        #endregion
        #region Inheritance

        /// <summary>
        /// Updates the inheritance links.
        /// </summary>
        public override void UpdateInheritance()
        {
            // Links are only rebuilt while the layer is active; in any other state this call does
            // nothing, including for the assets.
            if (ResourceState.Active != State) return;

            //Check if there are any conflicts with inheritance.
            base.UpdateInheritance();

            //Fix the inheritance for the children.
            for (int i = 0; i < assets.Count; ++i)
            {
                // Children run after the base so they see this layer's up-to-date inheritedLayer
                // when looking up their own inherited item.
                assets[i].UpdateInheritance();
            }
        }

        /// <summary>
        /// Attempts to inherit all settings and resources from its parent.
        /// </summary>
        /// <param name="_fromNewRoom">Passed on to the base layer and the assets.</param>
        public override void InheritAll(bool _fromNewRoom = true)
        {
            //Update the base.
            base.InheritAll(_fromNewRoom);

            //Inherit all missing assets from the inherited asset layer (Re-instance extinct ones).
            if (project != null && !project.isSaving)
            {
                // Nothing is copied when there is no parent layer or when the parent is not an
                // asset layer.
                GMRAssetLayer assLayer = inheritedLayer as GMRAssetLayer;
                List<GMRItem> list = null;
                if (assLayer != null)
                {
                    foreach (var asset in assLayer.assets)
                    {
                        // A parent asset is skipped if a local one already has its name or already
                        // links to it, so repeated calls never add duplicates.
                        if (assets.Find(x => asset.name == x.name) == null &&
                            assets.Find(x => asset == x.inheritedItem) == null)
                        {
                            //Duplicate.
                            GMRItem item = asset.Duplicate(true) as GMRItem;

                            //Re-instance.
                            item.name = asset.name;
                            // The parent must be set before PostDeserialise so the copy resolves
                            // against this layer and its project.
                            item.parent = this;
                            item.PostDeserialise(project);
                            item.UpdateInheritance();

                            // The copy of the list is made only on the first missing asset, so an
                            // unchanged layer never reassigns assets and raises no change.
                            if (list == null) list = new List<GMRItem>(assets);
                            list.Add(item);
                        }
                    }

                    //Update the list.
                    if (list != null)
                    {
                        // Assigning the whole list at once raises a single change for all the
                        // added assets.
                        assets = list.ToResourceList();
                    }
                }
            }

            //Inherit all children.
            foreach (var asset in assets)
            {
                // This runs even while saving or without a project, so children still inherit when
                // no assets are copied.
                asset.InheritAll(_fromNewRoom);
            }
        }

        /// <summary>
        /// Removes any links to inherited objects.
        /// </summary>
        internal override void RemoveInheritance()
        {
            //Remove inheritance for this layer and the children.
            for (int i = 0; i < assets.Count; ++i)
            {
                // Children are unlinked before the base drops the layer link they were resolved
                // through.
                assets[i].RemoveInheritance();
            }
            base.RemoveInheritance();
        }

        #endregion
        #region Serialise / Deserialise

        /// <summary>
        /// After loading, sets each asset's parent, finishes their loading, then relinks
        /// inheritance, merges reference patches into the parent and prunes references.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            //Update depth etc. first.
            base.PostDeserialise(_project);

            //Update the asset parents.
            foreach (var asset in assets)
            {
                //Update the parent (and project).
                asset.parent = this;

                //Update the deserialisation.
                asset.PostDeserialise(_project);
            }

            //Fix inheritance.
            UpdateInheritance();

            //Add to a patch list.
            parent?.m_refPatchList.AddRange(m_refPatchList);

            //Clean up the ref list.
            RemoveBadReferences();
        }

        #endregion
        #region Backup and Restore

        /// <summary>
        /// The asset list reports its changes through this layer, so it must be re-owned whenever
        /// the owners are set.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            //Set this object as the owner.
            base.SetIChangeableOwners();

            //Set the owners.
            if (assets != null) assets.Owner = this;
        }

        /// <summary>
        /// Restores this layer. 
        /// </summary>
        public override void Restore()
        {
            //Restore all the assets.
            foreach (var asset in assets) asset.Restore();

            //Restore the base.
            base.Restore();
        }

        #endregion
        #region Resource Functions

        /// <summary>
        /// Assets are deleted before the layer itself.
        /// </summary>
        public override void Delete()
        {
            foreach (var asset in assets) asset.Delete();
            base.Delete();
        }

        /// <summary>
        /// Checks if this layer contains child assets/layers.
        /// </summary>
        /// <returns></returns>
        public override bool ContainsChildren()
        {
            // Assets count as sub-resources, not children, so this is false while
            // ContainsSubResources is true.
            return false;
        }

        /// <summary>
        /// Checks if this layer contains child resources or subresources.
        /// </summary>
        /// <returns></returns>
        public override bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Gets the child resources.
        /// </summary>
        /// <param name="_sort">The sort function.</param>
        /// <param name="_recursive">If you should go deeper into the child layers.</param>
        /// <returns></returns>
        public override IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // Child layers and their resources come first, then this layer's assets, and the sort
            // delegate orders the combined list.
            List<ResourceBase> res_list = new List<ResourceBase>();
            foreach (var layer in layers)
            {
                res_list.Add(layer);
                if (_recursive) res_list.AddRange(layer.GetResources(_sort, _recursive));
            }
            foreach (var asset in assets) res_list.Add(asset);
            return _sort(res_list);
        }

        public override bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // The order of checks is this layer's name, then an asset, then each child layer, so
            // with a shared name the first match wins.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            GMRItem asset = assets.Find(x => x.name == _resourceName);
            if (asset != null)
            {
                _res = asset;
                return true;
            }
            foreach (var layer in layers)
            {
                if (_resourceName == layer.name)
                {
                    _res = layer;
                    return true;
                }
                // Deeper search happens only when recursive, one child layer after another.
                if (_recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                {
                    return true;
                }
            }
            _res = null;
            return false;
        }

        /// <summary>
        /// A null item, or one not in the list, changes nothing and raises no event.
        /// </summary>
        internal override void RemoveDeletedItem(GMRItem _item)
        {
            if (_item != null && assets.Remove(_item))
            {
                //Refresh the list for the IChangeables.
                assets = assets;
            }
        }
        #endregion
    }
}
