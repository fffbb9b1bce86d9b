/*
 * Tests preferences, search and replace, the inspector and the workspace overview in two ways.
 * Tests that need a restart start the IDE as a separate process per run and read what it printed.
 * The rest drive the one started IDE shared by the collection through its Run method and the
 * static project and window managers. Tests on the shared IDE must leave it as they found it: Open
 * closes any project and every window first, and tests that turn the code editor preference on
 * restore its old value and close all windows in a finally block.
 */
using System.Diagnostics;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The Preferences dialog (032), search and replace (038), the workspace overview (039) and the inspector (051), driven
/// as a user would through the started IDE on a project with scripts, objects and a sprite.
/// </summary>
[Collection("started IDE")]
public class PreferencesSearchInspectorTests(StartedIde ide)
{
    /// <summary>Starts the IDE program with the user's home given, types the lines and returns what it wrote.</summary>
    internal static string RunProgram(string _dataHome, params string[] _lines)
    {
        // Runs the built host from the test output folder under dotnet with piped input and
        // output; UseShellExecute must be false for the pipes to be allowed.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "IdeHost.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        // XDG_DATA_HOME points the program's user data at the given home, so a run with the same
        // home reads the preferences an earlier run saved there.
        start.Environment["XDG_DATA_HOME"] = _dataHome;
        using var process = Process.Start(start)!;
        // Reading starts before any line is written, so a child that fills its output pipe cannot
        // block while the test is still writing to it.
        var output = process.StandardOutput.ReadToEndAsync();
        // :quit is added as the last line so the program ends after the given lines.
        foreach (var line in _lines.Append(":quit"))
            process.StandardInput.WriteLine(line);
        // Closing input tells the program that no more lines will come.
        process.StandardInput.Close();
        // Waits at most two minutes; the output task is only read after the exit, by which time
        // the child's output has ended.
        Assert.True(process.WaitForExit(120_000), "the IDE did not exit");
        return output.Result;
    }

    [Fact]
    public void APreferenceChangedInThePreferencesIsReadBackAfterARestart()
    {
        string home = Directory.CreateTempSubdirectory("prefs-home").FullName;

        // Unticks the start page's setup wizard box and confirms with OK.
        var first = RunProgram(home, "open_prefs_tree", ":click \"Start Page\"", "get_help_tag", ":windows",
            ":tick \"[x] SS_Pref_ShowSetupWizard\"", ":click pref_ok_button", ":windows");
        // The page of the category picked lists its preferences with their values; its help tag is the style's.
        Assert.Contains("CheckBox setting_value: [x] SS_Pref_ShowSetupWizard", first);
        Assert.Contains("Preferences_StartPage", first);
        // Only the text after the last mention of the OK button is searched, so the dialog must
        // have closed once OK was pressed.
        Assert.DoesNotContain("PreferencesDialog", first[first.LastIndexOf("pref_ok_button", StringComparison.Ordinal)..]);

        var second = RunProgram(home, "open_prefs_tree", ":click \"Start Page\"", ":windows");
        // The second run with the same home shows the box unticked, read back from the saved
        // preferences.
        Assert.Contains("CheckBox setting_value: [ ] SS_Pref_ShowSetupWizard", second);
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheThemeOutputWindowsVisualEditorAndPackageManPagesOpenAndTheirChangesAreReadBackAfterARestart()
    {
        string home = Directory.CreateTempSubdirectory("prefs-home").FullName;
        // The package manager's folder with two package sources, the default one to be picked from them.
        Directory.CreateDirectory(Path.Combine(home, "SolbeTec", "IDE"));
        File.WriteAllText(Path.Combine(home, "package_sources.json"), """{ "Sources": [ { "Name": "GM Tools", "URL": "http://127.0.0.1:9/", "Scopes": "@gm", "InstallSubdirectory": "gm" }, { "Name": "Team", "URL": "http://127.0.0.1:9/", "Scopes": "@team", "InstallSubdirectory": "team" } ] }""");
        // Its registry config is asked of this machine (refused at once): the sources are the saved ones.
        File.WriteAllText(Path.Combine(home, "SolbeTec", "IDE", "local_settings.json"), $$"""{ "machine.PackageMan.packagesInstallPath": "{{home}}", "machine.PackageMan.RegistryConfigUrl": "http://127.0.0.1:9/config.json" }""");

        // Sets the theme's font size, gives one output window style and one visual editor style
        // new colours, and selects the Team source; each :select names its control by the text it
        // shows.
        var first = RunProgram(home, "open_prefs_tree", ":click Theme", ":type setting_size 14", ":windows",
            ":click \"Output Windows\"", ":select \"OutputWindowTextSettings #FFBCBCBC\" #FF0000FF",
            ":click \"Visual Editor\"", ":select \"GMLVisual_Pref_CommentStyle #FF70E253\" #FFFF0000",
            ":click PackageMan", ":select setting_value Team", ":click pref_ok_button");
        Assert.Contains("ComboBox cbSetting", first);
        Assert.DoesNotContain("Command :", first);

        // A new run on the same home shows every page's new value, so each change was saved and
        // not only shown.
        var second = RunProgram(home, "open_prefs_tree", ":click Theme", ":windows", ":click \"Output Windows\"", ":windows",
            ":click \"Visual Editor\"", ":windows", ":click PackageMan", ":windows");
        Assert.Contains("NumericTextBox setting_size: 14", second);
        Assert.Contains("ColourSelectButton : OutputWindowTextSettings #FF0000FF", second);
        Assert.Contains("ColourSelectButton : GMLVisual_Pref_CommentStyle #FFFF0000", second);
        Assert.Contains("StringArrayComboGadget setting_value: Team", second);
        Directory.Delete(home, true);
    }

    [Fact]
    public void AValueThePreferencesCantSetIsReportedWithItsReason()
    {
        ide.Run("open_prefs_tree");
        ide.Run(":click \"Code Editor 2\"");
        // The :windows listing numbers each widget with #; for example a row "#7 NumericTextBox
        // setting_value" gives 7, and the box is then addressed as #7.
        var number = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) NumericTextBox setting_value").Groups[1].Value;
        ide.Run($":type #{number} abc");
        // Apply is pressed rather than OK so the failure is reported while the dialog stays open;
        // Cancel then closes it.
        Assert.Contains("failed: Error: Failed to set preference:", ide.Run(":click pref_apply_button"));
        ide.Run(":click pref_cancel_button");
    }

