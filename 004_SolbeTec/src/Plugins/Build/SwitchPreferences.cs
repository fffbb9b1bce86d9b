/*
 * Serializable Switch preferences, each exposed through a Prefs attribute that gives its key path,
 * label and, for some, a file or folder picker. The constructor sets defaults before any saved
 * values are applied; sdk_dir and runner_path are passed through MacroExpansion so that
 * placeholders such as ${runtimeLocation} are resolved. The device editor finds ControlTarget.exe
 * under sdk_dir in Tools/CommandLineTools.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
	[DataContract]
	internal class SwitchPreferences
	{
		/// <summary>
		/// The key path starts with "machine.", while patch_maker's starts with "game.".
		/// </summary>
		[DataMember][Prefs("machine.Platform Settings.Switch.use_subst", "Use subst for drive paths.", "usesubstfordrivepaths")]
		public bool use_subst { get; set; }

		[DataMember][Prefs("machine.Platform Settings.Switch.sdk_dir", "Switch SDK Directory", "Preferences_switch_sdk_dir", ePrefType.text_filename, "selectFolder")]
		public string sdk_dir { get; set; }

		[DataMember][Prefs("machine.Platform Settings.Switch.use_debug_runner", "Use Debug Runner", null)]
		public bool use_debug_runner { get; set; }

		[DataMember][Prefs("machine.Platform Settings.Switch.runner_path", "Runner Path", null, ePrefType.text_filename, "selectFolder")]
		public string runner_path { get; set; }

		[DataMember][Prefs("machine.Platform Settings.Switch.visual_studio_path", "Visual Studio Path", "Preferences_switch_vs_path", ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
		public string visual_studio_path { get; set; }

		[DataMember][Prefs("game.Switch.Patching.make_patch", "Patching", "Patching", ePrefType.boolean)]
		public bool patch_maker { get; set; }

		/// <summary>
		/// Both text defaults containing paths are expanded once, here, at construction time.
		/// </summary>
		public SwitchPreferences()
		{
			use_subst = false;
			sdk_dir = MacroExpansion.Expand("C:/Nintendo/Switch-20.5.17/NintendoSDK");
			use_debug_runner = false;
			runner_path = MacroExpansion.Expand("${runtimeLocation}/switch/SwitchRunner.nspd");
			// Stored as a literal path, without macro expansion.
			visual_studio_path = "c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
			patch_maker = false;
		}
	}
}
