/*
 * Holds three start-page preferences. Each is a property with a default value and a Prefs
 * attribute giving its key, description text and value kind, either boolean or enum.
 */
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>The start page's preferences (registered when the plugin is initialised).</summary>
    public class StartScreenPrefs
    {
        /// <summary>
        /// Defaults to true, so the wizard shows until this preference is switched off.
        /// </summary>
        [Prefs("cloud.Start Page.ShowSetupWizard", 0, "Show the setup wizard on the start page", "SS_Pref_ShowSetupWizard", ePrefType.boolean)]
        public bool ShowSetupWizard { get; set; } = true;

        [Prefs("cloud.Start Page.RecentProjListStyle", 1, "How the recent projects are listed", "SS_Pref_RecentProjListStyle", ePrefType.Enum)]
        public eListStyle RecentProjListStyle { get; set; } = eListStyle.List;

        [Prefs("cloud.Start Page.TemplateFilterDefault", 2, "Which templates the new project page lists", "SS_Pref_TemplateFilter", ePrefType.Enum)]
        public eTemplateFilter TemplateFilterDefault { get; set; } = eTemplateFilter.ShowAll;
    }
}
