using System;
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Resources
{
    /// <summary>
    /// What the asset explorer lists (no file declares the class; written from its callers): resources of the types,
    /// passing the filter, after the extra items.
    /// </summary>
    public class ResourceListViewParams
    {
        public object Owner { get; }
        public Type[] ResourceTypes { get; }
        public string LocalisationCaption { get; set; }
        /// <summary>The gadget the explorer opens from (and gives the focus back to).</summary>
        public GUIBase FocusParent { get; set; }
        public Func<ResourceBase, bool> FilterFunction { get; set; }
        public List<ListViewItem> ExtraListItems { get; set; }

        public ResourceListViewParams(object _owner, Type[] _resourceTypes)
        {
            Owner = _owner;
            ResourceTypes = _resourceTypes;
        }
    }
}
