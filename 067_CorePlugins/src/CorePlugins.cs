using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using CorePlugins.ErrorHandling;
using CorePlugins.Serialization;
using CorePlugins.Utils;

namespace CorePlugins
{
    public static class CorePlugins
    {
        #region Public Properties

        /// <summary>
        /// Public and settable, but nothing in this class reads it.
        /// </summary>
        public static bool IsMasterBuild { get; set; } = false;
        /// <summary>
        /// Keys and values are both the flag name; the dictionary serves as a set for lookups.
        /// </summary>
        private static Dictionary<string, string> m_featureFlagsEnable = new Dictionary<string, string>();
        private static Dictionary<string, string> m_featureFlagsDisable = new Dictionary<string, string>();
        private static bool m_isInternalDeveloper = false;

        /// <summary>
        /// Each read wraps the live dictionary, so a caller sees later updates but cannot change
        /// the flags itself.
        /// </summary>
        public static ReadOnlyDictionary<string, string> FeatureFlagsEnable => new(m_featureFlagsEnable);
        public static ReadOnlyDictionary<string, string> FeatureFlagsDisable => new(m_featureFlagsDisable);
        public static bool IsInternalDeveloper => m_isInternalDeveloper;

        #endregion


        #region Members

        /// <summary>
        /// Internal and mutable so other classes in the assembly can change the list without going
        /// through the public snapshot.
        /// </summary>
        internal static List<GmBundle> bundles = new List<GmBundle>();
        private static List<DirectoryInfo> discoveryDirectories = new List<DirectoryInfo>();

        /// <summary>
        /// Returns a copy, so callers can iterate while bundles are added or removed without
        /// breaking the enumeration.
        /// </summary>
        public static IReadOnlyList<GmBundle> Bundles => bundles.ToList();
        /// <summary>
        /// Returns the live list cast to read-only; a caller that enumerates it while a directory
        /// is added will throw.
        /// </summary>
        public static IReadOnlyList<DirectoryInfo> DiscoveryDirectories => discoveryDirectories;

        #endregion

        #region Events
        public delegate void PluginBundleCallback(GmBundle _bundle);

        public static event PluginBundleCallback? OnBundleAdded;
        public static event PluginBundleCallback? OnBundleRemoved;
        public static event PluginBundleCallback? OnBundleLoaded;
        public static event PluginBundleCallback? OnBundleUnloaded;

        #endregion

        /// <summary>
        /// Public and mutable static options, so any change made by a caller affects every later
        /// serialisation.
        /// </summary>
        public static JsonSerializerOptions DefaultSerialiserOptions = new JsonSerializerOptions()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
        };

        /// <summary>
        /// Stores all errors for retrieval by the game
        /// </summary>
        public static IMessageQueue<Error> ErrorQueue { get; internal set; } = new MessageQueue<Error>();

