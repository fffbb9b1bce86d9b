/*
 * Turns PackageInfo objects into the resolver's unconnected nodes, each keyed by scoped name and
 * version, and asks DependencyGraph to build a graph from them. A null result from TryBuild is
 * passed straight back to the caller.
 */
using DependencyResolver;

namespace SolbeTec.Plugins.PackageManager;

public static class DependencyResolving
{
    public static DependencyGraph? TryBuildDependencyGraphFromPackages(IEnumerable<PackageInfo> packages)
    {
        var unconnectedNodes = packages.Select(PackageToUnconnectedNode).ToList();
        return DependencyGraph.TryBuild(unconnectedNodes);
    }

    public static UnconnectedNode PackageToUnconnectedNode(PackageInfo packageInfo)
    {
        // Null Dependencies becomes an empty list, so every node gets a non-null dependency list.
        var dependencies = packageInfo.Dependencies != null
            ? packageInfo.Dependencies.Select(PackageDependencyToNodeDependency).ToList()
            : [];

        return new UnconnectedNode(packageInfo.PackageName.ScopedName, packageInfo.Version, dependencies);
    }

    public static Dependency PackageDependencyToNodeDependency(PackageDependency packageDependency)
    {
        // A dependency is identified by scoped name alone, matching the node identity used above.
        return new Dependency(packageDependency.Name.ScopedName, packageDependency.VersionRange);
    }
}
