using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.User
{
    /// <summary>
    /// The target (platform, device, runtime) the IDE builds for; OnTargetChanged is raised when it changes. The
    /// choice is kept in the preferences, so the next start builds for the same target.
    /// </summary>
    public static class TargetManager
    {
        private const string PlatformKey = "machine.Target.platform";
        private const string RuntimeKey = "machine.Target.runtime";
        private const string DeviceKey = "machine.Target.device";

        public static WeakEvent<Action> OnTargetChanged { get; } = new WeakEvent<Action>();

        /// <summary>Raised when a runtime module is installed.</summary>
        public static WeakEvent<Action> OnTargetInstalled { get; } = new WeakEvent<Action>();

        /// <summary>The platform chosen (until the user chooses one: the desktop platform of the OS the IDE runs on).</summary>
        public static string Platform => PreferencesManager.Get<string>(PlatformKey, TestPlatform_Actual);
        /// <summary>"VM" or "YYC".</summary>
        public static string Runtime => PreferencesManager.Get<string>(RuntimeKey, "VM");
        /// <summary>The device chosen ("" until one is: the platform builds for the machine the IDE runs on).</summary>
        public static string Device => PreferencesManager.Get<string>(DeviceKey, string.Empty) ?? string.Empty;

        /// <summary>The platform "Test" builds for: the desktop platform of the OS the IDE runs on.</summary>
        public static string TestPlatform_Actual => OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "Mac" : "Linux";

        /// <summary>The platforms the user's licence lets them build for (under the target selector's names).</summary>
        public static List<string> UserAllowedPlatforms
        {
            get
            {
                var modules = IDE.CurrentUser?.GetUsersRuntimeModules() ?? Enumerable.Empty<string>();
                return Runtime_Platforms().Where(p => modules.Contains(p.ToLowerInvariant())).ToList();
            }
        }

        private static IEnumerable<string> Runtime_Platforms() => SolbeTec.Runtime.TargetRuntimes.SupportedTargetPlatforms();

        public static void SetTarget(string _platform, string _runtime, string _device)
        {
            if (_platform == Platform && _runtime == Runtime && _device == Device)
                return;
            PreferencesManager.Set(PlatformKey, _platform);
            PreferencesManager.Set(RuntimeKey, _runtime);
            PreferencesManager.Set(DeviceKey, _device);
            OnTargetChanged.Throw();
        }
    }
}
