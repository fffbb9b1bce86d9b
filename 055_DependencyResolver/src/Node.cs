using Semver;

namespace DependencyResolver;

/// <summary>
/// A package at one version. Nodes are equal, and hash alike, when name and version are.
/// </summary>
public abstract class Node : IEquatable<Node>
{
    public string Name { get; }
    public SemVersion Version { get; }

    protected Node(string name, SemVersion version)
    {
        Name = name;
        Version = version;
    }

    public bool Equals(Node? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Name == other.Name && Equals(Version, other.Version);
    }

    public override bool Equals(object? obj) => obj is Node other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Name, Version);
}
