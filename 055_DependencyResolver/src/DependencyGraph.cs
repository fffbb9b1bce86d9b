/*
 * Turns a flat list of declared packages into a linked graph and works out an order in which to
 * load them. Build creates one ConnectedNode per input, then resolves each declared dependency to
 * a concrete node and links the two both ways. TryBuild hides any failure during that step behind
 * a null result. IsCyclic and LoadOrder share one cached depth-first walk, which runs on whichever
 * of the two is read first.
 */
using System.Diagnostics.CodeAnalysis;
using Semver;

namespace DependencyResolver;

public class DependencyGraph
{
    public bool HasCalculatedIsCyclic { get; private set; } = false;

    private bool _isCyclic;
    private IReadOnlyList<ConnectedNode>? _loadOrder;

    /// <summary>
    /// Both this getter and LoadOrder run the walk once and then reuse the cached flag and order.
    /// </summary>
    public bool IsCyclic
    {
        get
        {
            if (HasCalculatedIsCyclic) return _isCyclic;

            _loadOrder = TryGetValidLoadOrder();
            _isCyclic = _loadOrder == null;
            HasCalculatedIsCyclic = true;

            return _isCyclic;
        }
    }

    /// <summary>
    /// On a cyclic graph the cached order stays null, so callers should check IsCyclic before
    /// reading this.
    /// </summary>
    public IReadOnlyList<ConnectedNode> LoadOrder
    {
        get
        {
            if (HasCalculatedIsCyclic) return _loadOrder!;

            _loadOrder = TryGetValidLoadOrder();
            _isCyclic = _loadOrder == null;
            HasCalculatedIsCyclic = true;

            return _loadOrder!;
        }
    }

    private Dictionary<int, ConnectedNode> ConnectedNodes { get; }

    private DependencyGraph(Dictionary<int, ConnectedNode> connectedNodes)
    {
        ConnectedNodes = connectedNodes;
    }

    /// <summary>
    /// Returns null whenever Build throws, for example on duplicate nodes or a dependency that
    /// nothing satisfies.
    /// </summary>
    public static DependencyGraph? TryBuild(
        IReadOnlyList<UnconnectedNode> nodes)
    {
        try
        {
            return Build(nodes);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The key must be built the same way as the keys Build stores, or a node that exists will not
    /// be found.
    /// </summary>
    public ConnectedNode? FindNode(string name, SemVersion version)
    {
        int connectedNodesHash = System.HashCode.Combine(name, version);
        ConnectedNodes.TryGetValue(connectedNodesHash, out var node);

        return node;
    }

    private static DependencyGraph Build(
        IReadOnlyList<UnconnectedNode> nodes)
    {
        var nameToConnectedNodesMap = new Dictionary<string, List<ConnectedNode>>();
        var connectedNodesMap = new Dictionary<int, ConnectedNode>();

        foreach (var node in nodes)
        {
            var connectedNode = new ConnectedNode(node.Name, node.Version);
            if (!nameToConnectedNodesMap.TryGetValue(connectedNode.Name, out var connectedNodes))
            {
                connectedNodes = new List<ConnectedNode>();
                nameToConnectedNodesMap.Add(connectedNode.Name, connectedNodes);
            }

            connectedNodes.Add(connectedNode);
            // A second input with the same hash makes Add throw, and TryBuild then returns null.
            connectedNodesMap.Add(connectedNode.GetHashCode(), connectedNode);
        }

        // Each version list is sorted in ascending order, so the first satisfying candidate below
        // is the lowest matching version.
        foreach (var connectedNodes in nameToConnectedNodesMap.Values)
            connectedNodes.Sort((node, other) =>
                node.Version.CompareSortOrderTo(other.Version));

        foreach (var node in nodes)
        {
            var connectedNodeHash = node.GetHashCode();
            // This lookup only succeeds if an UnconnectedNode hashes the same as the ConnectedNode
            // made from it.
            var connectedNode = connectedNodesMap[connectedNodeHash];
            foreach (var dependency in node.Dependencies)
            {
                if (!nameToConnectedNodesMap.TryGetValue(dependency.Name, out var connectedDependencies)) 
                    throw new Exception($"Could not find a node matching {dependency.Name} for node {node.Name}");

                var hasFoundDependencyMatch = false;
                // Only the first candidate that IsSatisfiedBy accepts is linked. For example, with
                // 1.0.0, 1.2.0 and 2.0.0 present and a requirement met by both 1.x versions, only
                // 1.0.0 is linked.
                foreach (var connectedDependency in connectedDependencies)
                {
                    if (!dependency.IsSatisfiedBy(connectedDependency.Name, connectedDependency.Version))
                        continue;

                    connectedNode.Dependencies.Add(connectedDependency);
                    connectedDependency.Dependents.Add(connectedNode);
                    hasFoundDependencyMatch = true;
                    break;
                }

                if (!hasFoundDependencyMatch)
                    throw new Exception($"Could not find a dependency matching {dependency.Name} for node {node.Name}");
            }
        }

        return new DependencyGraph(connectedNodesMap);
    }

    /// <summary>
    /// Does a depth-first walk and adds each node after all of its dependencies, so A→B→C gives C,
    /// B, A. Each top-level start gets a fresh path set, and nodes already placed are skipped.
    /// </summary>
    private IReadOnlyList<ConnectedNode>? TryGetValidLoadOrder()
    {
        var loadOrder = new List<ConnectedNode>();
        var addedNodes = new HashSet<ConnectedNode>();

        foreach (var loadOrderNode in ConnectedNodes.Values)
        {
            if (addedNodes.Contains(loadOrderNode))
                continue;

            if (!IsValid(loadOrderNode, new HashSet<ConnectedNode>()))
                return null;
        }

        return loadOrder;

        // visitedNodes holds the nodes on the current path. For A→B→A, the call for B reaches A
        // while A is still on the path, so every call returns false and the result is null.
        bool IsValid(ConnectedNode node, HashSet<ConnectedNode> visitedNodes)
        {
            // We have a circular dependency
            if (visitedNodes.Contains(node))
                return false;

            // We've found our first node
            if (node.Dependencies.Count == 0)
            {
                loadOrder.Add(node);
                addedNodes.Add(node);
                return true;
            }

            visitedNodes.Add(node);

            foreach (var dependency in node.Dependencies)
            {
                // We've already visited or added this node - we can skip it
                if (addedNodes.Contains(dependency))
                    continue;

                if (!IsValid(dependency, visitedNodes))
                    return false;
            }

            // Keeps the set equal to the current path once this node's dependencies have been
            // placed.
            visitedNodes.Remove(node);

            loadOrder.Add(node);
            addedNodes.Add(node);
            return true;
        }
    }
}
