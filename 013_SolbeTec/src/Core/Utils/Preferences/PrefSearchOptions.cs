using System;

namespace SolbeTec.Core.Utils.Preferences
{
    /// <summary>How PreferencesManager.Find matches keys.</summary>
    [Flags]
    public enum PrefSearchOptions
    {
        None = 0,
        UseRegex = 1,
        /// <summary>Only the key itself.</summary>
        SearchExactMatch = 2,
    }
}
