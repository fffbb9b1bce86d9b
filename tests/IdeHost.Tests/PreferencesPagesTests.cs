/*
 * Drives preference pages in a new IDE process per run, each with its own temporary home so the
 * user's preferences start empty. A page is opened from the preferences tree, changed through
 * typed commands and confirmed with OK. It is then checked in the settings file the IDE writes
 * under that home, and again in the page's widgets as a second run on the same home shows them.
 * The process launcher is shared with the search and inspector tests, and every test deletes its
 * home at the end.
 */
namespace IdeHost.Tests;

/// <summary>
/// Preference pages (032) of the code editor's theme (021), two platforms (004) and Feather (021), each changed as a
/// user would from the IDE's start and read back from the user's preferences at the next start.
/// </summary>
[Collection("started IDE")]
public class PreferencesPagesTests
{
    /// <summary>
    /// Reads the settings file the IDE keeps under the given home as text; the tests match single
    /// key and value pairs in it rather than parsing it, so a change of spacing in the file would
    /// break them.
    /// </summary>
    private static string Kept(string _home) => File.ReadAllText(Path.Combine(_home, "SolbeTec", "IDE", "local_settings.json"));

    [Fact]
    public void ANewThemeFromTheCurrentOneTakesItsNameAndTheScopeAddedToIt()
    {
        string home = Directory.CreateTempSubdirectory("theme-home").FullName;

        // Makes a theme from the current one named Mine, then adds a scope named Strings that
        // matches string.quoted; :windows lists the open widgets before OK closes the preferences.
        var output = PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click Theme", ":click btnNewTheme",
            ":click TextMateTheme_New_FromCurrent", ":type tbName Mine", ":click btnOK",
            ":click btnAddScope", ":type tbName Strings", ":type tbScopes string.quoted", ":click btnOK", ":windows", ":click pref_ok_button");
        Assert.DoesNotContain("Command :", output);
        Assert.Contains(": Strings - string.quoted", output);
        // The scope is also written into the new theme's file in the Themes folder, and the theme
        // becomes the code editor's selected one in the kept settings.
        Assert.Contains("<string>string.quoted</string>", File.ReadAllText(Path.Combine(home, "SolbeTec", "IDE", "Themes", "Mine.tmTheme")));
        Assert.Contains("\"cloud.Code Editor 2.Theme.themeName\": \"Mine\"", Kept(home));
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheLinuxSteamRuntimeFolderPickedIsKeptAndReadBack()
    {
        string home = Directory.CreateTempSubdirectory("linux-prefs-home").FullName;
        string folder = Directory.CreateDirectory(Path.Combine(home, "steam-runtime")).FullName;

        // :answer gives the folder picker the folder made above; a second run with the same home
        // shows it back in the page's text box.
        PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click Linux", ":click setting_button", $":answer {folder}", ":click pref_ok_button");
        Assert.Contains($"\"machine.Platform Settings.Linux.steamrt_sdk_dir\": \"{folder}\"", Kept(home));
        Assert.Contains($"TextBox setting_value: {folder}", PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click Linux", ":windows"));
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheOperaGXDefaultWebAddressIsTypedKeptAndReadBack()
    {
        string home = Directory.CreateTempSubdirectory("operagx-prefs-home").FullName;

        // The first word after :type picks the text box by the address it holds and the rest
        // replaces it, so only the new address is kept.
        PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click operagx", ":type http://127.0.0.1 http://localhost:8080", ":click pref_ok_button");
        Assert.Contains("\"machine.Platform Settings.operagx.default_web_address\": \"http://localhost:8080\"", Kept(home));
        Assert.Contains("TextBox setting_value: http://localhost:8080", PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click operagx", ":windows"));
        Directory.Delete(home, true);
    }

    [Fact]
    public void FeathersNamingRulesPageShowsItsRulesAndAChangeIsReadBack()
    {
        string home = Directory.CreateTempSubdirectory("feather-prefs-home").FullName;

        // The page is opened by its quoted tree label, its rules are listed as tree nodes, and the
        // prefix box holding ac_ is given anim_, which is kept under the animation curve rule's
        // key.
        var first = PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click \"Naming Rules\"", ":windows", ":type ac_ anim_", ":click pref_ok_button");
        Assert.Contains("Label content_label: Feather Settings - Naming Rules", first);
        Assert.Contains("TreeViewNode : AnimationCurveNameRule", first);
        Assert.Contains("\"cloud.Feather Settings.Naming Rules.AnimationCurveNameRule.Prefix\": \"anim_\"", Kept(home));
        Assert.Contains("TextBox setting_value: anim_", PreferencesSearchInspectorTests.RunProgram(home, "open_prefs_tree", ":click \"Naming Rules\"", ":windows"));
        Directory.Delete(home, true);
    }
}
