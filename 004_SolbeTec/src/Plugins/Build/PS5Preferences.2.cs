/*
 * Holds the machine-scoped PS5 build settings, with the same shape as the PS4 block but with keys
 * under machine.Platform Settings.PS5. Each data-contract property carries its preference key,
 * label and value type, plus a folder or file picker for paths. The constructor switches subst and
 * the debug runner off, points the SDK and tools folders at a fixed install location, places the
 * runner ELF below ${runtimeLocation}, and sets a fixed VsDevCmd.bat path.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Contains a single block of preferences for the PS5
    /// </summary>
    [DataContract]
    internal class PS5Preferences  
    {
        #region Members


        /// <summary>
        /// Boolean preference whose third attribute argument matches the one on the PS4 block's
        /// use_subst.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.use_subst",
            "Use subst for drive paths.",
            "usesubstfordrivepaths",
            Core.Utils.Preferences.ePrefType.boolean)]
        public bool use_subst { get; set; }


        /// <summary>
        /// Folder-picker text path, with a default expanded by MacroExpansion.Expand.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.sdk_dir", "PS5 SDK Directory", "Preferences_ps5_sdk_dir", Core.Utils.Preferences.ePrefType.text_path, "selectFolder")]
        public string sdk_dir { get; set; }

        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.tools_dir", "PS5 Tools Directory", "Preferences_ps5_tools_dir", Core.Utils.Preferences.ePrefType.text_path, "selectFolder")]
        public string tools_dir { get; set; }

        /// <summary>
        /// Boolean with a null third argument, like the runner path below.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.use_debug_runner", "Use Debug Runner", null, Core.Utils.Preferences.ePrefType.boolean)]
        public bool use_debug_runner { get; set; }

        /// <summary>
        /// File-name preference whose default sits under ${runtimeLocation}/ps5.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.runner_path", "Runner Path", null, Core.Utils.Preferences.ePrefType.text_filename)]
        public string runner_path { get; set; }

        /// <summary>
        /// Its picker arguments repeat VsDevCmd.bat twice, as on the PS4 block.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS5.visual_studio_path", "Visual Studio Path", "Preferences_ps5_vs_path", Core.Utils.Preferences.ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
        public string visual_studio_path { get; set; }

        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Sets defaults in the same way as PS4Preferences. Only visual_studio_path skips
        /// MacroExpansion.Expand.
        /// </summary>
        public PS5Preferences()
        {
            use_subst = false;
            sdk_dir = MacroExpansion.Expand("C:/Program Files (x86)/SCE/PROSPERO SDKs/12.000");
            tools_dir = MacroExpansion.Expand("C:/Program Files (x86)/SCE/PROSPERO");
            use_debug_runner = false;
            runner_path = MacroExpansion.Expand("${runtimeLocation}/ps5/PS5Runner.elf");
            visual_studio_path = @"c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
        }
        #endregion

    }
}
