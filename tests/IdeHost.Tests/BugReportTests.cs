using System.IO.Compression;
using System.Text.Json.Nodes;
using ToolRunner = SolbeTec.Resources.ProjectTool;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;

namespace IdeHost.Tests;

/// <summary>
/// Bug reports and bug packages, driven as a user would through the started IDE, sent to the web services
/// stand-in (the user is not signed in).
/// </summary>
[Collection("started IDE")]
public class BugReportTests(StartedIde ide)
{
    private void CloseAll()
    {
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
    }

    /// <summary>Runs ":windows" until the text shows (the report is made and sent off the GUI's thread).</summary>
    private string WaitFor(string _text, ref string _output)
    {
        var windows = ide.Run(":windows");
        for (int i = 0; i < 300 && !(_output + windows).Contains(_text); i++)
        {
            Thread.Sleep(20);
            _output += ide.Run(":windows");
            windows = ide.Run(":windows");
        }
        Assert.Contains(_text, _output + windows);
        return windows;
    }

    [Fact]
    public void ABugReportOfTheUserNotSignedInIsZippedWithTheProjectAndLogsAndUploaded()
    {
        CloseAll();
        // The machine has a runtime installed (its version and folder are the IDE's runtime macros).
        MacroExpansion.SetMacro("runtime_version", "2024.1.0.0");
        MacroExpansion.SetMacro("runtime_location", Directory.CreateTempSubdirectory("idehost-runtime").FullName);
        var path = Path.Combine(ide.UserFolder, "Projects", "Buggy" + Guid.NewGuid().ToString("N")[..6], "Buggy.yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Buggy DESTINATION=\"{path}\"", null));
        // Four earlier sessions' logs beside the current one: the three newest go with the report.
        for (int day = 1; day <= 4; day++)
        {
            var gz = Path.Combine(ide.UserFolder, $"ui-2026010{day}-120000.gz");
            File.WriteAllText(gz, "old log " + day);
            File.SetLastWriteTime(gz, new DateTime(2026, 1, day));
        }
        var attachment = Path.Combine(ide.UserFolder, "steps.txt");
        File.WriteAllText(attachment, "open the room, undo twice");
        ide.Run($":open \"{path}\"");

        ide.Run("create_bug_report");
        ide.Run(":click btn_continue");
        ide.Run(":type textbox_title The room editor loses its layers on undo");
        ide.Run(":type textbox_desc Undoing twice in the room editor removes every layer of the room.");
        ide.Run(":select category_combo BugReport_Cat_GeneralIDE");
        ide.Run(":select attach_project_combo Yes");
        ide.Run(":click btn_attach_files");
        ide.Run($":answer \"{attachment}\"");
        Assert.Contains("Label : steps.txt", ide.Run(":windows"));
        var output = ide.Run(":click btn_submit");
        WaitFor("BugReport_UploadSuccess", ref output);

        var issues = Path.Combine(ide.WebContent, "bugreports");
        var issue = JsonNode.Parse(File.ReadAllText(Directory.GetFiles(issues, "*.json").Single()))!;
        Assert.Equal("The room editor loses its layers on undo", (string?)issue["title"]);
        Assert.Contains("Undoing twice in the room editor removes every layer of the room.", (string)issue["body"]!);
        Assert.Contains("* steps.txt", (string)issue["body"]!);
        Assert.Equal(new[] { "ide-bug", "project" }, issue["labels"]!.AsArray().Select(l => (string)l!));

        using var zip = ZipFile.OpenRead(Path.ChangeExtension(Directory.GetFiles(issues, "*.json").Single(), ".zip"));
        var entries = zip.Entries.Select(e => e.FullName).ToList();
        Assert.Contains("bugreport.json", entries);
        Assert.Contains("ui.log", entries);
        Assert.Contains("AttachedFiles/steps.txt", entries);
        Assert.Equal(new[] { "ui-20260102-120000.gz", "ui-20260103-120000.gz", "ui-20260104-120000.gz" }, entries.Where(e => e.StartsWith("ui-")).Order());
        // The project, saved as a copy and zipped with its files.
        var project = zip.GetEntry("Buggy.yyz")!;
        using var projectZip = new ZipArchive(project.Open());
        Assert.Contains("Buggy.yyp", projectZip.Entries.Select(e => e.FullName));
        // The sent logs are deleted.
        Assert.Empty(Directory.GetFiles(ide.UserFolder, "ui-*.gz"));
        CloseAll();
    }

    [Fact]
    public void ABugPackageAsksTheUserToSignInAndStopsThere()
    {
        CloseAll();
        ide.Run("create_bug_package");
        Assert.Contains("Window BugPackageSignIn", ide.Run(":windows"));
        Assert.Contains("Sign-in is not available", ide.Run(":click btn_signin"));
        Assert.Empty(SolbeTec.IDE.WindowManager.Windows);
    }
}
