/*
 * Drives the code editor through the shared started IDE the way a user would. Each test builds a
 * fresh three-resource project under the user folder, sends commands and keys through ide.Run, and
 * then checks the ":windows" listing, the clipboard or the files on disk. Open goes through
 * CloseAll first, which switches the code editor preference on and leaves no project and no
 * windows. Most tests end with CloseAll. In the listing, EditorLine picks out the editor panel's
 * line; the assertions expect the panel's line breaks to show there as spaces. Eventually repeats
 * commands whose result depends on the language server, for up to about two minutes.
 */
using System.Diagnostics;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The code editor (021) and the plugins on it, driven as a user would through the started IDE: open a script or an
/// object event, type, undo, save; the language server (BrivaVel, started as a process) reports a syntax error typed
/// and goes to a definition; bookmarks; find and replace in the script; the output windows.
/// </summary>
[Collection("started IDE")]
public class CodeEditorTests(StartedIde ide)
{
    /// <summary>A project as the model writes it: two scripts (scr_use calls scr_add) and an object with a Create event.</summary>
    private string NewProject()
    {
        // The folder name ends in the first six hex digits of a new GUID, such as "Code3f9a1c", so
        // every call makes a separate project and earlier runs' folders never clash.
        var dir = Path.Combine(ide.UserFolder, "Projects", "Code" + Guid.NewGuid().ToString("N")[..6]);
        // Gathers one resource entry per script and the object, each with a trailing comma, and
        // splices them into the .yyp's resources array at the end. The project reader accepts
        // trailing commas, as the JSON throughout shows.
        var resources = "";
        // scr_use calls scr_add, which go-to-definition depends on. Many caret tests count columns
        // along scr_use's first line, "var total = scr_add(1, 2);".
        foreach (var (name, code) in new[] { ("scr_add", "function scr_add(a, b)\n{\n\treturn a + b;\n}\n"), ("scr_use", "var total = scr_add(1, 2);\nshow_debug_message(total);\n") })
        {
            Directory.CreateDirectory(Path.Combine(dir, "scripts", name));
            // The $$ raw string keeps single braces as literal JSON and interpolates only
            // {{name}}.
            File.WriteAllText(Path.Combine(dir, "scripts", name, name + ".yy"), $$"""{ "$GMScript": "", "%Name": "{{name}}", "isCompatibility": false, "isDnD": false, "name": "{{name}}", "parent": { "name": "Demo", "path": "Demo.yyp", }, "resourceType": "GMScript", "resourceVersion": "2.0", }""");
            File.WriteAllText(Path.Combine(dir, "scripts", name, name + ".gml"), code);
            resources += $$"""{"id":{"name":"{{name}}","path":"scripts/{{name}}/{{name}}.yy",},},""";
        }
        Directory.CreateDirectory(Path.Combine(dir, "objects", "obj_player"));
        // The single event has eventType 0 and eventNum 0, and its code lives in Create_0.gml.
        // ":edit obj_player Create_0" opens that file, and the project health test deletes it.
        File.WriteAllText(Path.Combine(dir, "objects", "obj_player", "obj_player.yy"), """{ "$GMObject": "", "%Name": "obj_player", "eventList": [ {"$GMEvent":"","%Name":"","collisionObjectId":null,"eventNum":0,"eventType":0,"isDnD":false,"name":"","resourceType":"GMEvent","resourceVersion":"2.0",}, ], "name": "obj_player", "parent": {"name": "Demo", "path": "Demo.yyp",}, "parentObjectId": null, "resourceType": "GMObject", "resourceVersion": "2.0", "spriteId": null, }""");
        File.WriteAllText(Path.Combine(dir, "objects", "obj_player", "Create_0.gml"), "hp = 100;\n");
        resources += """{"id":{"name":"obj_player","path":"objects/obj_player/obj_player.yy",},},""";
        File.WriteAllText(Path.Combine(dir, "Demo.yyp"), $$"""{ "$GMProject": "", "%Name": "Demo", "AudioGroups": [], "configs": { "children": [], "name": "Default", }, "defaultScriptType": 0, "Folders": [], "IncludedFiles": [], "isEcma": false, "LibraryEmitters": [], "MetaData": {}, "name": "Demo", "resources": [ {{resources}} ], "resourceType": "GMProject", "resourceVersion": "2.0", "RoomOrderNodes": [], "templateType": null, "TextureGroups": [], }""");
        return Path.Combine(dir, "Demo.yyp");
    }

    /// <summary>
    /// Returns the .yyp path so that tests can find the script files next to it and check what was
    /// saved.
    /// </summary>
    private string Open()
    {
        CloseAll();
        var path = NewProject();
        Assert.Contains("Opened project", ide.Run($":open \"{path}\""));
        return path;
    }

