/*
 * Holds one package's manifest, built from JSON with custom converters for the name, version and
 * dependency map, and decides whether the package can be used in the current environment.
 * Deserialization goes through one shared options object; when the JSON fails to parse or lacks a
 * name or version, it logs an error and yields null. IsValid combines a platform check with a
 * check of the IDE version range for the current build type. The platform is read from the scope
 * for @gmrt packages and from the gm config otherwise. InSource gives a copy tied to a
 * PackageSource, which IsInstalled and AvailableVersions then use to query PackageMan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Core.CoreOS;
using Core.CoreOS.System;
using Semver;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager
{
    /// <summary>
    /// The debugger shows a package by its scoped name only.
    /// </summary>
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class PackageInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal string DebugBrowserSummary => PackageName.ScopedName;
        
        /// <summary>
        /// Every deserialization shares this object, so the name, version and dependency converters
        /// are registered once.
        /// </summary>
        private static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions
        {
            Converters =
            {
                new PackageNameJsonConverter(),
                new SemVerConverter(),
                new PackageDependencyCollectionConverter(),
            }
        };
        
        private static string[] MacOSPlatformKeys = { "mac-arm64", "mac-x64" };
        private static string[] LinuxPlatformKeys = { "linux-aarch64", "linux-x64" };
        private static string[] WindowsPlatformKeys = { "win-x64" };

        [JsonPropertyName("name")]
        public PackageName PackageName { get; }
        [JsonIgnore]
        public string DisplayName => GmPackageConfig?.DisplayName ?? PackageName.UnscopedName;
        /// <summary>Whether the package is listed (its gm config's "visible"; listed when it says nothing).</summary>
        [JsonIgnore]
        public bool IsVisible => GmPackageConfig?.IsVisible ?? true;

        /// <summary>The source the package was found in (set on the packages GetAllKnownPackages gives).</summary>
        [JsonIgnore]
        public PackageSource? PackageSource { get; private set; }
        /// <summary>
        /// False whenever no source is attached, so a package read straight from JSON never reports
        /// as installed.
        /// </summary>
        [JsonIgnore]
        public bool IsInstalled => PackageSource != null && PackageMan.GetInstalledPackage(PackageSource, PackageName) != null;
        /// <summary>The versions its source offers (those known so far; its own when it has no source).</summary>
        [JsonIgnore]
        public IReadOnlyList<SemVersion> AvailableVersions => PackageSource == null ? [Version] : PackageMan.GetCachedPackageVersionsFromSource(PackageSource, this);

        /// <summary>The same package as found in the source.</summary>
        internal PackageInfo InSource(PackageSource source)
        {
            // MemberwiseClone makes a shallow copy: the name, version, lists and gm config are
            // shared with the original, and only the copy's source is changed.
            var copy = (PackageInfo)MemberwiseClone();
            copy.PackageSource = source;
            return copy;
        }
        
        [JsonPropertyName("version")]
        public SemVersion Version { get; }
        
        [JsonPropertyName("description")]
        public string? Description { get; init; }
        
        [JsonPropertyName("files")]
        public IReadOnlyList<string>? Files { get; init; }
        
        [JsonPropertyName("keywords")]
        public IReadOnlyList<string>? Keywords { get; init; }
        
        [JsonPropertyName("license")]
        public string? License { get; init; }

        [JsonPropertyName("dependencies")]
        [JsonConverter(typeof(PackageDependencyCollectionConverter))]
        public IReadOnlyList<PackageDependency>? Dependencies { get; init; }
        [JsonIgnore]
        public bool HasDependencies => Dependencies != null && Dependencies.Count > 0;
        
        [JsonPropertyName("gm")]
        public GmPackageConfig? GmPackageConfig { get; init; }
        
        /// <summary>
        /// System.Text.Json builds the object through this constructor, binding parameters to
        /// properties by name. Keywords and Dependencies have no parameter, so the serializer fills
        /// them through their init setters afterwards.
        /// </summary>
        [JsonConstructor]
        public PackageInfo(PackageName packageName, SemVersion version, string? description, IReadOnlyList<string>? files, string? license, GmPackageConfig? gmPackageConfig)
        {
            PackageName = packageName;
            Version = version;
            Description = description;
            Files = files;
            License = license;
            GmPackageConfig = gmPackageConfig;
        }
        
        /// <summary>
        /// Leaves every optional field null, so HasDependencies is false and both validity checks
        /// fall back to their defaults for a missing gm config.
        /// </summary>
        public PackageInfo(PackageName packageName, SemVersion version)
        {
            PackageName = packageName;
            Version = version;
        }
        
        public static PackageInfo? FromJson(string json) => DeserializePackageType<PackageInfo>(json);

        /// <summary>
        /// Generic so that subclasses of PackageInfo can be read with the same options and checks.
        /// Every failure is logged and returns null rather than throwing.
        /// </summary>
        protected static PackageType? DeserializePackageType<PackageType>(string json) where PackageType : PackageInfo
        {
            try
            {
                var package = JsonSerializer.Deserialize<PackageType>(json, SerializerOptions);
                // A manifest whose name or version came through as null is rejected here, even
                // though parsing succeeded.
                if (package?.PackageName == null || package?.Version == null)
                {
                    Log.WriteLine(eLog.Error, "Could not deserialize package json - package must have a name and version");
                    return default;
                }
                return package;
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, $"Could not deserialize package json - {ex.Message}");
                return default;
            }
        }
        
        public static string[] GetPlatformKeysForCurrentPlatform()
        {
            switch (Platform.OSType)
            {
                case OSType.Mac:
                    return MacOSPlatformKeys;
                case OSType.Linux:
                    return LinuxPlatformKeys;
                case OSType.Windows:
                    return WindowsPlatformKeys;
                default:
                    // An unrecognised OS gets no keys.
                    return Array.Empty<string>();
            }
        }

        public bool IsValid()
        {
            return ValidForPlatform() && ValidIDEVersionRange();
        }

        public bool ValidForPlatform()
        {
            // Packages in a scope beginning with @gmrt are judged by the platform key in their
            // scope, not by the gm config.
            if (PackageName.Scope.StartsWith("@gmrt"))
            {
                return ValidForPlatformGMRT();
            }
            
            // Without a gm config, the package is taken as fit for every platform.
            if (GmPackageConfig == null)
                return true;

            return GmPackageConfig.SupportsRuntime(RuntimeInformation.RuntimeIdentifier);
        }
        
        private bool ValidForPlatformGMRT()
        {
            // Example: a scope containing "linux-x64" marks a Linux package, which is valid only
            // when the running OS is Linux. A scope with none of the keys is valid everywhere, and
            // a keyed package on an unrecognised OS is rejected.
            bool isMacOSPackage = MacOSPlatformKeys.Any(s => PackageName.Scope.Contains(s));
            bool isLinuxPackage = LinuxPlatformKeys.Any(s => PackageName.Scope.Contains(s));
            bool isWindowsPackage = WindowsPlatformKeys.Any(s => PackageName.Scope.Contains(s));

            if (!isMacOSPackage && !isLinuxPackage && !isWindowsPackage)
            {
                return true;
            }

            switch (Platform.OSType)
            {
                case OSType.Mac:
                    return isMacOSPackage;
                case OSType.Linux:
                    return isLinuxPackage;
                case OSType.Windows:
                    return isWindowsPackage;
                default:
                    return false;
            }
        }

        public bool ValidIDEVersionRange()
        {
            IDE.eBuildType buildType = IDE.GetIDEBuildType();
            
            // With no ranges, or no range for the running build type, only Debug builds refuse the
            // package and every other build accepts it. When a range exists for the build type,
            // the IDE version must fall inside it, whatever the build type.
            if (GmPackageConfig == null || GmPackageConfig.IdeVersionRanges == null)
            {
                return buildType != IDE.eBuildType.eBuildType_Debug;
            }

            if (GmPackageConfig.IdeVersionRanges.TryGetValue(buildType, out string versionRange))
            {
                return SemanticVersioning.IsIDEVersionInRange(versionRange);
            }
            
            return buildType != IDE.eBuildType.eBuildType_Debug;
        }
    }
}
