/*
 * A serializable set of machine-level preferences for Xbox Series X|S builds. Each property's
 * Prefs attribute ties it to a key under 'machine.Platform Settings.Xbox Series XS', and the
 * constructor supplies the default values.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    internal class XboxSeriesXSPreferences 
    {
        /// <summary>
        /// The default sdk_dir is built from this value; it is a mutable static, so changing it
        /// before construction changes that default.
        /// </summary>
        public static string SUPPORTED_XBOXSERIESXS_VERSION = "250400";

        public XboxSeriesXSPreferences()
        {
            use_subst = false;
            // The default SDK folder is the tools path with the version string added as a last
            // folder, e.g. tools path + '/' + '250400'.
            sdk_dir = "C:/Program Files (x86)/Microsoft GDK/" + SUPPORTED_XBOXSERIESXS_VERSION;
            tools_dir = "C:/Program Files (x86)/Microsoft GDK";
            use_debug_runner = false;
            // ${runtimeLocation} is expanded once, at construction, so the default is stored
            // already expanded.
            runner_path = MacroExpansion.Expand("${runtimeLocation}/XboxSeriesXS/GDKRunner.exe");
            visual_studio_path = "C:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
        }

        /// <summary>
        /// Each property is both a serialized data member and a preference entry, given by key,
        /// label, a further string and the editing type.
        /// </summary>
        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.use_subst", "Use subst for drive paths.", "usesubstfordrivepaths", ePrefType.boolean)]
        public bool use_subst { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.sdk_dir", "GDK Directory", "Preferences_xboxseriesxs_dir", ePrefType.text_path, "selectFolder")]
        public string sdk_dir { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.tools_dir", "GDK Tools Directory", "Preferences_xboxseriesxs_tools_dir", ePrefType.text_path, "selectFolder")]
        public string tools_dir { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.use_debug_runner", "Use Debug Runner", null, ePrefType.boolean)]
        public bool use_debug_runner { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.runner_path", "Runner Path", null, ePrefType.text_filename)]
        public string runner_path { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.Xbox Series XS.visual_studio_path", "Visual Studio Path", "Preferences_xboxseriesxs_vs_path", ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
        public string visual_studio_path { get; set; }
    }
}
