using System;
using System.IO;
using System.Reflection;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Serialization.JsonFormat;
using Semver;

namespace CorePlugins
{
    /// <summary>
    /// An assembly entry from plugin metadata, with its path resolved against the folder of the
    /// metadata file.
    /// </summary>
    public class GmAssembly: IEquatable<GmAssembly>
    {
        #region Required fields

        // The name of the assembly.
        public required string Name { get; init; }
        // The version as specified in the metadata.
        public required SemVersion Version { get; init; }
        // The path to the assembly file.
        public required string Path { get; init; }

        #endregion

        #region Unused intentionally fields

        /// <summary>
        /// The loaded assembly, if it has been loaded.
        /// </summary>
        public Assembly? Assembly { get; set; } = null;

        /// <summary>
        /// Whether the assembly has been loaded.
        /// </summary>
        public bool IsLoaded => Assembly != null;

        /// <summary>
        /// The checksum of the assembly.
        /// </summary>
        public string? Checksum { get; init; }

        /// <summary>
        /// The source metadata of the assembly.
        /// </summary>
        private GmAssemblyMetadata Metadata { get; init; }

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps both the source metadata and the parse error, so a caller can report which entry's
        /// version string failed.
        /// </summary>
        public class AssemblyVersionParseError : Error
        {
            public GmAssemblyMetadata Metadata { get; }
            public VersionParseError Error { get; }

            const string ErrorTemplate = "Could not parse the version value of metadata {0} - {1}";

            public AssemblyVersionParseError(GmAssemblyMetadata metadata, VersionParseError error):
                base(String.Format(ErrorTemplate, metadata.Name, error))
            {
                Metadata = metadata;
                Error = error;
            }
        }

        /// <summary>
        /// Attempt to retrieve a valid GmAssembly object from the given metadata.
        /// </summary>
        /// <param name="metadata">Assembly metadata</param>
        /// <param name="metadataPath">Path to the plugin's metadata file, required to get the dll path</param>
        /// <returns>The GmAssembly object if successful, otherwise the error</returns>
        public static Result<GmAssembly> TryFromMetadata(GmAssemblyMetadata metadata, string metadataPath)
        {
            SemVersion version;
            try
            {
                // Only major is required; "1" parses as 1.0.0 and surrounding whitespace is
                // allowed.
                version = SemVersion.Parse(metadata.Version, SemVersionStyles.AllowWhitespace | SemVersionStyles.OptionalMinorPatch);
            }
            catch (System.Exception e)
            {
                return new AssemblyVersionParseError(metadata, new(metadata.Version, e));
            }

            string? dllPath;
            try
            {
                string? metadataRootDir = System.IO.Path.GetDirectoryName(metadataPath);
                // A bare file name with no folder part is rejected here rather than combined
                // against the working directory.
                if (string.IsNullOrEmpty(metadataRootDir))
                {
                    return new Error($"Could not get directory name for {metadataPath}");
                }

                // If metadata.Path is absolute, Combine returns it as it is and the metadata
                // folder is ignored.
                dllPath = System.IO.Path.Combine(metadataRootDir, metadata.Path);
                if (string.IsNullOrEmpty(dllPath))
                {
                    return new Error($"GmAssembly {metadata.Name} must have a valid path");
                }
            }
            catch (System.Exception e)
            {
                // Combine throws on a null path, so a missing path ends up as this error.
                return new Error($"GmAssembly {metadata.Name} has an invalid path - {e.Message}");
            }

            return new GmAssembly
            {
                Metadata = metadata,
                Name = metadata.Name,
                Version = version,
                Path = dllPath,
                Checksum = metadata.Checksum,
            };
        }
        #endregion

        #region Equality

        public override bool Equals(object? obj)
        {
            return Equals(obj as GmAssembly);
        }

        public bool Equals(GmAssembly? other)
        {
            if (other == null)
            {
                return false;
            }

            // Checksum is part of equality but not of the hash; that still holds, because equal
            // objects always hash the same.
            return Name == other.Name && Version.Equals(other.Version)
                && Path == other.Path && string.Equals(Checksum, other.Checksum);
        }
        public override int GetHashCode()
        {
            return System.HashCode.Combine(Name, Version, Path);
        }

        #endregion

        public override string ToString()
        {
            return $"{Name} {Version}";
        }
    }
}