    /// <summary>
    /// Opens a project on the shared IDE from a clean state: any open project is closed without
    /// saving and every window is closed, so what an earlier test left open cannot change what the
    /// next listing shows.
    /// </summary>
    private void Open(string yyp)
    {
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
        Assert.Contains("Opened project", ide.Run($":open \"{yyp}\""));
    }

    [Fact]
    public void SearchFindsEveryMatchInTheProjectsCodeAndReplaceAllChangesTheFiles()
    {
        string yyp = NavigationAndHistoryTests.NewProject(), dir = Path.GetDirectoryName(yyp)!;
        Open(yyp);

        // Opens search and replace.
        ide.Run(":key Ctrl+Shift+H");
        ide.Run(":type search_text speed");
        var found = ide.Run(":click FindAllButton") + ide.Run(":windows");
        // Both scripts and both objects' Create events, listed in the search output panel.
        foreach (var row in new[] { "scr_move", "scr_helper", "obj_player: Event_Create(1): speed = 4;", "obj_enemy: Event_Create(1): speed = 4;" })
            Assert.Contains(row, found);
        Assert.Contains("search_status: SearchReplace_Complete", found);
        Assert.Contains("StopSearchButton: SearchReplace_Stop (disabled)", found);
        // Scripts unticked in the kinds filter: the object events' matches only (ticked again after).
        ide.Run(":select combo_filters [x] SearchReplace_FilterScripts");
        var objects = ide.Run(":click FindAllButton") + ide.Run(":windows");
        Assert.Contains("obj_enemy: Event_Create(1): speed = 4;", objects);
        Assert.DoesNotContain("scr_move", objects);
        ide.Run(":select combo_filters [ ] SearchReplace_FilterScripts");

        ide.Run(":type replace_text velocity");
        // Replace all asks before changing anything; yes carries it out, and closing the project
        // with yes saves, so the files on disk show the replacements.
        Assert.Contains("SearchReplace_ReplaceAllQuery", ide.Run(":click ReplaceAllButton") + ide.Run(":windows"));
        ide.Run(":answer yes");
        ide.Run("close_project_ss");
        ide.Run(":answer yes");
        // Every speed in the script and in the enemy's Create event has become velocity, with the
        // rest of the text unchanged.
        Assert.Equal("function scr_move() { return velocity; }\n", File.ReadAllText(Path.Combine(dir, "scripts", "scr_move", "scr_move.gml")));
        Assert.Equal("velocity = 4;\n", File.ReadAllText(Path.Combine(dir, "objects", "obj_enemy", "Create_0.gml")));
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
    }

