using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Runtime
{
    /// <summary>What the IDE knows of a platform's runtime module: the id it is installed under.</summary>
    public class SupportedRuntimeModuleData
    {
        public string reciptId { get; }

        public SupportedRuntimeModuleData(string _reciptId)
        {
            reciptId = _reciptId;
        }
    }

    /// <summary>
    /// The target platforms the IDE builds for (no file declares the class; written from its callers), under the
    /// names the target selector shows, and the runtime module each is installed as (its name in lower case).
    /// </summary>
    public static class TargetRuntimes
    {
        private static readonly string[] ms_platforms =
        {
            "Windows", "Mac", "Linux", "HTML5", "operagx", "wasm", "reddit", "android", "ios", "tvos",
            "ps4", "ps5", "xboxseriesxs", "switch", "switch2",
        };

        public static Func<IEnumerable<string>> SupportedTargetPlatforms { get; set; } = () => ms_platforms;

        public static Func<Dictionary<string, SupportedRuntimeModuleData>> SupportedRuntimeModules { get; set; } =
            () => ms_platforms.ToDictionary(p => p.ToLowerInvariant(), p => new SupportedRuntimeModuleData(p.ToLowerInvariant()));
    }

    /// <summary>Which platforms the user's licence leaves out (their modules can't be used).</summary>
    public class ModulesAvailabilityManager
    {
        public IEnumerable<string> GetUnusedModules()
        {
            var users = IDE.CurrentUser?.GetUsersRuntimeModules() ?? Enumerable.Empty<string>();
            return TargetRuntimes.SupportedRuntimeModules().Keys.Where(m => !users.Contains(m)).ToList();
        }
    }

    /// <summary>Checks, before a build, that the active runtime has the chosen platform's module.</summary>
    public static class MissingRuntimeModuleLoader
    {
        public static bool CheckModuleForTargetPlatform()
        {
            string platform = User.TargetManager.Platform;
            if (platform == "Test")
                platform = User.TargetManager.TestPlatform_Actual;
            if (RuntimeEntry.Active == null || string.IsNullOrEmpty(platform))
                return false;
            if (!TargetRuntimes.SupportedRuntimeModules().TryGetValue(platform.ToLowerInvariant(), out SupportedRuntimeModuleData module))
                return false;
            bool installed = RuntimeEntry.Active.GetInstalledModules().Contains(module.reciptId);
            if (!installed)
                Core.Utils.StudioConsole.WriteLine(Core.Utils.eOutputStream.Error, "The runtime " + RuntimeEntry.Active.Version + " has no module for " + platform);
            return installed;
        }
    }
}
