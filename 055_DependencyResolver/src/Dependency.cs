using Semver;

namespace DependencyResolver;

/// <summary>
/// A requirement on a package by name, for any version within a range.
/// </summary>
public sealed class Dependency
{
    public string Name { get; }
    private readonly SemVersionRange _versionRange;

    public Dependency(string name, SemVersionRange versionRange)
    {
        Name = name;
        _versionRange = versionRange;
    }

    public bool IsSatisfiedBy(string name, SemVersion version)
    {
        return Name == name && _versionRange.Contains(version);
    }
}
