/*
 * Holds a name, a version and the dependency requirements it declares. DependencyGraph.Build turns
 * a list of these into linked ConnectedNode objects.
 */
using Semver;

namespace DependencyResolver;

public sealed class UnconnectedNode : Node
{
    public IReadOnlyList<Dependency> Dependencies { get; }

    public UnconnectedNode(string name, SemVersion version, IReadOnlyList<Dependency> dependencies) 
        : base(name, version)
    {
        Dependencies = dependencies;
    }

    public UnconnectedNode(string name, SemVersion version) : base(name, version)
    {
        Dependencies = new List<Dependency>();
    }
}
