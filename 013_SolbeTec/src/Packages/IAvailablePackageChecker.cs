using Semver;

namespace SolbeTec.Packages
{
    /// <summary>
    /// What the IDE asks of the package manager about a package (IDE.AvailablePackageChecker): whether a version in
    /// the range is installed, or queued or being installed.
    /// </summary>
    public interface IAvailablePackageChecker
    {
        bool PackageIsInstalling(string packageName, SemVersionRange versionRange);

        bool PackageIsInstalled(string packageName, SemVersionRange versionRange);
    }
}
