/*
 * Declares the machine-level PS4 build preferences as a data contract, with one property per
 * setting under the 'machine.Platform Settings.PS4' key prefix. Each property's Prefs attribute
 * ties it to its preference key and, where given, a preference type such as boolean, path, file
 * name or label. The constructor sets the defaults: both flags off, the runner path under the
 * runtime location's ps4 folder, and a fixed VsDevCmd.bat path. sdk_dir and tools_dir start null.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    internal class PS4Preferences
    {
        [DataMember]
        [Prefs("machine.Platform Settings.PS4.use_subst", "Use subst for drive paths.", "usesubstfordrivepaths", ePrefType.boolean)]
        public bool use_subst { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.PS4.sdk_dir", -100, "PS4 SDK Directory", "Preferences_ps4_sdk_dir", ePrefType.text_path, "selectFolder" )]
        public string sdk_dir { get; set; }

        /// <summary>
        /// Has no DataMember, so it is not serialised with the other settings. Its Prefs entry is a
        /// label type that also refers to the sdk_dir key.
        /// </summary>
        [Prefs("machine.Platform Settings.PS4.__ExpectedSdkVersion", -99, "Active runtime expects SDK", null, ePrefType.label, "PS4", "machine.Platform Settings.PS4.sdk_dir")]
        public bool __ExpectedSdkVersion { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.PS4.tools_dir", "PS4 Tools Directory", "Preferences_ps4_tools_dir", ePrefType.text_path, "selectFolder")]
        public string tools_dir { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.PS4.use_debug_runner", -50, "Use Debug Runner")]
        public bool use_debug_runner { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.PS4.runner_path", -49, "Runner Path", null, ePrefType.text_string)]
        public string runner_path { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.PS4.visual_studio_path", "Visual Studio Path", "Preferences_ps4_vs_path", ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
        public string visual_studio_path { get; set; }

        public PS4Preferences()
        {
            use_subst = false;
            use_debug_runner = false;
            // Expanded once at construction, so the default holds the expanded text rather than
            // the ${runtimeLocation} macro.
            runner_path = MacroExpansion.Expand("${runtimeLocation}/ps4/PS4Runner.elf");
            visual_studio_path = "c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
        }
    }
}
