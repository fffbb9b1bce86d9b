using System;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Serialization.JsonFormat;
using Semver;

namespace CorePlugins
{
    /// <summary>
    /// A named requirement on another plugin, given as a version range rather than an exact
    /// version.
    /// </summary>
    public class GMPluginDependency
    {
        public required string Name { get; init; }

        public required SemVersionRange Version { get; init; }

        /// <summary>
        /// Starts as null; it is only set from outside this type.
        /// </summary>
        public GmPlugin? Plugin { get; set; } = null;

        internal GmPluginDependencyMetadata Metadata { get; init;}

        public class DependencyVersionParseError : Error
        {
            public GmPluginDependencyMetadata Metadata { get; }
            public VersionParseError Error { get; }

            const string ErrorTemplate = "Could not parse the version value of metadata {0} - {1}";

            public DependencyVersionParseError(GmPluginDependencyMetadata metadata, VersionParseError error) : base(String.Format(ErrorTemplate, metadata.Name, error))
            {
                Metadata = metadata;
                Error = error;
            }
        }

        /// <summary>
        /// Attempt to retrieve a valid GMPluginDependency object from the given metadata.
        /// </summary>
        /// <param name="metadata">Dependency metadata</param>
        /// <returns>The GMPluginDependency object if successful, otherwise the error</returns>
        public static Result<GMPluginDependency> TryFromMetadata(GmPluginDependencyMetadata metadata)
        {
            SemVersionRange version;
            try
            {
                // Prerelease versions match the range, build metadata is allowed, and "1" is read
                // as 1.0.0.
                version = SemVersionRange.Parse(metadata.Version, SemVersionRangeOptions.AllowMetadata | SemVersionRangeOptions.IncludeAllPrerelease | SemVersionRangeOptions.OptionalMinorPatch);
            }
            catch(System.Exception e)
            {
                return new DependencyVersionParseError(metadata, new(metadata.Version, e));
            }

            return new GMPluginDependency
            {
                Metadata = metadata,
                Name = metadata.Name,
                Version = version,
            };
        }

        /// <summary>
        /// Does this dependency name match and is the passed in plugin version satisfied by this dependency.
        /// </summary>
        /// <param name="plugin">Plugin under test.</param>
        /// <returns>True if valid.</returns>
        public bool IsSatisfiedBy(GmPlugin plugin)
        {
            // Names are compared exactly, including case.
            if (Name != plugin.Name)
            {
                return false;
            }

            return plugin.Version.Satisfies(Version);
        }

        public override string ToString()
        {
            return $"{Name} {Version}";
        }
    }
}
