#nullable disable

using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Resources;
using SolbeTec.Runtime;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Process-wide loader for <c>platform_setting_defaults.json</c>.
    /// The file is read lazily and only once per process after a successful read.
    /// </summary>
    internal static class PlatformSettingDefaultsLoader
    {
        // Cache the parsed contents and only latch on a successful read.
        // A nonexistent/empty/malformed json must not mark the load as done,
        // so the next caller retries.
        private static Dictionary<string, object> ms_cache;
        private static bool ms_loadSucceeded;
        internal static Action OnDefaultsLoaded;

        /// <summary>
        /// Returns null both before the defaults are loaded and when the key is absent, so callers
        /// can't tell the two apart.
        /// </summary>
        internal static object GetDefault(string _fullPreferenceKey)
        {
            EnsureLoaded();
            if (ms_cache == null) return null;
            if (!ms_cache.TryGetValue(_fullPreferenceKey, out object value)) return null;
            return value;
        }

        private static void EnsureLoaded()
        {
            if (ms_loadSucceeded)
            {
                return;
            }

            // Null/empty Active means the runtime isn't known yet — skip and retry next caller,
            // don't latch the cache.
            string installFolder = RuntimeEntry.Active?.InstallFolder;
            if (string.IsNullOrEmpty(installFolder))
            {
                return;
            }

            string jsonPath = FileAPIPath.Combine(installFolder, "bin", "platform_setting_defaults.json");
            // A missing file returns without latching, so every later GetDefault call checks the
            // disk again until the file appears.
            if (!File.Exists(jsonPath))
            {
                return;
            }

            try
            {
                string jsonString = FileIO.ReadTextFile(jsonPath);
                ms_cache = JsonHelper.DeserializeObject(jsonString);
                // ms_cache is non-null only when this flag is true: a null parse result leaves
                // both unset, and the next caller reads the file again.
                ms_loadSucceeded = (ms_cache != null);

                if (ms_loadSucceeded)
                {
                    try
                    {
                        // Fires only on the call that latches the load. A throwing handler is
                        // logged and does not undo the latch.
                        OnDefaultsLoaded?.Invoke();
                    }
                    catch (Exception hookEx)
                    {
                        Log.WriteLine(eLog.Error, "platform_setting_defaults.json OnDefaultsLoaded handler failed: " + hookEx.Message);
                    }
                }
            }
            catch (Exception parseEx)
            {
                // A read or parse exception leaves ms_cache null and the flag false, so the load
                // is retried.
                Log.WriteLine(eLog.Error, "Failed to load platform_setting_defaults.json: " + parseEx.Message);
            }
        }
    }
}
