/*
 * Pairs a dependent package's name with the names of the packages it depends on; both are set once
 * in the constructor and are read-only afterwards.
 */
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManager;

public class GetInstalledDependencyResult
{
    public PackageName DependentPackageName { get; }
    public IReadOnlyList<PackageName> DependencyPackageNames { get; }

    public GetInstalledDependencyResult(PackageName dependentPackageName, IReadOnlyList<PackageName> dependencyPackageNames)
    {
        DependentPackageName = dependentPackageName;
        DependencyPackageNames = dependencyPackageNames;
    }
}
