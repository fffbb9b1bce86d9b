using System.Text.RegularExpressions;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The debugger (053) and the breakpoints (036) driven as a user would through the started IDE: a breakpoint set on a
/// script's line in the code editor, the project run for debugging (the runner hands it to the game stand-in,
/// stubs/DebugGame), the game stops there, the call stack and locals show, step and continue; a watch added is kept in
/// the project's cache and read back in the next session; a value edited reaches the game; the profiler lists the
/// scripts the game runs; the attach dialog with a
/// port nothing listens on reports the failed connection.
/// </summary>
[Collection("started IDE")]
public class DebuggerTests(StartedIde ide)
{
    /// <summary>A project whose script computes step, then total from it, on its second and third lines.</summary>
    private static string NewProject(string _name)
    {
        string dir = Directory.CreateTempSubdirectory("debug").FullName;
        void Write(string _path, string _text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, _path))!);
            File.WriteAllText(Path.Combine(dir, _path), _text);
        }
        Write("scripts/scr_move/scr_move.yy", "{\n  \"isCompatibility\": false,\n  \"isDnD\": false,\n  \"name\": \"scr_move\",\n  \"parent\": {\"name\": \"Scripts\", \"path\": \"folders/Scripts.yy\",},\n  \"resourceType\": \"GMScript\",\n  \"resourceVersion\": \"1.0\",\n}");
        Write("scripts/scr_move/scr_move.gml", "function scr_move() {\n    var step = 2;\n    var total = step * 3;\n    x = x + step;\n    return total;\n}\n");
        Write("rooms/rm_start/rm_start.yy", "{\n  \"creationCodeFile\": \"\",\n  \"inheritCode\": false,\n  \"inheritCreationOrder\": false,\n  \"inheritLayers\": false,\n  \"instanceCreationOrder\": [],\n  \"isDnd\": false,\n  \"layers\": [],\n  \"name\": \"rm_start\",\n  \"parent\": {\"name\": \"" + _name + "\", \"path\": \"" + _name + ".yyp\",},\n  \"parentRoom\": null,\n  \"resourceType\": \"GMRoom\",\n  \"resourceVersion\": \"1.0\",\n  \"roomSettings\": {\"Height\": 768, \"inheritRoomSettings\": false, \"persistent\": false, \"Width\": 1366,},\n  \"sequenceId\": null,\n  \"views\": [],\n  \"volume\": 1.0,\n}");
        Write("options/linux/options_linux.yy", "{\n  \"name\": \"Linux\",\n  \"option_linux_icon\": \"${base_options_dir}/linux/icons/64.png\",\n  \"resourceType\": \"GMLinuxOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        Write(_name + ".yyp", "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [\n    {\"folderPath\":\"folders/Scripts.yy\",\"name\":\"Scripts\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"1.0\",},\n  ],\n  \"IncludedFiles\": [],\n  \"name\": \"" + _name + "\",\n  \"resources\": [\n    {\"id\":{\"name\":\"rm_start\",\"path\":\"rooms/rm_start/rm_start.yy\",},},\n    {\"id\":{\"name\":\"scr_move\",\"path\":\"scripts/scr_move/scr_move.yy\",},},\n  ],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [\n    {\"roomId\":{\"name\":\"rm_start\",\"path\":\"rooms/rm_start/rm_start.yy\",},},\n  ],\n  \"TextureGroups\": [],\n}");
        return Path.Combine(dir, _name + ".yyp");
    }

    /// <summary>A port nothing listens on, below 32768 (the attach dialog reads its port as a short).</summary>
    private static int FreePort()
    {
        for (int port = Random.Shared.Next(20000, 32000); ; port++)
        {
            try
            {
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return port;
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        }
    }

    /// <summary>Opens the project (saved as _saveAs when given) with a breakpoint toggled (F9) on the script's third line, in the code editor.</summary>
    private void OpenWithBreakpoint(string _yyp, string? _saveAs = null)
    {
        MacroExpansion.SetMacro("runtime_location", Path.Combine(AppContext.BaseDirectory, "Runtime"));
        PreferencesManager.Set("machine.General Settings.Debugging.DebuggerPort", FreePort());
        // The breakpoints are set in the code editor (021), turned on (see Stop).
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
        Assert.Contains("Opened project", ide.Run($":open \"{_yyp}\""));
        if (_saveAs != null)
        {
            ide.Run("menu_save_project_as");
            ide.Run($":answer \"{_saveAs}\"");
        }
        ide.Run(":edit scr_move");
        ide.Run(":click text_editor_panel2");
        ide.Run(":key Down");
        ide.Run(":key Down");
        ide.Run(":key F9");
    }

    /// <summary>Starts the debug run (the Build menu's Debug: run_program debug) and waits for the game to stop at the breakpoint.</summary>
    private string DebugToBreakpoint()
    {
        string run = ide.Run("run_program debug") + ide.Run(":wait \"[DbgServer] breakpoint set\" 60");
        Assert.Contains("[Debugger] target=127.0.0.1", run);
        return WaitForWindows("scr_move::scr_move : Line 3");
    }

    /// <summary>The open windows once they show the text (the IDE running its frames a second at a time meanwhile).</summary>
    private string WaitForWindows(string _text)
    {
        string windows = "";
        for (int i = 0; i < 30 && !windows.Contains(_text); i++)
            windows = ide.Run(":wait 0.5") + ide.Run(":windows");
        Assert.Contains(_text, windows);
        return windows;
    }

    /// <summary>What the view's grid shows (its rows, "name = value" joined by "; ").</summary>
    private static string Grid(string _windows, string _view) =>
        Regex.Match(_windows, _view + @" \r?\n\s*#\d+ DataGrid data_grid(?:: (.*))?").Groups[1].Value;

    /// <summary>Closes the debugger (which stops the game and ends the session), the code editor turned off again for the other tests.</summary>
    private void Stop()
    {
        ide.Run("close_debugger");
        ide.Run("stop_program");
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }

    [Fact]
    public void TheGameStopsAtTheBreakpointShowsItsCallStackAndLocalsAndStepsAndContinues()
    {
        OpenWithBreakpoint(NewProject("Debugged"));
        // The breakpoint manager lists it.
        Assert.Contains("bp_label: Script scr_move : line 3", ide.Run("open_breakpoint_mgr") + ide.Run(":windows"));
        try
        {
            string stopped = DebugToBreakpoint();
            Assert.Contains("TableRow : scr_move::scr_move : Line 3", stopped);
            Assert.Contains("step = 2", Grid(stopped, "Debugger_LocalsView"));
            Assert.DoesNotContain("total", Grid(stopped, "Debugger_LocalsView"));

            ide.Run("debugger_step_over");
            string stepped = WaitForWindows("scr_move::scr_move : Line 4");
            Assert.Contains("step = 2; total = 6", Grid(stepped, "Debugger_LocalsView"));

            // The next frame runs the script again, to the breakpoint.
            ide.Run("debugger_continue");
            string again = WaitForWindows("scr_move::scr_move : Line 3");
            Assert.DoesNotContain("total", Grid(again, "Debugger_LocalsView"));
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void AWatchAddedIsKeptForTheProjectAndReadBackInTheNextSession()
    {
        string yyp = NewProject("Watched");
        OpenWithBreakpoint(yyp);
        try
        {
            DebugToBreakpoint();
            // The empty watch row's name, typed in.
            ide.Run(":cell Debugger_WatchView/data_grid 1 1 total");
            ide.Run("debugger_step_over");
            Assert.Contains("total = 6", Grid(WaitForWindows("scr_move::scr_move : Line 4"), "Debugger_WatchView"));
        }
        finally
        {
            Stop();
        }

        string cache = Path.Combine(ide.UserFolder, "Cache", MacroExpansion.Expand("${project_cache_directory_name}"), "debugger.json");
        Assert.Contains("\"total\"", File.ReadAllText(cache));

        try
        {
            string next = DebugToBreakpoint();
            Assert.StartsWith("total = ", Grid(next, "Debugger_WatchView"));
            // The source view is back in the debugger's tab, where the session closed left it.
            Assert.Matches(@"StackPanel main_panel\r?\n\s*#\d+ Debugger_SourceView_CE2", next);
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void AValueEditedWhileStoppedReachesTheGame()
    {
        OpenWithBreakpoint(NewProject("Edited"));
        try
        {
            string stopped = DebugToBreakpoint();
            var rows = Grid(stopped, "Debugger_LocalsView").Split("; ").ToList();
            int step = rows.FindIndex(r => r.StartsWith("step = ")) + 1;
            ide.Run($":cell Debugger_LocalsView/data_grid {step} 2 5");
            ide.Run("debugger_step_over");
            // The game computed total from the edited step.
            Assert.Contains("step = 5; total = 15", Grid(WaitForWindows("scr_move::scr_move : Line 4"), "Debugger_LocalsView"));
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void ATextTypedIntoAValueReachesTheGame()
    {
        OpenWithBreakpoint(NewProject("Texted"));
        try
        {
            var rows = Grid(DebugToBreakpoint(), "Debugger_LocalsView").Split("; ").ToList();
            int step = rows.FindIndex(r => r.StartsWith("step = ")) + 1;
            ide.Run($":cell Debugger_LocalsView/data_grid {step} 2 \\\"zz\\\"");
            WaitForWindows("step = \"zz\"");
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void TheViewsMenusAddDeleteAndClearWatchesAndViewAValueAsAnInstance()
    {
        string yyp = NewProject("Menus");
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_move", "scr_move.gml"), "function scr_move() {\n    var step = 100000;\n    var total = step * 3;\n    return total;\n}\n");
        OpenWithBreakpoint(yyp);
        try
        {
            var rows = Grid(DebugToBreakpoint(), "Debugger_LocalsView").Split("; ").ToList();
            int step = rows.FindIndex(r => r.StartsWith("step = ")) + 1;
            ide.Run($":rcell Debugger_LocalsView/data_grid {step} 1");
            ide.Run(":click view");
            ide.Run(":click view_instance");
            Assert.Contains("step = 100000 (Instance)", Grid(ide.Run(":windows"), "Debugger_LocalsView"));

            ide.Run($":rcell Debugger_LocalsView/data_grid {step} 1");
            ide.Run(":click add_watch");
            ide.Run(":cell Debugger_WatchView/data_grid 2 1 step * 2");
            WaitForWindows("step * 2 = 200000");
            ide.Run(":rcell Debugger_WatchView/data_grid 1 1");
            ide.Run(":click delete_watch");
            Assert.StartsWith("step * 2 = 200000; Debugger_Watches_AddNewWatch", Grid(ide.Run(":windows"), "Debugger_WatchView"));
            ide.Run(":rcell Debugger_WatchView/data_grid 1 1");
            ide.Run(":click clear_watches");
            Assert.StartsWith("Debugger_Watches_AddNewWatch", Grid(ide.Run(":windows"), "Debugger_WatchView"));
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void TheProfilerStartedFromItsViewListsTheScriptsTheGameRuns()
    {
        OpenWithBreakpoint(NewProject("Profiled"));
        // No breakpoint: the game runs on.
        ide.Run(":key F9");
        try
        {
            Assert.Contains("[DbgServer] debugger attached", ide.Run("run_program debug") + ide.Run(":wait \"[DbgServer] debugger attached\" 60"));
            WaitForWindows("btn_startstop");
            ide.Run(":click btn_startstop");
            // Its grid: the script, its calls, its time and its share of the step.
            Assert.Contains("Debugger_ProfileView", WaitForWindows("DataGrid data_grid: scr_move = "));
            // With averages off it lists the call totals.
            ide.Run(":tick checkbox_average");
            Assert.Matches(@"data_grid: scr_move = \d+\b", WaitForWindows("checkbox_average: [ ]"));
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void TheDebuggerMenuOpensTheGraphOfTheGamesFiguresAndTheSurfacesAndBuffersShowNone()
    {
        OpenWithBreakpoint(NewProject("Graphed"));
        ide.Run(":key F9");
        try
        {
            ide.Run("run_program debug");
            ide.Run(":wait \"[DbgServer] debugger attached\" 60");
            Assert.Contains("MenuEntry graph: Graphs", ide.Run(":chrome"));
            string windows = WaitForWindows("Debugger_GraphView");
            ide.Run(":close #" + Regex.Match(windows, @"#(\d+) Window \r?\n\s*#\d+ Debugger_GraphView").Groups[1].Value);
            Assert.DoesNotContain("Debugger_GraphView", ide.Run(":windows"));
            ide.Run(":click graph");
            // The game's frame rate as frames pass: measured, so it changes.
            var seen = new HashSet<string>();
            for (int i = 0; i < 20 && seen.Count < 2; i++)
                seen.Add(Regex.Match(ide.Run(":wait 0.5") + ide.Run(":windows"), @"label_SampledFps: FPS \(real\): ([1-9]\d*)").Groups[1].Value);
            seen.Remove("");
            Assert.Equal(2, seen.Count);
            windows = ide.Run(":windows");
            // The game's memory (about a megabyte or more): its bytes in KB and MB.
            Assert.Matches(@"label_memory: \d{3,} KB \(\d+\.\d\d MB\)", windows);
            Assert.Matches(@"label_Memory: Memory: [1-9]\d* MB", windows);
            Assert.Contains("Debugger_SurfacesView", windows);
            Assert.Matches(@"TableGadget table\r?\n\s*#\d+ Grid \r?\n\s*#\d+ TableListBox table_list: \r?\n", windows);
            Assert.Contains("label_size: Size: -", windows);
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void ABreakpointsRowOpensItsMenuWhoseDeleteRemovesIt()
    {
        OpenWithBreakpoint(NewProject("Menued"));
        ide.Run("open_breakpoint_mgr");
        Assert.Contains("menu_bp_delete: Delete breakpoint", ide.Run(":rclick bp_label") + ide.Run(":windows"));
        ide.Run(":click menu_bp_delete");
        Assert.DoesNotMatch("bp_label|menu_bp_delete", ide.Run(":windows"));
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }

    [Fact]
    public void ABreakpointInTheNextProjectOpenedMovesOnceWithALineAddedAboveIt()
    {
        // The breakpoint manager of the project closed before is gone; only the open project's moves the breakpoint.
        OpenWithBreakpoint(NewProject("Closed"));
        OpenWithBreakpoint(NewProject("Reopened"));
        ide.Run(":key Up");
        ide.Run(":key Up");
        ide.Run(":key Enter");
        ide.Run(":wait 1");
        Assert.Contains("bp_label: Script scr_move : line 4", ide.Run("open_breakpoint_mgr") + ide.Run(":windows"));
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }

    [Fact]
    public void ABreakpointSetInACopySavedAsIsKeptWithTheCopy()
    {
        string original = NewProject("Original"), copy = Path.Combine(Directory.CreateTempSubdirectory("debug").FullName, "Copy.yyp");
        OpenWithBreakpoint(original, copy);
        // Saved as again onto itself, the copy (the open project) is saved in place, not cleared as another project's folder.
        ide.Run("menu_save_project_as");
        ide.Run($":answer \"{copy}\"");
        ide.Run(":answer yes");
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(copy)!, "scripts/scr_move/scr_move.gml")));
        ide.Run("close_project_ss");
        ide.Run(":answer ok");
        Assert.Contains("bp_label: Script scr_move : line 3", ide.Run($":open \"{copy}\"") + ide.Run("open_breakpoint_mgr") + ide.Run(":windows"));
        Assert.False(File.Exists(Path.Combine(SolbeTec.User.UserPrefs.ProjectLayout.GetLayoutDirectory(original), "breakpoints.json")));
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }

    [Fact]
    public void TheRestartStopsAtTheBreakpointAgainAndALaterDebugRunWorks()
    {
        OpenWithBreakpoint(NewProject("Restarted"));
        try
        {
            DebugToBreakpoint();
            ide.Run("debugger_step_over");
            WaitForWindows("scr_move::scr_move : Line 4");
            ide.Run(":click btn_restart");
            Assert.DoesNotContain("total", Grid(WaitForWindows("scr_move::scr_move : Line 3"), "Debugger_LocalsView"));
            // A debug run while the game runs: stopped first, then run again.
            ide.Run("run_program debug");
            ide.Run(":answer ok");
            Assert.Contains("[DbgServer] breakpoint set", ide.Run(":wait \"[DbgServer] breakpoint set\" 60"));
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void AttachingToAPortNothingListensOnReportsTheFailedConnection()
    {
        OpenWithBreakpoint(NewProject("Attached"));
        int port = FreePort();
        Assert.Contains("Debugger_AttachLayout", ide.Run("attach_to_program") + ide.Run(":windows"));
        ide.Run(":type tb_hostname 127.0.0.1");
        ide.Run($":type tb_portnumber {port}");
        ide.Run($":type tb_norraviofile {Path.Combine(Path.GetTempPath(), "Attached.norravio")}");
        string attached = ide.Run(":click connect_button") + ide.Run(":wait 2");
        Assert.Contains($"GMDebugger: connection to 127.0.0.1:{port} failed", attached);
        ide.Run("close_debugger");
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }
}
