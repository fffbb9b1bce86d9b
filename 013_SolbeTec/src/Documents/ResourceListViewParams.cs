using System;
using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Explorer
{
    /// <summary>What an asset explorer popup lists: the resource types or resources allowed, a filter, and its extra entries.</summary>
    public class ResourceListViewParams
    {
        public object Ide { get; }
        public Type[] AllowedAssetTypes { get; }
        public ResourceBase[] AllowedAssetInstances { get; }
        public GUIBase FocusParent { get; set; }
        public bool AddNone { get; set; } = true;
        public bool AddNew { get; set; } = true;
        public Action<ResourceBase> AddNewResourceCallback { get; set; }
        public Func<ResourceBase, bool> FilterFunction { get; set; }

        public ResourceListViewParams(object ide, Type[] allowedAssetTypes, ResourceBase[] allowedAssetInstances)
        {
            Ide = ide;
            AllowedAssetTypes = allowedAssetTypes;
            AllowedAssetInstances = allowedAssetInstances;
        }
    }
}
