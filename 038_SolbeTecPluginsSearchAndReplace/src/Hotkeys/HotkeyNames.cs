/*
 * Groups constant strings used as hotkey names for search and replace.
 */
namespace SolbeTec.Plugins.SearchAndReplace.Hotkeys;

public static class HotkeyNames
{
    /// <summary>
    /// Unlike the names below, this value has spaces and differs from its identifier.
    /// </summary>
    public const string OpenSearchAndReplace = "Open Search and Replace";

    public const string SearchReplaceNext = "SearchReplaceNext";
    public const string SearchReplacePrevious = "SearchReplacePrevious";
}
