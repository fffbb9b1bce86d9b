using System.Diagnostics;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The build plugin (004) and the compile errors window (028), driven as a user would through the started IDE on a
/// project with a room and a script: run (the options file written, the build tool's output on the console, the
/// game started) and stop; a script with an error fails the build, its error is listed and opens the script at its
/// line; clean removes the built games; a Linux device added in the device editor, its connection tested and its
/// password kept encrypted; a console package refused for the free user.
/// </summary>
[Collection("started IDE")]
public class BuildTests(StartedIde ide)
{
    /// <summary>A project as the IDE writes it: a room, a script (with a syntax error on its third line when asked), Linux options.</summary>
    internal static string NewProject(string _name, bool _broken = false)
    {
        string dir = Directory.CreateTempSubdirectory("build").FullName;
        void Write(string _path, string _text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, _path))!);
            File.WriteAllText(Path.Combine(dir, _path), _text);
        }
        Write("scripts/scr_move/scr_move.yy", "{\n  \"isCompatibility\": false,\n  \"isDnD\": false,\n  \"name\": \"scr_move\",\n  \"parent\": {\"name\": \"Scripts\", \"path\": \"folders/Scripts.yy\",},\n  \"resourceType\": \"GMScript\",\n  \"resourceVersion\": \"1.0\",\n}");
        Write("scripts/scr_move/scr_move.gml", _broken ? "function scr_move() {\n    var a = 1;\n    a = ;\n    return a;\n}\n" : "function scr_move() {\n    return 4;\n}\n");
        Write("rooms/rm_start/rm_start.yy", "{\n  \"creationCodeFile\": \"\",\n  \"inheritCode\": false,\n  \"inheritCreationOrder\": false,\n  \"inheritLayers\": false,\n  \"instanceCreationOrder\": [],\n  \"isDnd\": false,\n  \"layers\": [],\n  \"name\": \"rm_start\",\n  \"parent\": {\"name\": \"" + _name + "\", \"path\": \"" + _name + ".yyp\",},\n  \"parentRoom\": null,\n  \"resourceType\": \"GMRoom\",\n  \"resourceVersion\": \"1.0\",\n  \"roomSettings\": {\"Height\": 768, \"inheritRoomSettings\": false, \"persistent\": false, \"Width\": 1366,},\n  \"sequenceId\": null,\n  \"views\": [],\n  \"volume\": 1.0,\n}");
        Write("options/linux/options_linux.yy", "{\n  \"name\": \"Linux\",\n  \"option_linux_icon\": \"${base_options_dir}/linux/icons/64.png\",\n  \"resourceType\": \"GMLinuxOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        Write(_name + ".yyp", "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [\n    {\"folderPath\":\"folders/Scripts.yy\",\"name\":\"Scripts\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"1.0\",},\n  ],\n  \"IncludedFiles\": [],\n  \"name\": \"" + _name + "\",\n  \"resources\": [\n    {\"id\":{\"name\":\"rm_start\",\"path\":\"rooms/rm_start/rm_start.yy\",},},\n    {\"id\":{\"name\":\"scr_move\",\"path\":\"scripts/scr_move/scr_move.yy\",},},\n  ],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [\n    {\"roomId\":{\"name\":\"rm_start\",\"path\":\"rooms/rm_start/rm_start.yy\",},},\n  ],\n  \"TextureGroups\": [],\n}");
        return Path.Combine(dir, _name + ".yyp");
    }

    private void Open(string _yyp) => Open(ide, _yyp);

    /// <summary>Opens the project, the open one closed unsaved and every window closed first.</summary>
    internal static void Open(StartedIde _ide, string _yyp)
    {
        // The IDE's runtime beside the program (another test may have pointed the runtime macro elsewhere).
        MacroExpansion.SetMacro("runtime_location", Path.Combine(AppContext.BaseDirectory, "Runtime"));
        if (ProjectManager.Current != null)
        {
            _ide.Run("close_project_ss");
            _ide.Run(":answer no");
        }
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            _ide.Run(":close");
        Assert.Contains("Opened project", _ide.Run($":open \"{_yyp}\""));
    }

    private static string BuildOptionsFile => Path.Combine(MacroExpansion.Expand("${temp_directory}"), "build.bff");

    [Fact]
    public void RunWritesTheOptionsFileBuildsAndStartsTheGameAndStopEndsIt()
    {
        string yyp = NewProject("Runner");
        Open(yyp);
        ide.Run("open_output_panel");

        string run = ide.Run("run_program") + ide.Run(":wait \"Runner: code gml_Script_scr_move\" 60");
        Assert.Contains("Igor: Linux Run - project Runner (" + yyp + ")", run);
        Assert.Contains("[Progress] 2/4 Checking GML: 1 code files", run);
        Assert.Contains("Igor complete.", run);
        Assert.Contains("Runner: running Runner", run);
        // The build tool's output is shown in the output window (020).
        Assert.Contains(ide.Run(":windows").Split('\n'), l => l.Contains("output_panel: ") && l.Contains("Igor complete.") && l.Contains("Runner: running Runner"));

        // The options file names the open project and the chosen target's settings.
        var options = SolbeTec.Core.Utils.FileAPI.JsonHelper.DeserializeObject(File.ReadAllText(BuildOptionsFile));
        Assert.Equal(yyp, options["projectPath"]);
        Assert.Equal("Runner", options["projectName"]);
        Assert.Equal("Default", options["config"]);
        var game = (string)options["compile_output_file_name"];
        Assert.True(File.Exists(game), game);
        Assert.Single(Process.GetProcessesByName("Runner"), p => RunnerGame(p) == game);

        string stop = ide.Run("stop_program") + ide.Run(":wait \"Run Program Complete\" 30");
        Assert.Contains("SUCCESS: Run Program Complete", stop);
        Assert.DoesNotContain(Process.GetProcessesByName("Runner"), p => RunnerGame(p) == game && !p.HasExited);
    }

    [Fact]
    public void StopFindsTheChildProcessesOfARunner()
    {
        // A runner (a process named Runner) that has started a child.
        string runner = Path.Combine(Directory.CreateTempSubdirectory("runner").FullName, "Runner");
        File.WriteAllText(runner, "#!/bin/sh\nsleep 60 &\nwait\n");
        File.SetUnixFileMode(runner, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        using var process = Process.Start(runner);
        string children = $"/proc/{process.Id}/task/{process.Id}/children";
        for (int i = 0; i < 50 && File.ReadAllText(children).Trim() == ""; i++)
            Thread.Sleep(100);
        int child = int.Parse(File.ReadAllText(children).Trim());

        // Its children are found (and killed) before it.
        Assert.Contains($"Killing process tree for process 'sleep, {child}'", ide.Run("stop_program"));
        Assert.True(process.WaitForExit(5000));
    }

    /// <summary>The game a runner process was handed (its -game argument).</summary>
    private static string? RunnerGame(Process _process)
    {
        try
        {
            var args = File.ReadAllText($"/proc/{_process.Id}/cmdline").Split('\0');
            int at = Array.IndexOf(args, "-game");
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    [Fact]
    public void AScriptWithAnErrorFailsTheBuildAndItsErrorIsListedAndOpensTheScriptAtItsLine()
    {
        Open(NewProject("Broken", true));

        string run = ide.Run("run_program") + ide.Run(":wait \"Run Program Complete\" 60");
        Assert.Contains("Error : gml_Script_scr_move(2) : unexpected ';'", run);
        Assert.Contains("FAILED: Run Program Complete", run);

        string windows = ide.Run(":windows");
        Assert.Contains("Window OutputPanel", windows);
        Assert.Contains("TableRow : Script: scr_move at line 3 : unexpected ';'", windows);

        // Its menu's Copy (an entry that names its command) copies the selected row.
        var rowId = System.Text.RegularExpressions.Regex.Match(windows, @"#(\d+) TableRow : Script: scr_move at line 3").Groups[1].Value;
        ide.Run($":click #{rowId}");
        ide.Run(":rclick #" + System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) TableListBox : Script: scr_move").Groups[1].Value);
        ide.Run(":click TextEditor_Copy");
        Assert.Contains("unexpected ';'", Core.CoreOS.System.SystemClipboard.GetText());

        // Picking the error (a double click on its row) opens the script in the code editor (021, on) at that line.
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        var row = System.Text.RegularExpressions.Regex.Match(windows, @"#(\d+) TableRow : Script: scr_move at line 3").Groups[1].Value;
        ide.Run($":dclick #{row}");
        // The editor's classes live in the plugin's own load context: read through reflection.
        dynamic panel = SolbeTec.IDE.WindowManager.Windows.SelectMany(w => w.Descendants()).Single(g => g.GetType().FullName == "SolbeTec.Plugins.CodeEditor2.GUI.TextEditorPanel");
        Assert.EndsWith("scr_move.gml", (string)panel.Document.SourceFile);
        Assert.Equal(2, (int)panel.Cursor.Line);
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
    }

    [Fact]
    public void CleanRemovesTheBuiltGamesAndTheAssetCache()
    {
        string yyp = NewProject("Cleaned");
        Open(yyp);
        string run = ide.Run("run_program") + ide.Run(":wait \"Runner: code\" 60");
        var game = (string)SolbeTec.Core.Utils.FileAPI.JsonHelper.DeserializeObject(File.ReadAllText(BuildOptionsFile))["compile_output_file_name"];
        Assert.True(File.Exists(game), run);
        ide.Run("stop_program");
        ide.Run(":wait \"Run Program Complete\" 30");

        string clean = ide.Run("clean_program") + ide.Run(":wait \"Clean Program Complete\" 30");
        Assert.Contains("Igor: Linux Clean - project Cleaned", clean);
        Assert.Contains("SUCCESS: Clean Program Complete", clean);
        Assert.False(Directory.Exists(Path.GetDirectoryName(game)));
    }

    [Fact]
    public void ALinuxDeviceIsAddedTestedAndKeptWithItsPasswordEncrypted()
    {
        Open(NewProject("Devices"));
        ide.Run(":click target_select_button");
        string popup = ide.Run(":windows");
        var deviceButton = System.Text.RegularExpressions.Regex.Match(popup, @"#(\d+) Button my_button").Groups[1].Value;
        Assert.Contains("Window DeviceEditor", ide.Run($":click #{deviceButton}") + ide.Run(":windows"));

        ide.Run(":click add");
        ide.Run(":type displayname MyBox");
        ide.Run(":type hostname localhost");
        ide.Run($":type username {Environment.UserName}");
        ide.Run(":type password secret");
        string test = ide.Run(":click check") + ide.Run(":wait \"Connection\" 30");
        Assert.Contains("-- Test Test", test);
        Assert.Contains("hello world", test);

        ide.Run(":click save");
        var devices = File.ReadAllText(Path.Combine(ide.UserFolder, "devices.json"));
        Assert.Contains("\"MyBox\"", devices);
        Assert.Contains("\"encrypted_password\"", devices);
        Assert.DoesNotContain("secret", devices);
        ide.Run(":close DeviceEditor");
    }

    [Fact]
    public void ASaveRefusedForARepeatedDeviceNameKeepsTheStoredDevices()
    {
        Open(NewProject("Names"));
        string OpenEditor()
        {
            ide.Run(":click target_select_button");
            var button = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) Button my_button").Groups[1].Value;
            ide.Run($":click #{button}");
            return ide.Run(":windows");
        }
        List<string> Names(string _windows) => System.Text.RegularExpressions.Regex.Matches(_windows, @"#(\d+) TextBox displayname").Select(m => m.Groups[1].Value).ToList();
        OpenEditor();
        ide.Run(":click add");
        ide.Run(":click add");
        var rows = Names(ide.Run(":windows")).TakeLast(2).ToList();
        ide.Run($":type #{rows[0]} First");
        ide.Run($":type #{rows[1]} Second");
        ide.Run(":click save");

        // The first row given the second one's name: the save is refused.
        ide.Run($":type #{Names(ide.Run(":windows"))[^2]} Second");
        Assert.Contains("DeviceManager_Name_Already_Taken", ide.Run(":click save") + ide.Run(":windows"));
        ide.Run(":answer ok");
        ide.Run(":close DeviceEditor");

        // The devices stored before are still the editor's rows, and a later save keeps them.
        Assert.Contains("First", OpenEditor());
        ide.Run(":click save");
        Assert.Contains("\"First\"", File.ReadAllText(Path.Combine(ide.UserFolder, "devices.json")));
        ide.Run(":close DeviceEditor");
    }

    [Fact]
    public void AConsolePackageIsRefusedForTheFreeUser()
    {
        Open(NewProject("Console"));
        // The target a former licence left chosen: PlayStation 5 (the free user's selector doesn't offer it), with its
        // SDK and tools folders set in the preferences.
        string sdk = Directory.CreateTempSubdirectory("ps5sdk").FullName, tools = Directory.CreateTempSubdirectory("ps5tools").FullName;
        Directory.CreateDirectory(Path.Combine(sdk, "target", "sce_module"));
        Directory.CreateDirectory(Path.Combine(sdk, "host_tools", "bin"));
        Directory.CreateDirectory(Path.Combine(tools, "Tools", "Target Manager Server", "bin"));
        PreferencesManager.Set("machine.Platform Settings.PS5.sdk_dir", sdk);
        PreferencesManager.Set("machine.Platform Settings.PS5.tools_dir", tools);
        PreferencesManager.Set("machine.Target.platform", "ps5");
        try
        {
            string windows = ide.Run("package_program") + ide.Run(":windows");
            Assert.Contains("Your licence does not allow packaging for this platform.", windows);
            ide.Run(":answer ok");
        }
        finally
        {
            PreferencesManager.Set("machine.Target.platform", "Linux");
        }
    }

    [Fact]
    public void TheSyntaxErrorsWindowListsWhatTheSyntaxErrorHookReportsAndClearsIt()
    {
        // With the code editor 2 off (its default), the syntax errors window is 028's, opened by the default layout.
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", false);
        string yyp = NewProject("Syntax", true);
        Open(yyp);
        Assert.Contains("Syntax Errors", ide.Run(":windows"));

        // The parser reports an error in the script's file (the hook's arguments: file, resource, line and column from
        // 1, message, its arguments, the visual node's hash and name).
        string file = Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_move", "scr_move.gml");
        SolbeTec.Plugins.Command.execute("syntax_error", file, "scr_move", 3, 9, "unexpected ';'", null!, null!, null!);
        // The window is redrawn on the next frame.
        ide.Run(":wait \"\" 0.2");
        string windows = ide.Run(":windows");
        Assert.Contains("at line 3, column 9 : unexpected ';'", windows);

        SolbeTec.Plugins.Command.execute("clear_syntax_errors", file);
        ide.Run(":wait \"\" 0.2");
        Assert.DoesNotContain("unexpected ';'", ide.Run(":windows"));
    }
}
