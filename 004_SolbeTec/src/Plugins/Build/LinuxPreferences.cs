/*
 * Holds one serialised Linux preference, the runtime SDK folder, which the Prefs attribute
 * registers under a machine-level key as a folder path. The constructor defaults it to the
 * macro-expanded /opt/steam-runtime.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    internal class LinuxPreferences
    {
        [DataMember]
        [Prefs("machine.Platform Settings.Linux.steamrt_sdk_dir", "Steam Runtime SDK Directory", "Preferences_linux_steamrt_sdk_dir", ePrefType.text_path, "selectFolder")]
        public string steamrt_sdk_dir { get; set; }

        public LinuxPreferences()
        {
            steamrt_sdk_dir = MacroExpansion.Expand("/opt/steam-runtime");
        }

    }
}
