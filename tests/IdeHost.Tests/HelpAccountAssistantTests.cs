/*
 * Drives the started IDE through its text commands and checks what it prints or lists. Help
 * entries print the address they would open, built from the IDE's web-services root. The about
 * box, the macros viewer and the debug panel are read back from the :windows listing. The
 * assistant's chats are created, renamed and deleted in throwaway projects made by ProjectTool.
 * The IDE fixture is shared by the whole collection, so tests that open windows or projects call
 * CloseAll before and after, or a window left open would appear in the next test's listing.
 */
using ToolRunner = SolbeTec.Resources.ProjectTool;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The help menu, the about box, the account page, the macros viewer and the AI assistant, driven as a user would
/// through the started IDE. Opening a page is the OS's part: the IDE prints the address its code built.
/// </summary>
[Collection("started IDE")]
public class HelpAccountAssistantTests(StartedIde ide)
{
    private string Web => ide.Ide.WebServices.TrimEnd('/');

    /// <summary>
    /// Brings the shared IDE back to no project and no windows. The project's save prompt is
    /// answered no, so nothing the test changed is written; then windows are closed one per command
    /// until the window manager's list is empty.
    /// </summary>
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

    [Fact]
    public void EachHelpEntryOpensTheAddressItsCodeBuilds()
    {
        Assert.Equal($"Open in browser: {Web}/release-notes", ide.Run("open_releasenotes").Trim());
        Assert.Equal($"Open in browser: {Web}/manual", ide.Run("show_ide_help").Trim());
        // The topic's space is percent-encoded as %20 in the query string, while the command
        // itself takes the topic quoted.
        Assert.Equal($"Open in browser: {Web}/manual?topic=Drawing%20Functions", ide.Run("show_ide_help \"Drawing Functions\"").Trim());
        Assert.Equal("Open in browser: https://forum.studio-home.example/", ide.Run("open_gmc").Trim());
        // The log's folder, in the OS's file browser.
        Assert.Equal($"Open in browser: {ide.UserFolder}", ide.Run("open_log_explorer").Trim());
    }

    [Fact]
    public void TheAboutBoxShowsTheVersionsAndTheUser()
    {
        CloseAll();
        // The machine's runtime (the IDE's runtime macros).
        SolbeTec.Core.Utils.MacroExpansion.SetMacro("runtime_version", "2024.1.0.0");
        // Opened only after the macro is set, so the box reads the runtime value just given.
        ide.Run("open_about_box");
        var about = ide.Run(":windows");
        // The expected version is the entry assembly's, so this line follows whatever host runs
        // the tests rather than a fixed number.
        Assert.Contains($"Label aboutbox_version: {System.Reflection.Assembly.GetEntryAssembly()!.GetName().Version}", about);
        Assert.Contains("Label aboutbox_runtime: 2024.1.0.0", about);
        // No session exists in the fixture, so the label holds the not-signed-in text key as
        // printed.
        Assert.Contains("Label aboutbox_username: aboutbox_username_notsignedin", about);
        // Only the hh:mm:ss shape is checked, since the timer's value changes with time.
        Assert.Matches(@"Label aboutbox_usetimer: \d\d:\d\d:\d\d", about);
        // A second request while it is open opens no second box.
        ide.Run("open_about_box");
        // All windows were closed before the first request, so a single window means the second
        // request added none.
        Assert.Single(SolbeTec.IDE.WindowManager.Windows);
        CloseAll();
    }

    [Fact]
    public void TheAccountPageOpensForTheUser()
    {
        Assert.Contains($"Open in browser: {Web}/account", ide.Run("user_gmaccount"));
    }

    [Fact]
    public void TheMacrosViewerListsEachMacroWithItsValue()
    {
        CloseAll();
        ide.Run("open_environment_variables_viewer");
        var listed = ide.Run(":windows");
        // Each row's columns sit in cells of the row (a table row's cell per column).
        Assert.Matches($@"TextBox : \$\{{gm_io_api\}}\s+#\d+ GUIBase cell\s+#\d+ TextBox : {System.Text.RegularExpressions.Regex.Escape(Web)}\s", listed);
        Assert.Matches($@"TextBox : \$\{{user_directory\}}\s+#\d+ GUIBase cell\s+#\d+ TextBox : {System.Text.RegularExpressions.Regex.Escape(ide.UserFolder)}\s", listed);
        CloseAll();
    }