    private void CloseAll()
    {
        // The code editor on (the debugger and build tests turn it off when they end).
        SolbeTec.Core.Utils.Preferences.PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        // The previous test's project is closed with its save prompt answered no, so its unsaved
        // edits never reach disk.
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        // Loops until the window manager lists no windows, so the next project opens onto an empty
        // desktop.
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
    }

    /// <summary>The listed line of the editor's panel (its text).</summary>
    private static string EditorLine(string windows, bool focused = false) =>
        windows.Split('\n').FirstOrDefault(l => l.Contains("TextEditorPanel text_editor_panel2") && (!focused || l.Contains(" (focused)"))) ?? "";

    /// <summary>Runs the lines until the check holds for what the last one wrote (the language server answers on its own time).</summary>
    private string Eventually(Func<string, bool> check, params string[] lines)
    {
        // Each round runs every line in order and joins all their outputs, so the check sees the
        // whole concatenation, not only the last line's output. The do-while runs at least once.
        var watch = Stopwatch.StartNew();
        string output;
        do
        {
            output = string.Concat(lines.Select(ide.Run));
            if (check(output))
                return output;
            // Waits half a second between rounds. Rounds stop once 120 seconds have passed.
            Thread.Sleep(500);
        }
        while (watch.Elapsed < TimeSpan.FromSeconds(120));
        // On timeout, returns the last output unchecked, so the caller's assertion fails while
        // showing what was actually seen.
        return output;
    }

    [Fact]
    public void AScriptOpensTypingChangesItUndoRestoresAndSavingWritesTheGml()
    {
        var path = Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // Enter after the typed text breaks the line before "var", giving "x = 1; var total" in
        // the listing. Ctrl+Z then undoes only the break, giving "x = 1;var total", while the
        // typed text stays.
        ide.Run(":type . x = 1;");
        ide.Run(":key Enter");
        Assert.Contains("text_editor_panel2 (focused): x = 1; var total", EditorLine(ide.Run(":windows"), focused: true));

        ide.Run(":key Ctrl+Z");
        Assert.Contains("x = 1;var total", EditorLine(ide.Run(":windows")));

        ide.Run("close_project_ss");
        // Answering yes to the close prompt saves. The file check that follows proves the undo
        // state is what was written.
        Assert.Contains("Project saved", ide.Run(":answer yes"));
        Assert.Equal("x = 1;var total = scr_add(1, 2);\nshow_debug_message(total);\n", File.ReadAllText(Path.Combine(Path.GetDirectoryName(path)!, "scripts", "scr_use", "scr_use.gml")));
    }

    /// <summary>Code appended to a script (as the code publishing does) is written, and the script's file is watched again after.</summary>
    [Fact]
    public void CodeAppendedToAScriptIsWrittenAndTheScriptIsWatchedAgain()
    {
        var path = Open();
        var script = (GMScript)ProjectManager.Current!.FindResourceByName("scr_use");
        // The files the language server is given at the opening are written with the script ignored for a while.
        Thread.Sleep(ProjectManager.Current.Watcher.IgnoreToleranceMs + 1000);
        Assert.True(CodePublisher2.Driver.AppendToExistingScript(script, "y = 2;"));
        // The existing "\n" ending is followed by two Environment.NewLine and then the appended
        // code.
        Assert.EndsWith("show_debug_message(total);\n" + Environment.NewLine + Environment.NewLine + "y = 2;",
            File.ReadAllText(Path.Combine(Path.GetDirectoryName(path)!, "scripts", "scr_use", "scr_use.gml")));
        // Once the watcher's tolerance has passed, later changes to the file from outside are noticed.
        Thread.Sleep(ProjectManager.Current.Watcher.IgnoreToleranceMs + 1000);
        // After the tolerance passes a second time, the script must no longer be among the
        // watcher's ignored resources.
        Assert.DoesNotContain(script, ProjectManager.Current.Watcher.GetIgnoredResources());
        CloseAll();
    }

    [Fact]
    public void AnObjectEventOpensInTheEditor()
    {
        Open();
        ide.Run(":edit obj_player Create_0");
        Assert.Contains("hp = 100;", EditorLine(ide.Run(":windows")));
        CloseAll();
    }

