/*
 * Drives the included files editor through the shared started IDE. Each test writes a minimal
 * project file into a new temporary folder, closes any project already open without saving it, and
 * opens its own. The first test adds, exports, renames and removes a file, then checks the saved
 * project text and the copied file on disk. The second test types into an included file in the
 * code editor, puts a folder where that file was, and checks that its tab stays marked unsaved.
 */
using SolbeTec;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The included files editor (027) through the started IDE: a file added to the project's datafiles, its export set
/// to one target, renamed, saved; then removed and saved again; and one edited in the code editor (021) that cannot be written.
/// </summary>
[Collection("started IDE")]
public class IncludedFilesTests(StartedIde ide)
{
    [Fact]
    public void AnIncludedFileAddedExportedToOneTargetRenamedAndRemovedIsSavedSo()
    {
        string dir = Directory.CreateTempSubdirectory("included").FullName;
        string yyp = Path.Combine(dir, "Inc.yyp");
        File.WriteAllText(yyp,
            "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [],\n  \"IncludedFiles\": [],\n  \"name\": \"Inc\",\n  \"resources\": [],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}");
        string notes = Path.Combine(Directory.CreateTempSubdirectory("source").FullName, "notes.txt");
        File.WriteAllText(notes, "hello");
        // The shared IDE may still hold a project from another test in the collection; answering
        // no discards that project's changes.
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        Assert.Contains("Opened project", ide.Run($":open \"{yyp}\""));

        ide.Run("open_included_files_editor");
        ide.Run(":click add_file");
        // The add_file click asks for a path, and this answer gives the source file, which ends up
        // under the project's datafiles folder.
        ide.Run($":answer {notes}");
        WaitFor(() => ide.Run(":windows").Contains("datafiles/notes.txt"));
        ide.Run(":select included_files datafiles/notes.txt");
        // NoneButton clears every target, so ticking Linux afterwards leaves that one target's bit
        // in the mask.
        ide.Run(":click NoneButton");
        ide.Run(":tick IncludedFilesPlatform_Ubuntu_Linux");
        ide.Run(":type file_name readme.txt");
        ide.Run(":click rename_file");
        WaitFor(() => ide.Run(":windows").Contains("datafiles/readme.txt"));
        // Saving at close asks a question; the confirmation is searched in both outputs together
        // since either run may print it.
        Assert.Contains("Project saved", ide.Run("close_project_ss") + ide.Run(":answer yes"));
        // One entry, renamed in place (its mask kept): exported to Linux only (bit 7).
        string saved = File.ReadAllText(yyp);
        Assert.Contains("\"CopyToMask\":128,\"filePath\":\"datafiles\",\"name\":\"readme.txt\"", saved);
        Assert.DoesNotContain("notes.txt", saved);
        Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "datafiles", "readme.txt")));

        // Reopened from disk so the removal starts from what the first save wrote.
        ide.Run($":open \"{yyp}\"");
        ide.Run("open_included_files_editor");
        ide.Run(":select included_files datafiles/readme.txt");
        ide.Run(":click remove_file");
        WaitFor(() => !ide.Run(":windows").Contains("datafiles/readme.txt"));
        Assert.Contains("Project saved", ide.Run("close_project_ss") + ide.Run(":answer yes"));
        Assert.DoesNotContain("readme.txt", File.ReadAllText(yyp));
    }

    [Fact]
    public void AnIncludedFileEditedInTheCodeEditorThatCannotBeWrittenStaysModified()
    {
        string dir = Directory.CreateTempSubdirectory("included").FullName;
        string yyp = Path.Combine(dir, "Inc.yyp");
        File.WriteAllText(yyp,
            "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [],\n  \"IncludedFiles\": [\n    {\"CopyToMask\":-1,\"filePath\":\"datafiles\",\"name\":\"notes.txt\",\"resourceType\":\"GMIncludedFile\",\"resourceVersion\":\"1.0\",},\n  ],\n  \"name\": \"Inc\",\n  \"resources\": [],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}");
        string notes = Path.Combine(dir, "datafiles", "notes.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(notes)!);
        File.WriteAllText(notes, "hello\n");
        // Set in this process as well, so open_script_editor below opens the file in the code
        // editor.
        PreferencesManager.Set("cloud.Code Editor 2.Enabled", true);
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        Assert.Contains("Opened project", ide.Run($":open \"{yyp}\""));

        // Opened in the code editor as the asset browser opens it, and typed into.
        SolbeTec.Plugins.Command.execute("open_script_editor", new List<ResourceBase> { ProjectManager.Current!.IncludedFiles.First() });
        ide.Run(":click text_editor_panel2");
        ide.Run(":type . abc");
        // The file cannot be written (a folder has taken its name): the save leaves the edit shown as unsaved.
        File.Delete(notes);
        Directory.CreateDirectory(notes);
        // Saved in place rather than at close, so the project stays open and its tab title can be
        // read afterwards.
        IDE.SaveProjectIncremental();
        Assert.Contains("DesktopTab : DocumentWindow2_Title_Dirty", ide.Run(":windows"));
        // Closed without saving so no project stays open for the next test.
        ide.Run("close_project_ss");
        ide.Run(":answer no");
    }

    private void WaitFor(Func<bool> _condition)
    {
        // Polls up to 100 times with 0.2 s waits, about 20 s in all; the final assert fails the
        // test if the condition never held.
        for (int i = 0; i < 100 && !_condition(); i++)
            ide.Run(":wait 0.2");
        Assert.True(_condition());
    }
}
