/*
 * Remote passes run and package requests to RemoteIgor and draws a fresh random DestRandom value
 * for each request. A run first saves the project incrementally and then sends its request on the
 * next window pre-process pass. Switch2Preferences declares data-contract preference values; each
 * is bound to a preference key by its Prefs attribute, and its default is set in the constructor.
 */
using System;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using System.IO;
using System.Diagnostics;
using System.Runtime.Serialization;
using SolbeTec.GUI;
using SolbeTec.Core.Utils.Preferences;
using Newtonsoft.Json;
using System.Net.Http;

namespace SolbeTec.Plugins.Build
{
    class Remote
    {
        static CmdProcess mBuildProcess;

        static void RemoteIgor(string command, string platform, string runtime, bool _bDebug, string target_file, CmdProcess.OnCmdCompletion on_complete)
        {
        }

        public static void RunRemote(string platform, string runtime, bool _bDebug, CmdProcess.OnCmdCompletion on_complete)
        {
            // The request waits for the save callback and then for the next pre-process tick, so
            // it is sent from the window loop after the save finishes.
            IDE.SaveProjectIncremental((bool _success, Exception _serialiseException) =>
            {
                WindowManager.OnPreProcess.DoOnce((TimeSpan _dt) =>
                {
                    DestRandom = mDestRandom.Next();
                    RemoteIgor("Run", platform, runtime, _bDebug, null, on_complete);
                });
            });
        }

        public static void PackageRemote(string platform, string runtime, string build_type, string path, CmdProcess.OnCmdCompletion on_complete)
        {
            // Packaging skips the save and starts at once, passing false for debug and the given
            // path as the target file.
            DestRandom = mDestRandom.Next();
            RemoteIgor(build_type, platform, runtime, false, path, on_complete);
        }

        /// <summary>
        /// One shared Random feeds DestRandom, which is internal and static, so other classes read
        /// the value drawn for the latest request.
        /// </summary>
        static Random mDestRandom = new Random();
        internal static int DestRandom = 0;
    }

    /// <summary>
    /// Preference definitions for consoles
    /// </summary>
    [DataContract]
    class Switch2Preferences
    {
        [DataMember]
        [Prefs("machine.Platform Settings.Switch2.use_subst", "Use subst for drive paths.", "usesubstfordrivepaths")]
        public bool use_subst { get; set; }
        [DataMember]
        [Prefs("machine.Platform Settings.Switch2.sdk_dir", "Switch SDK Directory", "Preferences_switch_sdk_dir", ePrefType.text_path, "selectFolder")]
        public string sdk_dir { get; set; }
        [DataMember]
        [Prefs("machine.Platform Settings.Switch2.use_debug_runner", "Use Debug Runner")]
		public bool use_debug_runner { get; set; }
        [DataMember]
        [Prefs("machine.Platform Settings.Switch2.runner_path", "Runner Path",null,ePrefType.text_path,"selectFolder")]
        public string runner_path { get; set; }
        [DataMember]
        [Prefs("machine.Platform Settings.Switch2.visual_studio_path", "Visual Studio Path", "Preferences_switch_vs_path", ePrefType.text_filename, new object[] { "VsDevCmd.bat", "VsDevCmd.bat"} )]
        public string visual_studio_path { get; set; }
        /// <summary>
        /// This key uses the "game." scope, while the other preferences here use "machine.".
        /// </summary>
        [DataMember]
        [Prefs("game.Switch2.Patching.make_patch", "Patching", "Patching", ePrefType.boolean)]
        public bool patch_maker { get; set; }

        public Switch2Preferences()
        {
            use_subst = false;
            // MacroExpansion.Expand lets defaults contain macros such as ${runtimeLocation}; the
            // visual_studio_path default below is a fixed literal.
            sdk_dir = MacroExpansion.Expand("C:/Nintendo/NativeSDK20.5.15/NintendoSDK");
            use_debug_runner = false;
            runner_path = MacroExpansion.Expand("${runtimeLocation}/switch/SwitchRunner.nspd");
            visual_studio_path = "c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
            patch_maker = false;
        }
    }
}