    [Fact]
    public void ASyntaxErrorTypedIsListedInTheDiagnosticsWindow()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":type . if (");
        // The keys go in one at a time, so the server may first report on the text typed so far; the wait is for the whole text's error.
        var windows = Eventually(o => o.Contains("DiagnosticsListBox grid_container: E GM1100 Expected an expression but found 'var' scr_use 0:4") && o.Contains("1 Errors"), "show_diagnostics", ":windows");
        // The position is zero-based. "if (" fills columns 0 to 3 of the first line, so the 'var'
        // that follows starts at column 4.
        Assert.Contains("1 Errors", windows);
        Assert.Contains("DiagnosticsListBox grid_container: E GM1100 Expected an expression but found 'var' scr_use 0:4", windows);

        // Selects all diagnostics rows and copies them. The clipboard text begins with the single
        // error's row.
        ide.Run("feather_lint_message_select_all");
        ide.Run("feather_lint_message_copy");
        Assert.StartsWith("E GM1100 Expected an expression but found 'var' scr_use 0:4", Core.CoreOS.System.SystemClipboard.GetText());
        CloseAll();
    }

    [Fact]
    public void GoToDefinitionOpensTheDeclaringScript()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // Fourteen Right presses place the caret at column 14 of "var total = scr_add(1, 2);",
        // between "sc" and "r", inside the call to scr_add. F12 then opens the script that
        // declares it.
        for (int i = 0; i < 14; i++)
            ide.Run(":key Right");
        // The answer comes from the language server once it has the project.
        var windows = Eventually(o => EditorLine(o, focused: true).Contains("function scr_add(a, b)"), ":key F12", ":windows");
        Assert.Contains("function scr_add(a, b)", EditorLine(windows, focused: true));
        CloseAll();
    }

    [Fact]
    public void RenameWithF2RenamesEveryUseAndSavingWritesIt()
    {
        var path = Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // Five Right presses put the caret at column 5, inside "total". F2 opens the rename dialog
        // with that identifier already filled in and focused.
        for (int i = 0; i < 5; i++)
            ide.Run(":key Right");
        Assert.Contains("TextBox TextBoxNewIdentifier (focused): total", ide.Run(":key F2") + ide.Run(":windows"));
        ide.Run(":type . sum");
        // The edit comes from the language server once it has the project (the dialog stays open until then).
        var windows = Eventually(o => EditorLine(o).Contains("(sum)"), ":click ButtonApply", ":wait 1", ":windows");
        // Each round clicks Apply, waits a second and reads the listing until "(sum)" appears.
        // That marks the second use, show_debug_message(sum), which shows every use was renamed
        // and not just the one under the caret.
        Assert.Contains("var sum = scr_add(1, 2); show_debug_message(sum);", EditorLine(windows));

        ide.Run("close_project_ss");
        Assert.Contains("Project saved", ide.Run(":answer yes"));
        // The saved file keeps its original "\n" line breaks around the renamed identifiers.
        Assert.Equal("var sum = scr_add(1, 2);\nshow_debug_message(sum);\n", File.ReadAllText(Path.Combine(Path.GetDirectoryName(path)!, "scripts", "scr_use", "scr_use.gml")));
    }

    [Fact]
    public void F12OnABuiltInOpensTheManualAtItsPageOrAtItsStart()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // "var" is a keyword: the language server answers help://var.
        var manual = ide.Ide.WebServices.TrimEnd('/') + "/manual";
        // With the caret at the start of the text, F12 lands on "var", so the manual opens with
        // the topic query.
        Assert.Contains($"Open in browser: {manual}?topic=var", Eventually(o => o.Contains("Open in browser"), ":key F12"));
        // The number 1 has no declaration.
        for (int i = 0; i < 20; i++)
            ide.Run(":key Right");
        // Twenty Right presses place the caret before the "1" in "scr_add(1, 2)". With no topic,
        // the manual's plain address is followed directly by a line break. Removing "\r" lets the
        // check pass with either line ending.
        Assert.Contains($"Open in browser: {manual}\n", Eventually(o => o.Contains("Open in browser"), ":key F12").Replace("\r", ""));
        CloseAll();
    }

    [Fact]
    public void AChangeDiscardedWhenAnotherProjectOpensIsNotWrittenAndItsEditorCloses()
    {
        var gml = Path.Combine(Path.GetDirectoryName(Open())!, "scripts", "scr_use", "scr_use.gml");
        var text = File.ReadAllText(gml);
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":type . y = 2;");
        // Opening a second project while scr_use has unsaved typing raises a prompt. Answering no
        // discards the change, so the file keeps its old text and the editor closes.
        ide.Run($":open \"{NewProject()}\"");
        Assert.Contains("Opened project", ide.Run(":answer no"));
        Assert.Equal(text, File.ReadAllText(gml));
        Assert.DoesNotContain("text_editor_panel2", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void BookmarksAreSetListedGoneToAndCleared()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Down");
        ide.Run(":key Ctrl+Shift+3");
        Assert.Contains("Bookmark 3: scr_use line 2", ide.Run(":bookmarks"));

        ide.Run(":edit scr_add");
        ide.Run(":click text_editor_panel2");
        // Ctrl+3, pressed from scr_add's editor, brings scr_use's editor back to the front at the
        // bookmarked line.
        ide.Run(":key Ctrl+3");
        Assert.Contains("var total", EditorLine(ide.Run(":windows"), focused: true));

        // The same key pressed again on the bookmarked line clears bookmark 3.
        ide.Run(":key Ctrl+Shift+3");
        Assert.DoesNotContain("Bookmark 3", ide.Run(":bookmarks"));
        CloseAll();
    }

    [Fact]
    public void FindAndReplaceInTheScriptReplacesEveryMatch()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run("open_search_in_script_replace");
        ide.Run(":type search_text total");
        ide.Run(":type replace_text sum");
        // Both uses of "total", in the declaration and in the call, are replaced.
        ide.Run(":click replace_all");
        Assert.Contains("var sum = scr_add(1, 2); show_debug_message(sum);", EditorLine(ide.Run(":windows")));
        CloseAll();
    }

    [Fact]
    public void TheOpenEditorsOpenAgainWithTheProject()
    {
        var path = Open();
        ide.Run(":edit scr_add");
        ide.Run(":edit scr_use");
        ide.Run("close_project_ss");
        // Reopening the same path brings back both editors that were open when the project closed.
        ide.Run(":answer ok");
        ide.Run($":open \"{path}\"");
        var editors = ide.Run(":windows").Split('\n').Where(l => l.Contains("TextEditorPanel text_editor_panel2")).ToList();
        Assert.Equal(2, editors.Count);
        Assert.Contains(editors, l => l.Contains("function scr_add"));
        Assert.Contains(editors, l => l.Contains("var total = scr_add"));
        // A name is looked for first in the window in front: the one :edit focused.
        ide.Run(":edit scr_add");
        ide.Run(":click text_editor_panel2");
        ide.Run(":type . u = 6;");
        Assert.Contains("(focused): u = 6;function scr_add", EditorLine(ide.Run(":windows"), focused: true));
        CloseAll();
    }

    [Fact]
    public void ARightClickInTheEditorOpensItsMenu()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":rclick text_editor_panel2");
        Assert.Contains("MenuEntry TextEditor_Copy", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void TheEditorTabsMenuCopiesTheScriptsFullPath()
    {
        var path = Open();
        ide.Run(":edit scr_use");
        var tab = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) DesktopTab ").Groups[1].Value;
        Assert.Contains("MenuEntry TextDocumentTab_CMenu_CopyFullPath", ide.Run(":rclick #" + tab) + ide.Run(":windows"));
        ide.Run(":click TextDocumentTab_CMenu_CopyFullPath");
        // The full path copied is the script's .yy resource file, not its .gml code file.
        Assert.Equal(Path.Combine(Path.GetDirectoryName(path)!, "scripts", "scr_use", "scr_use.yy"), Core.CoreOS.System.SystemClipboard.GetText());
        CloseAll();
    }

    [Fact]
    public void ShiftEndSelectsToTheLineEnd()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // From the start of the text, Shift+End selects the whole first line. Typing X replaces
        // that selection, so X is followed directly by the line break and the second line.
        ide.Run(":key Shift+End");
        ide.Run(":type . X");
        Assert.Contains("text_editor_panel2 (focused): X show_debug_message(total);", EditorLine(ide.Run(":windows"), focused: true));
        CloseAll();
    }

    [Fact]
    public void DeleteRemovesTheCharactersSelectedWithShift()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Ctrl+Home");
        // Two Shift+Right presses select "va", and Delete removes the selection, leaving "r
        // total".
        ide.Run(":key Shift+Right");
        ide.Run(":key Shift+Right");
        ide.Run(":key Delete");
        Assert.Contains("(focused): r total = scr_add", EditorLine(ide.Run(":windows"), focused: true));
        CloseAll();
    }

    [Fact]
    public void CommentingALineKeepsTheCaretBeforeTheSameCharacter()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // With the caret at column 2, between "va" and "r", Ctrl+K puts "//" in front of the line.
        // The caret moves to column 4, so the X lands in "//vaXr".
        ide.Run(":key Right");
        ide.Run(":key Right");
        // The caret moves on by the two characters put before it, across the words' colour spans.
        ide.Run(":key Ctrl+K");
        ide.Run(":type . X");
        Assert.Contains("(focused): //vaXr total = scr_add(1, 2);", EditorLine(ide.Run(":windows"), focused: true));
        CloseAll();
    }

    [Fact]
    public void JoinLinesOfALineSelectedToTheNextLinesStartKeepsTheNextLine()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Ctrl+Home");
        // The selection runs from the start of the first line to the start of the second. Join
        // lines therefore joins only these two lines, with no space between them, and leaves the
        // second line's text whole.
        ide.Run(":key Shift+Down");
        ide.Run(":rclick text_editor_panel2");
        ide.Run(":click TextEditor_Edit");
        ide.Run(":click TextEditor_JoinLines");
        Assert.Contains("text_editor_panel2: var total = scr_add(1, 2);show_debug_message(total);", EditorLine(ide.Run(":windows")));
        CloseAll();
    }

    [Fact]
    public void GoToLineMovesTheCaretToTheLineTyped()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        // The range is 1 to 3 because the final "\n" leaves an empty third line after the script's
        // two lines of code.
        Assert.Contains("Label gotoline_label: Line (1 - 3)", ide.Run(":key Ctrl+G") + ide.Run(":windows"));
        ide.Run(":type gotoline_textbox 2");
        ide.Run(":click button_ok");
        ide.Run(":type . X");
        Assert.Contains("var total = scr_add(1, 2); Xshow_debug_message(total);", EditorLine(ide.Run(":windows")));
        CloseAll();
    }

    [Fact]
    public void ABadRegexShowsItsError()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Ctrl+F");
        ide.Run(":click regex");
        ide.Run(":type search_text app(le");
        // Regex mode is on and "app(le" has an unclosed group, so the error label shows the
        // pattern instead of searching.
        Assert.Contains("Label lblRegexError: Invalid pattern 'app(le'", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void TheOutputPanelShowsTheConsoleAndClears()
    {
        Open();
        ide.Run("open_output_panel");
        var file = Path.Combine(ide.UserFolder, "console_layout.xml");
        ide.Run("save_project_layout");
        // The layout file is named in the answer to the save dialog. The save writes a message
        // that names that file on the console, which the panel shows.
        ide.Run($":answer \"{file}\"");
        // The panel keeps what it showed before (its document outlives the window).
        Assert.Contains(ide.Run(":windows").Split('\n'), l => l.Contains("output_panel: ") && l.Contains($"Saved layout to '{file}'"));

        ide.Run("clear_output_panel");
        Assert.DoesNotContain("output_panel: Saved layout", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void TheOutputPanelsSelectAllAndCopyPutItsTextOnTheClipboard()
    {
        Open();
        ide.Run("open_output_panel");
        var file = Path.Combine(ide.UserFolder, "copied_layout.xml");
        ide.Run("save_project_layout");
        ide.Run($":answer \"{file}\"");
        ide.Run(":click output_panel");
        ide.Run(":rclick output_panel");
        ide.Run(":click TextEditor_SelectAll");
        ide.Run(":rclick output_panel");
        ide.Run(":click TextEditor_Copy");
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Ctrl+V");
        Assert.Contains($"Saved layout to '{file}'", EditorLine(ide.Run(":windows")));
        CloseAll();
    }

    [Fact]
    public void TheProjectHealthWindowListsTheMissingFilesOfAnOpenedProject()
    {
        // Closes everything directly because this test opens the project itself rather than
        // through Open.
        CloseAll();
        var path = NewProject();
        // Deleting the Create event's code file makes opening report it in the project health
        // window as a missing file, with its path relative to the project.
        File.Delete(Path.Combine(Path.GetDirectoryName(path)!, "objects", "obj_player", "Create_0.gml"));
        ide.Run($":open \"{path}\"");
        var windows = ide.Run(":windows");
        Assert.Contains("OutputPanel_ProjectHealth", windows);
        Assert.Contains("Demo has the following issues: obj_player: the code file 'objects/obj_player/Create_0.gml' is missing", windows);
        CloseAll();
    }

    [Fact]
    public void EnterWithACaretOnEachOfTwoLinesBreaksBothAndTheTextTypedGoesToBoth()
    {
        Open();
        ide.Run(":edit scr_use");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Ctrl+Home");
        // Alt+Down adds a second caret at the start of the line below. Enter then breaks both
        // lines, and X goes in at both carets. Each original line becomes an empty line followed
        // by "X" and its old text.
        ide.Run(":key Alt+Down");
        ide.Run(":key Enter");
        ide.Run(":type . X");
        Assert.Contains("(focused):  Xvar total = scr_add(1, 2);  Xshow_debug_message(total);", EditorLine(ide.Run(":windows"), focused: true));
        CloseAll();
    }
}