    [Fact]
    public void ReplaceWhileTheEndOfResultsQuestionIsOpenDoesNothing()
    {
        Open(NavigationAndHistoryTests.NewProject());
        ide.Run(":key Ctrl+Shift+H");
        ide.Run(":type search_text return");
        ide.Run(":type replace_text yield");
        // Find next past the last match asks whether to start again from the first.
        string windows = "";
        // Find next is clicked at most ten times, with half a second each time for the search to
        // move on, until the question shows; the listing from the last try is kept for the
        // assertion.
        for (int i = 0; i < 10 && !windows.Contains("SearchReplace_EndOfResults"); i++)
            windows = ide.Run(":click FindNextButton") + ide.Run(":wait 0.5") + ide.Run(":windows");
        Assert.Contains("SearchReplace_EndOfResults", windows);
        // Replace while the question is open must not report a failure; no then dismisses the
        // question.
        Assert.DoesNotContain("failed", ide.Run(":click ReplaceSelectedButton"));
        ide.Run(":answer no");
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
    }

    [Fact]
    public void TheInspectorShowsTheEditedResourceAndARenameInItIsSaved()
    {
        string yyp = NavigationAndHistoryTests.NewProject(), dir = Path.GetDirectoryName(yyp)!;
        // The code editor preference lives in the process shared by all tests, so its old value is
        // kept and restored in finally whatever the outcome.
        bool editorWasOn = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.Code Editor 2.Enabled", false);
        SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        try
        {
            Open(yyp);
            // The script opened in the code editor is the one inspected: the inspector opens on it.
            ide.Run(":edit scr_move");
            var windows = ide.Run(":windows");
            Assert.Contains("TextBox name_textbox: scr_move", windows);
            Assert.Contains("ScriptPath: " + Path.Combine(dir, "scripts", "scr_move", "scr_move.gml"), windows);

            // Typing a new name in the inspector renames the script; the save at the close moves
            // its folder and file and updates the project's resource entry.
            ide.Run(":type name_textbox scr_run");
            ide.Run("close_project_ss");
            ide.Run(":answer yes");
            Assert.True(File.Exists(Path.Combine(dir, "scripts", "scr_run", "scr_run.gml")));
            Assert.Contains("\"name\":\"scr_run\",\"path\":\"scripts/scr_run/scr_run.yy\"", File.ReadAllText(yyp));
        }
        finally
        {
            SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", editorWasOn);
            while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
                ide.Run(":close");
        }
    }

    [Fact]
    public void TheInspectorsSearchMovesBetweenTheMatchingRowsAndCancelClearsIt()
    {
        bool editorWasOn = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.Code Editor 2.Enabled", false);
        SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        try
        {
            Open(NavigationAndHistoryTests.NewProject());
            ide.Run(":edit obj_player Create_0");
            // The count shows the current match over all matches: 1/12 for physics, and next moves
            // it to 2/12.
            Assert.DoesNotContain("Command", ide.Run(":type search_box physics"));
            Assert.Contains("Label search_count_label: 1/12", ide.Run(":windows"));
            ide.Run(":click search_next");
            Assert.Contains("Label search_count_label: 2/12", ide.Run(":windows"));
            // Cancel empties the search, so both numbers go back to zero.
            ide.Run(":click search_cancel");
            Assert.Contains("Label search_count_label: 0/0", ide.Run(":windows"));
        }
        finally
        {
            SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", editorWasOn);
            while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
                ide.Run(":close");
        }
    }

    [Fact]
    public void TheWorkspaceOverviewSwitchesToTheDocumentPicked()
    {
        bool editorWasOn = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get("cloud.Code Editor 2.Enabled", false);
        SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        try
        {
            Open(NavigationAndHistoryTests.NewProject());
            ide.Run(":edit scr_move");
            ide.Run(":edit scr_helper");
            // Before the switch, the later opened scr_helper has the focus, not scr_move.
            Assert.DoesNotContain("text_editor_panel2 (focused): function scr_move()", ide.Run(":windows"));

            // Ctrl held: Tab opens the overview, Tab again moves on to the other document; letting go switches to it.
            ide.Run(":key Ctrl+Tab Ctrl+Tab");
            var windows = ide.Run(":windows");
            Assert.Contains("text_editor_panel2 (focused): function scr_move()", windows);
            // Letting go of Ctrl closes the overview as well as switching.
            Assert.DoesNotContain("WorkspaceOverviewWindow", windows);
        }
        finally
        {
            SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", editorWasOn);
            while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
                ide.Run(":close");
        }
    }
}
