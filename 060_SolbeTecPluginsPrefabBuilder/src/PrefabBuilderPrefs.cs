/*
 * Declares the PrefabBuilder plugin's preferences as properties marked with the Prefs attribute,
 * each keyed by a string under one shared root prefix.
 */
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.PrefabBuilder
{
    public class PrefabBuilderPrefs
    {
        private const string kPrefRoot = "machine.Plugins.PrefabBuilder.";

        /// <summary>
        /// Concatenated at compile time, giving "machine.Plugins.PrefabBuilder.SaveLocation".
        /// </summary>
        public const string SaveLocationPref = kPrefRoot + "SaveLocation";
        public const string InvalidPkgNameConfirmPref = kPrefRoot + "Confirm Dialogs.InvalidPkgNameConfirm";

        public enum eSaveLocation
        {
            ProjectDir,
            UserDir
        }

        /// <summary>
        /// The two trailing strings match ProjectDir and UserDir in count and order.
        /// </summary>
        [Prefs( SaveLocationPref, 10, "form data save location", "pfbuilder_saveLocation", ePrefType.Enum, "pfbuilder_projectdir", "pfbuilder_userdir" )]
        public eSaveLocation SaveLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as NotSet rather than an accepted or declined answer.
        /// </summary>
        [Prefs( InvalidPkgNameConfirmPref, 100, "invalid package name confirm pref", "pfbuilder_pkgNameConfirm", ePrefType.ConfirmPref )]
        public ConfirmDialog.eStandardAcceptancePreference InvalidPkgNameConfirm { get; set; } = ConfirmDialog.eStandardAcceptancePreference.NotSet;
    }
}
