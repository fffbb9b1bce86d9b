using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using CorePlugins.ErrorHandling;
using CorePlugins.ErrorHandling.Errors;
using CorePlugins.PluginData;
using CorePlugins.Serialization.JsonFormat;
using Semver;

namespace CorePlugins
{
    /// <summary>
    /// One plugin inside a bundle. Its assemblies and dependencies are built from metadata, and its
    /// plugin data is filled in at load time.
    /// </summary>
    public class GmPlugin: IEquatable<GmPlugin>
    {
        #region Required fields

        internal GmPluginMetadata Metadata { get; init; }

        /// <summary>
        /// The name of the plugin.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// The localised name of the plugin.
        /// </summary>
        public string? LocalisedName { get; init; }

        /// <summary>
        /// A description of the plugin.
        /// </summary>
        public string? Description { get; init; }

        /// <summary>
        /// The version as specified in the metadata.
        /// </summary>
        public required SemVersion Version { get; init; }

        /// <summary>
        /// The data being added or overwritten to the game by the plugin.
        /// </summary>
        public IPluginData PluginData { get; internal set; }

        /// <summary>
        /// All C# assemblies required to run the plugin.
        /// </summary>
        public required List<GmAssembly> RequiredAssemblies { get; init; }

        public required List<GMPluginDependency> Dependencies { get; init; }

        #endregion

        #region Unused

        /// <summary>
        /// The plugin type.
        /// </summary>
        public required string Type { get; init; }

        /// <summary>
        /// Path to assembly that created the plugin
        /// </summary>
        public required string MetadataPath { get; init; }

        /// <summary>
        /// AssemblyLoadContext all assemblies loaded, null if not loaded
        /// </summary>
        internal AssemblyLoadContext AssemblyLoadContext { get; set; }

        #endregion

        #region Constructors

        public class PluginVersionParseError : Error
        {
            public GmPluginMetadata Metadata { get; }
            public VersionParseError Error { get; }

            const string ErrorTemplate = "Could not parse the version value of metadata {0} - {1}";

            public PluginVersionParseError(GmPluginMetadata metadata, VersionParseError error) : base(String.Format(ErrorTemplate, metadata.Name, error))
            {
                Metadata = metadata;
                Error = error;
            }
        }

        /// <summary>
        /// Attempt to retrieve a valid GmPlugin object from the given metadata.
        /// </summary>
        /// <param name="metadata">Plugin metadata</param>
        /// <param name="metadataPath">Path to the plugin's metadata file, required to get more</param>
        /// <returns>The GmPlugin object if successful, otherwise the error</returns>
        public static Result<GmPlugin> TryFromMetadata(GmPluginMetadata metadata, string metadataPath)
        {
            SemVersion version;
            try
            {
                // A plugin with an invalid version fails before its assemblies or dependencies are
                // checked.
                version = SemVersion.Parse(metadata.Version, SemVersionStyles.AllowWhitespace | SemVersionStyles.OptionalMinorPatch);
            }
            catch (System.Exception e)
            {
                return new PluginVersionParseError(metadata, new(metadata.Version, e));
            }

            // Assemblies are resolved first and then dependencies; the first collapsed failure is
            // returned as it is.
            return metadata.RequiredAssemblies.Select(assemblyMetadata => GmAssembly.TryFromMetadata(assemblyMetadata, metadataPath))
                .Collapse().Match<Result<GmPlugin>>(
                    assemblies => metadata.Dependencies.Select(GMPluginDependency.TryFromMetadata)
                        .Collapse().Match<Result<GmPlugin>>(
                        dependencies =>
                        {
                            // The type is lower-cased, so equality and hashing do not depend on
                            // how it was capitalised in the metadata.
                            string type = metadata.Type.ToLower();
                            return new GmPlugin
                            {
                                Metadata = metadata,
                                Name = metadata.Name,
                                LocalisedName = metadata.LocalisedName,
                                Description = metadata.Description,
                                Version = version,
                                RequiredAssemblies = assemblies.ToList(),
                                Dependencies = dependencies.ToList(),
                                MetadataPath = System.IO.Path.GetFullPath(metadataPath),
                                Type = type,
                            };
                        },
                        error => error),
                    failure => failure);
        }
        #endregion

        #region Object overrides

        public bool Equals(GmPlugin? other)
        {
            if (other == null)
            {
                return false;
            }

            // Don't check requirements as they are usually just assemblies and wont exist yet
            // Don't check pluginData as it's currently only loaded when the bundle gets loaded
            return Name == other.Name && LocalisedName == other.LocalisedName
                && Description == other.Description && Version == other.Version && Type == other.Type;
        }

        public override bool Equals(object? obj)
        {
            GmPlugin? other = obj as GmPlugin;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Every field in the hash is also compared in Equals, so equal plugins always hash the
            // same; a product of hashes collides more often than HashCode.Combine.
            return Name.GetHashCode() * Version.GetHashCode() * Type.GetHashCode();
        }
        #endregion


        public override string ToString()
        {
            return $"{Name} {Version}";
        }
    }
}
