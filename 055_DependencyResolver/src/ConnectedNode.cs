/*
 * Graph vertex for one name and version, holding links both to the nodes it needs and to the nodes
 * needing it.
 */
using Semver;

namespace DependencyResolver;

public sealed class ConnectedNode : Node
{
    public List<ConnectedNode> Dependencies { get; }
    public List<ConnectedNode> Dependents { get; }

    public ConnectedNode(string name, SemVersion version) : base(name, version)
    {
        Dependencies = new List<ConnectedNode>();
        Dependents = new List<ConnectedNode>();
    }
}
