using System;
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Resources
{
    /// <summary>
    /// What an asset explorer popup lists (no file declares the class; written from its callers, which all import
    /// SolbeTec.Resources): the resources of the allowed types or the allowed resources, passing the filter, after the
    /// extra entries.
    /// </summary>
    public class ResourceListViewParams
    {
        public object Ide { get; }
        public Type[] AllowedAssetTypes { get; }
        public ResourceBase[] AllowedAssetInstances { get; }
        /// <summary>The explorer's caption (a localisation key).</summary>
        public string LocalisationCaption { get; set; }
        /// <summary>The gadget the explorer opens from (and gives the focus back to).</summary>
        public GUIBase FocusParent { get; set; }
        public bool AddNone { get; set; } = true;
        public bool AddNew { get; set; } = true;
        public Action<ResourceBase> AddNewResourceCallback { get; set; }
        public Func<ResourceBase, bool> FilterFunction { get; set; }
        /// <summary>Entries listed before the resources (e.g. the prefab builder's room layers).</summary>
        public List<ListViewItem> ExtraListItems { get; set; }

        public ResourceListViewParams(object ide, Type[] allowedAssetTypes)
            : this(ide, allowedAssetTypes, null)
        {
        }

        public ResourceListViewParams(object ide, Type[] allowedAssetTypes, ResourceBase[] allowedAssetInstances)
        {
            Ide = ide;
            AllowedAssetTypes = allowedAssetTypes;
            AllowedAssetInstances = allowedAssetInstances;
        }
    }
}
