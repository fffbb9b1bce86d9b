/*
 * Holds the macOS build preferences as a data contract. Each property carries a Prefs attribute
 * that gives its preference key, its label and further settings for the preferences system.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

using System.Runtime.Serialization;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    class MacPreferences
    {
        /// <summary>
        /// Matches the key on default_packaging_choice, so that preference can be looked up by
        /// name.
        /// </summary>
        public const string DefaultPackagingChoice = "machine.Platform Settings.macOS.choice";

        /// <summary>
        /// The defaults are: packaging choice MacPackage_Show, build and run not suppressed, and an
        /// empty team id.
        /// </summary>
        public MacPreferences()
        {
            default_packaging_choice = Preferences.MacPackageChoice.MacPackage_Show;
            suppress_build = false;
            default_team_id = "";
        }

        [DataMember]
        [Prefs("machine.Platform Settings.macOS.suppress_build", "Suppress build and run (just create Xcode project on macOS)", "Preferences_iOS_suppress" )]
        public bool suppress_build { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.macOS.default_team_id", "Default Team Identifier", "Preferences_macos_default_team_id", ePrefType.text_string)]
        public string default_team_id { get; set; }

        [DataMember]
        [Prefs("machine.Platform Settings.macOS.choice", "Automatic Packaging Choice", "Preference_macos_package_default_type", ePrefType.Enum, new Object[]{ false, false })]
        public Preferences.MacPackageChoice default_packaging_choice { get; set; }
    }
}
