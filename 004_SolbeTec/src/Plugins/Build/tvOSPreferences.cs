/*
 * Holds the tvOS build preferences as a data contract. Each property carries a Prefs attribute
 * giving its key, label, resource name and type, and the constructor sets the starting values.
 */
using System.IO;
using System.Runtime.Serialization;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;

namespace SolbeTec.Plugins.Build
{
	[DataContract]
	class tvOSPreferences
	{
		/// <summary>
		/// A named constant so that other code can refer to the file-system warning preference by
		/// its key.
		/// </summary>
		public const string tvOSFileSystemWarning = "machine.Platform Settings.tvOS.tvOSFileSystemWarning";
		[DataMember, Prefs("machine.Platform Settings.tvOS.suppress_build", "Suppress build and run (just create Xcode project on macOS)", "Preferences_iOS_suppress", ePrefType.boolean)]
		public bool suppress_build { get; set; }

		[DataMember, Prefs("machine.Platform Settings.tvOS.remote_install_path", "macOS Install Path", "Preferences_iOS_install_path", ePrefType.text_string)]
		public string remote_install_path { get; set; }

		[DataMember, Prefs("machine.Platform Settings.tvOS.default_team_id", "Default Team Identifier", "Preferences_iOS_default_team_id", ePrefType.text_string)]
		public string default_team_id { get; set; }

		/// <summary>
		/// Versioned preference (the warning's remembered answer, listed as its enum); the 7 is passed through to the preference system as the
		/// version argument.
		/// </summary>
		[DataMember, Prefs(tvOSFileSystemWarning, 7, "Show warning about NSUserDefaults space", "tvos_show_file_warning", ePrefType.Enum, false, false)]
		public ConfirmDialog.eStandardAcceptancePreference tvOSShowFileSystemWarning { get; set; }

		/// <summary>
		/// Sets the starting values: the warning answer NotSet, a remote install path under the
		/// home directory and an empty team identifier. suppress_build keeps the bool default of
		/// false.
		/// </summary>
		public tvOSPreferences()
		{
			tvOSShowFileSystemWarning = ConfirmDialog.eStandardAcceptancePreference.NotSet;
			remote_install_path = "~/GameMakerStudio/tvos";
            default_team_id = "";
        }
    }
}
