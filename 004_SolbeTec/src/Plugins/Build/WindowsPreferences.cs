/*
 * Holds the Windows platform preferences as a data contract. The Prefs attribute on each property
 * gives its preference key, display label and type, followed by two further arguments. The
 * constructor sets the initial values: packaging defaults to the show choice, and the Visual
 * Studio path points to a VsDevCmd.bat location.
 */
using System;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
  	internal class WindowsPreferences
    {
    	#region Enum-Style Preferences
        //Also good to have a const for packaging choice name, for readability
        public const string DefaultPackagingChoice = "machine.Platform Settings.Windows.choice";
    	#endregion
    	
        #region Preferences
        [DataMember]
        [Prefs("machine.Platform Settings.Windows.visual_studio_path", "Visual Studio Path", "Preferences_windows_vs_path", ePrefType.text_filename, "VsDevCmd.bat", "VsDevCmd.bat")]
        public string visual_studio_path { get; set; }
		
        [DataMember]
        [Prefs("machine.Platform Settings.Windows.choice", "Automatic Packaging Choice", "windows_package_default_type", ePrefType.Enum, false, false)]
        public Preferences.WindowsPackageChoice default_packaging_choice { get; set; }
		#endregion
		public WindowsPreferences()
		{
			this.default_packaging_choice = Preferences.WindowsPackageChoice.WindowsPackage_Show;
			this.visual_studio_path = @"c:/Program Files (x86)/Microsoft Visual Studio/2019/Professional/Common7/Tools/VsDevCmd.bat";
		}

	}
}
