using System.Text.Json.Nodes;
using ToolRunner = SolbeTec.Resources.ProjectTool;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The project-flow jobs, driven as a user would through the started IDE: open a project (typed, dropped,
/// chosen in the open dialog), close it answering the save question, save/load/reset its layout, the
/// onboarding tab and the preferences it keeps.
/// </summary>
[Collection("started IDE")]
public class ProjectFlowTests(StartedIde ide)
{
    /// <summary>A new project made by the project tool (013's ProjectTool, as the IDE runs it).</summary>
    private string NewProject(string name)
    {
        var path = Path.Combine(ide.UserFolder, "Projects", name + Guid.NewGuid().ToString("N")[..6], name + ".yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME={name} DESTINATION=\"{path}\"", null));
        return path;
    }

    /// <summary>Closes the open project (dropping its changes) and the dialogs left open.</summary>
    public static void CloseAll(StartedIde ide)
    {
        if (ProjectManager.Current != null)
            ide.Run(ide.Run("close_project_ss").Contains("Button no") ? ":answer no" : ":answer ok");
        while (SolbeTec.IDE.WindowManager.Windows.LastOrDefault(w => w is SolbeTec.DialogBase or Core.CoreOS.FileAPI.FileDialog) is { } dialog)
            ide.Run($":close {dialog.LayoutID.Name}");
    }

    private void CloseAll() => CloseAll(ide);

    [Fact]
    public void ClosingAChangedProjectAsksToSaveAndDoesWhatTheUserAnswers()
    {
        CloseAll();
        var path = NewProject("Game");
        var written = File.ReadAllText(path);
        Assert.Contains($"Opened project '{path}'", ide.Run($":open \"{path}\""));
        Assert.Equal("Game", ProjectManager.Current.name);

        // Opening writes the project in the current format: it has no changes, so closing only asks to close.
        written = File.ReadAllText(path);
        var windows = ide.Run("close_project_ss") + ide.Run(":windows");
        Assert.Contains("CloseProjectDialog_CloseConfirm", windows);
        Assert.DoesNotContain("Button no", windows);
        ide.Run(":answer cancel");
        Assert.NotNull(ProjectManager.Current);

        // A change (a new script), dropped: the file stays as it was.
        ProjectManager.AddResourceToProject(ProjectManager.Current, new GMScript { name = "scr_dropped" }, ProjectManager.Current);
        Assert.Contains("Button cancel", ide.Run("close_project_ss") + ide.Run(":windows"));
        ide.Run(":answer cancel");
        Assert.NotNull(ProjectManager.Current);
        ide.Run("close_project_ss");
        Assert.Contains("Closed project", ide.Run(":answer no"));
        Assert.Null(ProjectManager.Current);
        Assert.Equal(written, File.ReadAllText(path));

        // A change, saved.
        ide.Run($":open \"{path}\"");
        ProjectManager.AddResourceToProject(ProjectManager.Current, new GMScript { name = "scr_kept" }, ProjectManager.Current);
        ide.Run("close_project_ss");
        var saved = ide.Run(":answer yes");
        Assert.Contains("Project saved", saved);
        Assert.Contains("Closed project", saved);
        Assert.Contains("scr_kept", File.ReadAllText(path));
        Assert.Null(ProjectManager.Current);
    }

    [Fact]
    public void AProjectOpensFromTheOpenDialogAndFromAnOSDrop()
    {
        CloseAll();
        var path = NewProject("Dropped");
        Assert.Contains("Opened project", ide.Run($":drop \"{path}\""));
        Assert.Equal("Dropped", ProjectManager.Current.name);
        CloseAll();

        // The listing marks the focused window ("(focused)") since the host's focus change (h17).
        Assert.Matches(@"FileDialog OpenFileDialog( \(focused\))?: open \*\.yyp", ide.Run("load_project_dialog") + ide.Run(":windows"));
        Assert.Contains("Opened project", ide.Run($":answer \"{path}\""));
        CloseAll();
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ \"resourceType\": \"GMProject\", ")]
    public void AMissingOrMalformedProjectIsReported(string? content)
    {
        CloseAll();
        var path = Path.Combine(ide.UserFolder, "Broken" + Guid.NewGuid().ToString("N")[..6], "Broken.yyp");
        if (content != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, content);
        }

        Assert.Contains($"Could not open project '{path}'", ide.Run($":open \"{path}\""));
        Assert.Null(ProjectManager.Current);
        Assert.Contains("MessageDialog", ide.Run(":windows"));
        ide.Run(":answer ok");
    }

    [Fact]
    public void TheProjectLayoutIsSavedLoadedAndReset()
    {
        CloseAll();
        var path = NewProject("Layout");
        ide.Run($":open \"{path}\"");
        var file = Path.Combine(ide.UserFolder, "saved_layout.xml");

        ide.Run("save_project_layout");
        Assert.Contains($"Saved layout to '{file}'", ide.Run($":answer \"{file}\""));
        Assert.Contains($"project=\"{path}\"", File.ReadAllText(file));

        ide.Run("load_project_layout");
        Assert.Contains($"Loaded layout from '{file}'", ide.Run($":answer \"{file}\""));

        // Closing writes the project's layout to its folder in the user folder; reset drops it.
        var projectLayout = SolbeTec.User.UserPrefs.ProjectLayout.LayoutFile;
        CloseAll();
        Assert.True(File.Exists(projectLayout));
        ide.Run($":open \"{path}\"");
        ide.Run("reset_project_layout");
        Assert.Contains("Layout reset", ide.Run(":answer yes"));
        Assert.False(File.Exists(projectLayout));
        // The default layout's windows open.
        Assert.Contains("Window OutputPanel: Compile Errors", ide.Run(":windows"));
        CloseAll();
    }

    /// <summary>new_ide in the IDE program starts a second IDE (its start writes to the same output; its input ends at once).</summary>
    [Fact]
    public void NewIdeStartsASecondIde()
    {
        string home = Directory.CreateTempSubdirectory("newide-home").FullName;
        var output = PreferencesSearchInspectorTests.RunProgram(home, "new_ide");
        Assert.Equal(2, output.Split("Loaded bundle Startup 1.0.0").Length - 1);
        Directory.Delete(home, true);
    }

    /// <summary>A restart asked with a change unsaved asks to save, then restarts the IDE (in the IDE program).</summary>
    [Fact]
    public void ARestartWithUnsavedChangesAsksToSaveAndRestarts()
    {
        string home = Directory.CreateTempSubdirectory("restart-home").FullName;
        // A new texture group is the change.
        var output = PreferencesSearchInspectorTests.RunProgram(home, $":open \"{NewProject("Restarted")}\"", "manage_texture_groups",
            ":click btn_addnew", "request_exit_ide true", ":windows", ":answer no");
        Assert.Contains("Exit_SaveProject", output);
        Assert.Contains("IDE restarting", output);
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheOnboardingTabOpensWithItsTextsAndItsClosingIsKeptInThePreferences()
    {
        CloseAll();
        ide.Run($":open \"{NewProject("Tour")}\"");
        ide.Run("open_on_boarding");
        var windows = ide.Run(":windows");
        Assert.Contains("DesktopTab IDEOnBoarding_Tab_Name", windows);
        Assert.Contains("MarkdownPanel onboarding_help_text: IDEOnBoarding_Help_Text", windows);

        var prefs = Path.Combine(ide.UserFolder, "local_settings.json");
        Assert.True(JsonNode.Parse(File.ReadAllText(prefs))!["cloud.General Settings.ShowIDEOnBoarding"]!.GetValue<bool>());

        // Closed by the user: not shown again, which the next start reads back.
        ide.Run(":close IDEOnBoarding_Tab_Name");
        PreferencesManager.Load(prefs);
        Assert.False(PreferencesManager.Get("cloud.General Settings.ShowIDEOnBoarding", true));
        CloseAll();
    }

    [Fact]
    public void TheArgumentsOfAnExtensionFunctionAreFoundWhereTheCodeDefinitionHasNone()
    {
        CloseAll();
        var path = NewProject("Ext");
        var folder = Path.Combine(Path.GetDirectoryName(path)!, "extensions", "ext_test");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "ext_test.yy"), """
            { "resourceType": "GMExtension", "resourceVersion": "1.2", "name": "ext_test", "options": [],
              "parent": { "name": "Ext", "path": "Ext.yyp" },
              "files": [ { "resourceType": "GMExtensionFile", "resourceVersion": "1.0", "name": "", "filename": "ext_test.js", "kind": 5,
                "constants": [], "ProxyFiles": [], "order": [], "functions": [
                { "resourceType": "GMExtensionFunction", "resourceVersion": "1.0", "name": "ext_add", "externalName": "ext_add", "kind": 5,
                  "help": "ext_add(a, b)", "returnType": 2, "argCount": 2, "args": [ 2, 2 ] },
                { "resourceType": "GMExtensionFunction", "resourceVersion": "1.0", "name": "ext_greet", "externalName": "ext_greet", "kind": 5,
                  "help": "", "returnType": 1, "argCount": 1, "args": [ 1 ] } ] } ] }
            """);
        File.WriteAllText(path, File.ReadAllText(path).Replace("\"resources\": [],",
            "\"resources\": [ {\"id\":{\"name\":\"ext_test\",\"path\":\"extensions/ext_test/ext_test.yy\",},}, ],"));
        ide.Run($":open \"{path}\"");

        // What the code editor asks the code definition for a name it doesn't hold.
        var codeDef = SolbeTec.TextEditorManager.CodeDef;
        Assert.Equal("ext_add(a, b)", codeDef.GetFunctionArgs("EXT_ADD"));
        Assert.Equal("ext_greet(string)", codeDef.GetFunctionArgs("ext_greet"));
        Assert.Equal(string.Empty, codeDef.GetFunctionArgs("no_such_function"));
        CloseAll();
    }
}
