/*
 * Holds the machine-scoped PS4 build settings. Each property is a data-contract member tagged with
 * a preference key under machine.Platform Settings.PS4, a label and a value type, and paths get a
 * folder or file picker. The constructor sets default values: subst and the debug runner off, the
 * SDK and tools folders under a fixed install location, the runner ELF below ${runtimeLocation},
 * and a fixed VsDevCmd.bat path.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Contains a single block of preferences for the PS4
    /// </summary>
    [DataContract]
    internal class PS4Preferences  
    {
        #region Members


        /// <summary>
        /// Boolean preference whose third attribute argument matches the one on the PS5 block's
        /// use_subst.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.use_subst",
            "Use subst for drive paths.",
            "usesubstfordrivepaths",
            Core.Utils.Preferences.ePrefType.boolean)]
        public bool use_subst { get; set; }


        /// <summary>
        /// Text path chosen through a folder picker. Its default is passed through
        /// MacroExpansion.Expand.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.sdk_dir", "PS4 SDK Directory", "Preferences_ps4_sdk_dir", Core.Utils.Preferences.ePrefType.text_path, "selectFolder")]
        public string sdk_dir { get; set; }

        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.tools_dir", "PS4 Tools Directory", "Preferences_ps4_tools_dir", Core.Utils.Preferences.ePrefType.text_path, "selectFolder")]
        public string tools_dir { get; set; }

        /// <summary>
        /// Boolean with a null third argument, unlike the folder preferences above.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.use_debug_runner", "Use Debug Runner", null, Core.Utils.Preferences.ePrefType.boolean)]
        public bool use_debug_runner { get; set; }

        /// <summary>
        /// Chosen as a file name. Its default is expanded from ${runtimeLocation}.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.runner_path", "Runner Path", null, Core.Utils.Preferences.ePrefType.text_filename)]
        public string runner_path { get; set; }

        /// <summary>
        /// The last two attribute arguments both give VsDevCmd.bat.
        /// </summary>
        [DataMember]
        [Core.Utils.Preferences.Prefs("machine.Platform Settings.PS4.visual_studio_path", "Visual Studio Path", "Preferences_ps4_vs_path", Core.Utils.Preferences.ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
        public string visual_studio_path { get; set; }

        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Every default path except visual_studio_path goes through MacroExpansion.Expand. That
        /// one is assigned as a literal verbatim string.
        /// </summary>
        public PS4Preferences()
        {
            use_subst = false;
            sdk_dir = MacroExpansion.Expand("C:/Program Files (x86)/SCE/ORBIS SDKs/12.500");
            tools_dir = MacroExpansion.Expand("C:/Program Files (x86)/SCE/ORBIS");
            use_debug_runner = false;
            runner_path = MacroExpansion.Expand("${runtimeLocation}/ps4/PS4Runner.elf");
            visual_studio_path = @"c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
        }
        #endregion

    }
}