         /// <summary>
        /// Add a directory to the plugin discovery directories
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static bool AddDiscoveryDirectory(DirectoryInfo directory)
        {
            // A directory that does not exist yet is rejected, so it cannot be registered ahead of
            // time and created later.
            if (!directory.Exists)
            {
                Log.WriteLine(ILog.eLog.PluginDev, "Error adding plugin discovery directory - directory does not exist");
                return false;
            }

            // Duplicates are detected by full path, ignoring case, so the same folder reached
            // through different casing is only scanned once.
            if (DiscoveryDirectories.Any(dir => string.Equals(dir.FullName, directory.FullName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return false;
            }

            discoveryDirectories.Add(directory);
            return true;
        }

        /// <summary>
        /// Add a directory to the plugin discovery directories
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public static bool AddDiscoveryDirectory(string _path)
        {
            // Null or empty input returns false here, where the DirectoryInfo constructor would
            // otherwise throw.
            if (string.IsNullOrEmpty(_path))
            {
                return false;
            }

            return AddDiscoveryDirectory(new DirectoryInfo(_path));
        }

        /// <summary>
        /// Remove a directory from the plugin discovery directories
        /// </summary>
        /// <param name="directory"></param>
        /// <returns>Whether the operation was successful</returns>
        public static bool RemoveDiscoveryDirectory(DirectoryInfo directory)
        {
            // DirectoryInfo does not override equality, so this only removes the exact instance
            // that was added; a new instance with the same path returns false.
            return discoveryDirectories.Remove(directory);
        }

        /// <summary>
        /// Searches the discovery directories for plugins
        /// </summary>
        /// <returns>The names of all the plugins found</returns>
        public static List<string> DiscoverPlugins()
        {
            List<string> files = new List<string>();
            foreach (DirectoryInfo directory in DiscoveryDirectories)
            {
                // A folder deleted after registration is skipped quietly instead of being
                // reported.
                if (!directory.Exists)
                {
                    continue;
                }

                try
                {
                    // The search is recursive, so plugin files in nested subfolders are found as
                    // well.
                    FileInfo[] fileInfos = directory.GetFiles("*.gmplugin", SearchOption.AllDirectories);
                    files.AddRange(fileInfos.Select(file => file.ToString()));
                }
                catch (Exception e)
                {
                    // One unreadable folder is logged and skipped, and the scan continues with the
                    // other folders.
                    Log.WriteLine(ILog.eLog.PluginDev, $"Error discovering plugins - " + e.Message);
                }
            }

            // Removes paths found twice, for example when one discovery folder sits inside
            // another.
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Loads a single plugin from the metadata file
        /// </summary> 
        /// <param name="metadataFile"></param>
        /// <param name="mustBeSigned"></param>
        /// <returns>The success of the operation and the plugin loaded</returns>
        public static Result<GmBundle> LoadBundleFromMetadata(string metadataFile, bool mustBeSigned = true)
        {
            // A parse failure or a bundle build failure is passed back unchanged as the error
            // result.
            return MetadataSerializer.TryDeserializeFromFile(metadataFile, mustBeSigned)
                .Match<Result<GmBundle>>(
                    metadata => GmBundle.TryFromMetadata(metadata, metadataFile).Match<Result<GmBundle>>(
                    bundle =>
                    {
                        // Uses GmBundle.Equals, which compares the path, version, author and load
                        // state, so loading the same file twice returns the bundle already known
                        // instead of adding a copy.
                        GmBundle? existingBundle = Bundles.FirstOrDefault(b => b.Equals(bundle));
                        if (existingBundle != null)
                        {
                            return existingBundle;
                        }

                        // OnBundleAdded is only raised for bundles that were newly added, never
                        // for a match already in the list.
                        bundles.Add(bundle);
                        OnBundleAdded?.Invoke(bundle);
                        return bundle;
                    },
                    error => error),
                    error => error);
        }

        /// <summary>
        /// Remove bundle from list of valid ones
        /// </summary>
        /// <param name="bundle">bundle to remove</param>
        /// <returns>Success</returns>
        public static bool RemoveBundle(GmBundle bundle)
        {
            // A loaded bundle cannot be removed; it must be unloaded first.
            if (bundle.IsLoaded)
            {
                return false;
            }

            if (!bundles.Remove(bundle))
            {
                return false;
            }

            OnBundleRemoved?.Invoke(bundle);

            return true;
        }

        /// <summary>
        /// Call after the valid discovery directories have been set
        /// Adds all valid bundles found in the discovery directories that are not known yet
        /// </summary>
        public static void RefreshAvailablePlugins()
        {
            // Known paths are the full paths stored on each bundle, and discovery also yields full
            // paths, so Except can skip files that are already registered.
            var loadedBundles = Bundles.Select(b => b.MetadataPath);
            DiscoverPlugins().Except(loadedBundles).ToList().ForEach(path => {
                // Files found this way are always checked for a signature, because the default
                // mustBeSigned is true, and each failure goes to ErrorQueue rather than stopping
                // the refresh.
                LoadBundleFromMetadata(path).HandleError(ErrorQueue.Enqueue);
            });
        }

        /// <summary>
        /// Load all plugin assemblies, all plugin files, and all dependencies required by the bundle
        /// </summary>
        /// <param name="bundle">bundle to load</param>
        /// <returns>Success and plugins loaded</returns>
        public static Result<Ok> LoadPluginBundle(GmBundle bundle, bool dryRun = false)
        {
            // Loading a bundle that is already loaded succeeds without doing anything or raising
            // OnBundleLoaded again.
            if (bundle.IsLoaded)
            {
                return Ok.Default;
            }

            // The feature flag is checked before loading starts, so nothing is loaded for a bundle
            // whose flag is off.
            if (!IsFeatureEnabled(bundle.FeatureFlag))
            {
                return new MissingFeatureFlagError(bundle);
            }

            return PluginLoading.LoadPluginBundle(bundle, dryRun)
                .OnSuccess<Ok>(ok =>
                {
                    // A dry run reports the result but does not raise the loaded event.
                    if (!dryRun)
                    {
                        OnBundleLoaded?.Invoke(bundle);
                    }

                    return ok;
                });
        }

        /// <summary>
        /// Unload all assemblies required by the bundle
        /// </summary>
        /// <param name="bundle">bundle to unload</param>
        /// <returns>Success</returns>
        public static bool UnloadPluginBundle(GmBundle bundle, bool dryRun = false)
        {
            try
            {
                // A false result is returned as it is, and no event is raised.
                if (!PluginLoading.UnloadPluginBundle(bundle, dryRun))
                {
                    return false;
                }

                if (!dryRun)
                {
                    OnBundleUnloaded?.Invoke(bundle);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into false, so callers such as
                // UpdateFeatureFlags never have to handle a throw.
                Log.WriteLine(ILog.eLog.PluginDev, $"Failed unloading bundle - {e.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Evaluate if a given feature flag is enabled.
        /// </summary>
        /// <param name="featureFlag"></param>
        /// <returns></returns>
        public static bool IsFeatureEnabled(string? featureFlag)
        {
            // A bundle with no feature flag is always allowed.
            if (string.IsNullOrEmpty(featureFlag))
            {
                return true;
            }

            // The disable list overrides the enable list: a flag that appears in both counts as
            // off.
            return FeatureFlagsEnable.ContainsKey(featureFlag) && !FeatureFlagsDisable.ContainsKey(featureFlag);
        }

        /// <summary>
        /// Update the relevant feature flags and unload any bundles that are no longer valid.
        /// </summary>
        /// <param name="enableFlags"></param>
        /// <param name="disableFlags"></param>
        /// <param name="isDeveloper"></param>
        public static void UpdateFeatureFlags(List<string> enableFlags, List<string> disableFlags, bool isDeveloper)
        {
            m_featureFlagsEnable.Clear();
            // Dictionary.Add throws on a repeated name, so each list must not contain the same
            // flag twice.
            enableFlags.ForEach(flag => m_featureFlagsEnable.Add(flag, flag));

            m_featureFlagsDisable.Clear();
            disableFlags.ForEach(flag => m_featureFlagsDisable.Add(flag, flag));

            m_isInternalDeveloper = isDeveloper;

            // The loaded bundles are copied first, so an unload cannot change the sequence while
            // it is being iterated. Unload failures are ignored here.
            foreach (GmBundle bundle in Bundles.Where(bundle => bundle.IsLoaded).ToList())
            {
                if (!IsFeatureEnabled(bundle.FeatureFlag))
                {
                    UnloadPluginBundle(bundle);
                }
            }
        }

        /// <summary>
        /// Raised when a bundle is blocked because its feature flag is disabled; Bundle gives
        /// callers the bundle that was refused.
        /// </summary>
        public class MissingFeatureFlagError : Error
        {
            public GmBundle Bundle { get; }
            const string ErrorTemplate = "Bundle {0} cannot be loaded without the required feature flag.";
            /// <summary>
            /// The bundle appears in the message through its ToString, that is name, version and
            /// author.
            /// </summary>
            public MissingFeatureFlagError(GmBundle bundle) : base(String.Format(ErrorTemplate, bundle))
            {
                Bundle = bundle;
            }
        }
    }
}