    [Fact]
    public void TheMacrosViewersValuesTakeNoTyping()
    {
        CloseAll();
        ide.Run("open_environment_variables_viewer");
        // Takes the #id of the value's text box from the listing; if the pattern misses,
        // Groups[1].Value is an empty string and the :type below names no gadget.
        var cell = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), $@"#(\d+) TextBox : {System.Text.RegularExpressions.Regex.Escape(Web)}\s").Groups[1].Value;
        Assert.Contains("takes no input", ide.Run($":type #{cell} http://x/"));
        // The refused text must not have reached the box either, not just been reported.
        Assert.DoesNotContain("TextBox : http://x/", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void ChatsCreatedRenamedAndDeletedAreKeptInTheProject()
    {
        CloseAll();
        // A six-character random suffix keeps each run's project folder apart from earlier runs in
        // the same user folder.
        var path = Path.Combine(ide.UserFolder, "Projects", "Chats" + Guid.NewGuid().ToString("N")[..6], "Chats.yyp");
        // An exit code of 0 means the project was written before the IDE opens it.
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Chats DESTINATION=\"{path}\"", null));
        ide.Run($":open \"{path}\"");
        ide.Run("open_ai_assistant");
        ide.Run(":click new_chat");
        ide.Run(":type chat_name Jumping");
        ide.Run(":click rename_chat");
        ide.Run("close_project_ss");
        // Answering yes to the close prompt saves, which is what writes the new chat into the
        // project.
        Assert.Contains("Project saved", ide.Run(":answer yes"));

        ide.Run($":open \"{path}\"");
        // Reopening loads from disk, so the chat found here is the saved one; Assert.Single also
        // fails if the new chat left an extra entry.
        var chat = Assert.Single(ProjectManager.Current.GetResourcesByType<GMAIChat>().Cast<GMAIChat>());
        Assert.Equal("Jumping", chat.displayName);
        // Each chat is kept as its own .yy under aichat, in a folder named by its resource name,
        // not its display name.
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(path)!, "aichat", chat.name, chat.name + ".yy")));

        ide.Run(":select chat_list Jumping");
        ide.Run(":click delete_chat");
        ide.Run("close_project_ss");
        ide.Run(":answer yes");
        // After deleting and saving, neither the project file nor the aichat folder still holds
        // the chat's resource name.
        Assert.DoesNotContain(chat.name, File.ReadAllText(path));
        Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(path)!, "aichat", chat.name)));
        CloseAll();
    }

    [Fact]
    public void TheAssistantOpensByItsCommandsId()
    {
        CloseAll();
        var path = Path.Combine(ide.UserFolder, "Projects", "Id" + Guid.NewGuid().ToString("N")[..6], "Id.yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Id DESTINATION=\"{path}\"", null));
        ide.Run($":open \"{path}\"");
        // What the assistant's shortcut runs (the package manager's runs yy_open_package_manager likewise).
        Assert.DoesNotContain("Unknown command", ide.Run("yy_open_ai_assistant"));
        Assert.Contains("new_chat", ide.Run(":windows"));
        CloseAll();
    }

    [Fact]
    public void AQueryOfTheUserNotSignedInIsNotDelivered()
    {
        CloseAll();
        var path = Path.Combine(ide.UserFolder, "Projects", "Ask" + Guid.NewGuid().ToString("N")[..6], "Ask.yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Ask DESTINATION=\"{path}\"", null));
        ide.Run($":open \"{path}\"");
        ide.Run("open_ai_assistant");
        ide.Run(":type query How do I make the player jump?");
        var output = ide.Run(":click send");
        var windows = ide.Run(":windows");
        // Polls up to 50 times for the refused reply, since the answer arrives after the click
        // returns; each pass appends a listing to output so anything printed meanwhile is searched
        // too.
        for (int i = 0; i < 50 && !windows.Contains("entry_response: AIAsst_Undelivered"); i++)
        {
            output += ide.Run(":windows");
            windows = ide.Run(":windows");
        }

        // Without a session the chat service refuses the query: the entry keeps it, with the code's undelivered text.
        Assert.Contains("Label entry_query: How do I make the player jump?", windows);
        Assert.Contains("Label entry_response: AIAsst_Undelivered", windows);
        Assert.Contains("AIAssistant: Authorization failed", output);
        // The chat was named after the query.
        Assert.Contains("ComboBox chat_list: How do I make the player jump?", windows);
        CloseAll();
    }
}

/// <summary>
/// Clears all windows, opens the debug panel and clicks skin_button so that button is the gadget in
/// focus; the panel's single line in the listing is then checked for the gadget counts, the frame
/// rates and the focused gadget's details.
/// </summary>
[Collection("started IDE")]
public class DebugInfoTests(StartedIde ide)
{
    [Fact]
    public void TheDebugPanelShowsTheIdesFiguresAndTheGadgetInFocus()
    {
        while (SolbeTec.IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
        ide.Run("open_debug_info");
        ide.Run(":click skin_button");
        // Single throws if the panel line is missing or appears more than once.
        var panel = ide.Run(":windows").Split('\n').Single(l => l.Contains("GUIBase rpanel:"));

        // Each gadget made in this process is a style: at least the panel's eleven.
        var styles = System.Text.RegularExpressions.Regex.Match(panel, @"GuiStyles: (\d+) Gadgets:(\d+)");
        Assert.True(styles.Success, panel);
        // Only a lower bound is checked, since the count grows with every gadget the process has
        // made across tests.
        Assert.True(int.Parse(styles.Groups[2].Value) >= 11, panel);
        // Both frame-rate figures are printed with exactly four decimals.
        Assert.Matches(@"FPS: \d+\.\d{4} Sampled FPS: \d+\.\d{4}", panel);
        Assert.Contains("Gadget: Button : Button", panel);
        Assert.Contains("Name: skin_button", panel);
        Assert.Contains("Name: DebugInfo", panel);
        ide.Run(":close");
    }
}
