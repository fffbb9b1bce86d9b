using System;

namespace SolbeTec.Core.Utils.Preferences
{
    /// <summary>How PreferencesManager.Find matches keys.</summary>
    [Flags]
    public enum PrefSearchOptions
    {
        None = 0,
        UseRegex = 1,
        /// <summary>The key itself only (no wildcard).</summary>
        SearchExactMatch = 1 << 1,
        /// <summary>A "PATH.*" pattern takes the keys at every depth below PATH, not only its direct ones.</summary>
        eSearch_IncludeSubsettings = 1 << 2,
        /// <summary>Also the preferences that only group others (categories).</summary>
        eSearch_IncludeAllGroups = 1 << 3,
    }
}
