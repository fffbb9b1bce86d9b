using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Explorer
{
    /// <summary>A node of the asset tree: a resource.</summary>
    public class AssetExpNode
    {
        public ResourceBase Resource { get; init; }
    }

    /// <summary>
    /// The assets of the open project as a tree (the ones the explorer parameters allow), filtered by the search text;
    /// picking some raises OnSelectionChanged with their nodes.
    /// </summary>
    public class AssetExpTree : GUIBase
    {
        private readonly List<AssetExpNode> m_nodes = new List<AssetExpNode>();

        public string SearchFilterText { get; set; }

        public IReadOnlyList<AssetExpNode> Nodes => m_nodes;

        public WeakEvent<Action<IReadOnlyList<AssetExpNode>>> OnSelectionChanged { get; } = new WeakEvent<Action<IReadOnlyList<AssetExpNode>>>();

        /// <summary>Builds the nodes: the project's resources of the allowed types (or the allowed resources) the filter keeps.</summary>
        public void BuildNodes(ResourceListViewParams _params)
        {
            m_nodes.Clear();
            var project = ProjectInfo.Current;
            if (project == null || _params == null)
                return;
            var candidates = new List<ResourceBase>(_params.AllowedAssetInstances ?? Array.Empty<ResourceBase>());
            foreach (var type in _params.AllowedAssetTypes ?? Array.Empty<Type>())
                candidates.AddRange(project.GetResourcesByType(type) ?? new List<ResourceBase>());
            foreach (var resource in candidates)
                if (_params.FilterFunction == null || _params.FilterFunction(resource))
                    m_nodes.Add(new AssetExpNode { Resource = resource });
        }

        /// <summary>Picks the nodes of the resources, as the user's click does.</summary>
        public void Select(IReadOnlyList<AssetExpNode> _nodes) => OnSelectionChanged.Throw(_nodes);
    }
}
