using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.Serialization.JsonFormat;
using Semver;

namespace CorePlugins
{
    /// <summary>
    /// A bundle built from a metadata file: its version, its plugins and the feature flag that
    /// controls whether it can load.
    /// </summary>
    public class GmBundle: IEquatable<GmBundle>
    {
        #region Required fields

        /// <summary>
        /// The source metadata of the plugin.
        /// </summary>
        internal GmBundleMetadata Metadata { get; init; }

        /// <summary>
        /// The name of the bundle.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// A description of the bundle.
        /// </summary>
        public string? Description { get; init; }

        /// <summary>
        /// The version as specified in the metadata.
        /// </summary>
        public required SemVersion Version { get; init; }

        /// <summary>
        /// Set only inside this assembly; Equals compares this field, so a bundle's equality
        /// changes when it is loaded or unloaded.
        /// </summary>
        public bool IsLoaded { get; internal set; } = false;

        /// <summary>
        /// All plugins included in the bundle.
        /// </summary>
        public required List<GmPlugin> Plugins { get; init; }

        #endregion


        #region Unused

        /// <summary>
        /// Feature Flag that must be enabled for the bundle to be able to load
        /// </summary>
        public string? FeatureFlag { get; init; }

        /// <summary>
        /// Always stored as a full path, so comparisons with discovered paths do not depend on how
        /// the path was written.
        /// </summary>
        public required string MetadataPath { get; init; }

        public required string Author { get; init; }

        public string? Signature { get; init; }

        public string? Verify { get; init; }

        #endregion


        #region Constructors

        public class BundleVersionParseError : Error
        {
            public GmBundleMetadata Metadata { get; }
            public VersionParseError Error { get; }

            const string ErrorTemplate = "Could not parse the version value of metadata {0} - {1}";

            public BundleVersionParseError(GmBundleMetadata metadata, VersionParseError error) : base(String.Format(ErrorTemplate, metadata.Name, error))
            {
                Metadata = metadata;
                Error = error;
            }
        }

        /// <summary>
        /// Attempt to retrieve a valid GmBundle object from the given metadata.
        /// </summary>
        /// <param name="metadata">Bundle metadata</param>
        /// <param name="metadataPath">Path to the plugin's metadata file, required to get more</param>
        /// <returns>The GmBundle object if successful, otherwise the error</returns>
        public static Result<GmBundle> TryFromMetadata(GmBundleMetadata metadata, string metadataPath)
        {
            SemVersion version;
            try
            {
                // The same lenient parse as for plugins and assemblies: "2.1" becomes 2.1.0.
                version = SemVersion.Parse(metadata.Version, SemVersionStyles.AllowWhitespace | SemVersionStyles.OptionalMinorPatch);
            }
            catch (System.Exception e)
            {
                return new BundleVersionParseError(metadata, new(metadata.Version, e));
            }

            // Collapse turns the list of plugin results into a single result, so one bad plugin
            // stops the whole bundle from being built.
            return metadata.Plugins.Select(b => GmPlugin.TryFromMetadata(b, metadataPath)).Collapse()
                .Match<Result<GmBundle>>(
                    plugins => new GmBundle
                    {
                        Metadata = metadata,
                        Name = metadata.Name,
                        Version = version,
                        Description = metadata.Description,
                        MetadataPath = System.IO.Path.GetFullPath(metadataPath),
                        FeatureFlag = metadata.FeatureFlag,
                        Author = metadata.Author,
                        Signature = metadata.Signature,
                        Verify = metadata.Verify,
                        Plugins = plugins.ToList(),
                    },
                    failure => failure);
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Compares all values
        /// </summary>
        /// <returns></returns>
        public bool Equals(GmBundle? other)
        {
            if (other == null)
            {
                return false;
            }

            // The cheap identity fields are checked first. Plugins are compared last, as they
            // are part of the hash.
            if (!Name.Equals(other.Name) || Version != other.Version || !MetadataPath.Equals(other.MetadataPath))
            {
                return false;
            }

            if (!IsLoaded.Equals(other.IsLoaded) || !Author.Equals(other.Author) || !string.Equals(Description, other.Description) 
                || !string.Equals(FeatureFlag, other.FeatureFlag) || !string.Equals(Signature, other.Signature) || !string.Equals(Verify, other.Verify))
            {
                return false;
            }

            return Plugins.SequenceEqual(other.Plugins);
        }

        public override bool Equals(object? obj)
        {
            GmBundle? otherBundle = obj as GmBundle;
            if (otherBundle == null)
            {
                return false;
            }

            return Equals(otherBundle);
        }

        public override int GetHashCode()
        {
            // Multiplying the hashes means one zero hash makes the whole product zero, and the
            // order of plugins does not affect the result.
            var pluginsAggregateHash = Plugins.Aggregate(1, (aggregate, plugin) => aggregate * plugin.GetHashCode());
            return System.HashCode.Combine(Name, Version, pluginsAggregateHash, MetadataPath, Author);
        }

        #endregion

        public override string ToString()
        {
            return $"{Name} {Version} - {Author}";
        }
    }
}
