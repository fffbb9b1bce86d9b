/*
 * Keeps one deprecated machine-level setting, the Steam SDK folder path, serialised through the
 * data contract and defaulting to an empty string.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    class SteamPreferences
    {
        [DataMember]
        [DeprecatedPref("machine.Platform Settings.Steam.steamsdk_path", "Path to Steam SDK", "steam_sdk_path", ePrefType.text_path, "selectFolder")]
        public string steamsdk_path { get; set; }

        public SteamPreferences()
        {
            steamsdk_path = "";
        }
    }
}
