namespace IdeHost.Tests;

/// <summary>
/// The visual (action-block) editor (023) through the IDE program: a script of the project made visual is opened in
/// the code editor, blocks of the shipped GML library are added from the toolbox (double-clicked), edited (typed into),
/// moved (cut and pasted) and deleted (the block's menu); the live preview shows the GML they make and a project save
/// writes it to the script.
/// </summary>
public class VisualEditorTests
{
    /// <summary>A project whose one script (scr_blocks) is edited visually, its code empty.</summary>
    private static string NewProject(string _code = "")
    {
        string dir = Directory.CreateTempSubdirectory("dnd").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "scripts", "scr_blocks"));
        File.WriteAllText(Path.Combine(dir, "scripts", "scr_blocks", "scr_blocks.yy"),
            "{\n  \"isCompatibility\": false,\n  \"isDnD\": true,\n  \"name\": \"scr_blocks\",\n  \"parent\": {\"name\": \"Scripts\", \"path\": \"folders/Scripts.yy\",},\n  \"resourceType\": \"GMScript\",\n  \"resourceVersion\": \"1.0\",\n}");
        File.WriteAllText(Path.Combine(dir, "scripts", "scr_blocks", "scr_blocks.gml"), _code);
        File.WriteAllText(Path.Combine(dir, "Blocks.yyp"),
            "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [\n    {\"folderPath\":\"folders/Scripts.yy\",\"name\":\"Scripts\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"1.0\",},\n  ],\n  \"IncludedFiles\": [],\n  \"name\": \"Blocks\",\n  \"resources\": [\n    {\"id\":{\"name\":\"scr_blocks\",\"path\":\"scripts/scr_blocks/scr_blocks.yy\",},},\n  ],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}");
        return Path.Combine(dir, "Blocks.yyp");
    }

    /// <summary>
    /// The IDE program (the code editor on) with the script open visually, a block of "Assign Variable" (the second
    /// icon of the toolbox's Common category, 32 pixels each) and one of "Return" (the sixth) added, then the lines given.
    /// </summary>
    private static string RunWithBlocks(string _yyp, params string[] _lines) =>
        Run(_yyp, new[] { ":point Common 48 40", ":dclick Common", ":type name hp", ":type value 100",
            ":point Common 176 40", ":dclick Common", ":wait 1" }.Concat(_lines).ToArray());

    /// <summary>The IDE program (the code editor on) with the script open visually, then the lines given.</summary>
    private static string Run(string _yyp, params string[] _lines)
    {
        string home = Directory.CreateTempSubdirectory("dnd-home").FullName;
        Directory.CreateDirectory(Path.Combine(home, "SolbeTec", "IDE"));
        File.WriteAllText(Path.Combine(home, "SolbeTec", "IDE", "local_settings.json"), "{\"cloud.Code Editor 2.Enabled\": true}");
        var output = PreferencesSearchInspectorTests.RunProgram(home, new[] { $":open \"{_yyp}\"", ":edit scr_blocks" }.Concat(_lines).ToArray());
        Directory.Delete(home, true);
        return output;
    }

    private static string Preview(string _output) =>
        System.Text.RegularExpressions.Regex.Matches(_output, @"TextDocumentTabItem preview\.gml[^:]*: (.*)").Last().Groups[1].Value;

    /// <summary>The GML without the "/// @DnD..." lines that keep the blocks, its words joined by single spaces.</summary>
    private static string Code(string _text) =>
        string.Join(" ", System.Text.RegularExpressions.Regex.Replace(_text, @"/// @DnD(Action : [^/]*|Version : \d+|Hash : \w+|Argument : ""[^""]*"" ""[^""]*"")", " ")
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    [Fact]
    public void BlocksAddedAndEditedShowTheirGmlInTheLivePreview()
    {
        var output = RunWithBlocks(NewProject(), ":rclick dnd_node_titlebar", ":click GMLVisualEditor_CMenu_Preview", ":wait 1",
            ":type name score", ":wait 1", ":windows");
        Assert.Contains("DnDNodeTitleBar dnd_node_titlebar: Assign Variable", output);
        Assert.Equal("score = 100; return 0;", Code(Preview(output)));
    }

    /// <summary>A block's line in the story list, or the workspace around the blocks, right-clicked opens the blocks' menu.</summary>
    [Theory]
    [InlineData("DnDStoryEntry")]
    [InlineData("DnDWorkspace")]
    public void AStoryEntryOrTheWorkspaceRightClickedOpensTheBlocksMenu(string _gadget)
    {
        var output = RunWithBlocks(NewProject(), $":rclick {_gadget}", ":click GMLVisualEditor_CMenu_Preview", ":wait 1", ":windows");
        Assert.Equal("hp = 100; return 0;", Code(Preview(output)));
    }

    [Fact]
    public void BlocksMovedAndDeletedAreSoInThePreview()
    {
        var output = RunWithBlocks(NewProject(), ":rclick dnd_node_titlebar", ":click GMLVisualEditor_CMenu_Preview", ":wait 1",
            ":click dnd_node_titlebar", "dnd_editor_cut", ":click dnd_node_titlebar", "dnd_editor_paste", ":wait 1", ":windows",
            ":click dnd_node_titlebar", ":rclick dnd_node_titlebar", ":click GMLVisualModule_DeleteNode", ":answer ok", ":wait 1", ":windows");
        var windows = output.Split("#1 Window");
        Assert.Equal("return 0; hp = 100;", Code(Preview(windows[^2])));
        Assert.Equal("hp = 100;", Code(Preview(windows[^1])));
    }

    [Fact]
    public void AScriptOfBlocksSavesTheGmlItShows()
    {
        string yyp = NewProject();
        RunWithBlocks(yyp, "close_project_ss", ":answer yes");
        string saved = File.ReadAllText(Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_blocks", "scr_blocks.gml"));
        Assert.Contains("/// @DnDAction : GML.Common.Assign Variable", saved);
        Assert.Contains("/// @DnDArgument : \"name\" \"hp\"", saved);
        Assert.Equal("hp = 100; return 0;", Code(saved));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_blocks", "scr_blocks.gml.dnd")));
    }

    /// <summary>
    /// A third block (a second "Return") is added and undone in the undo history's window; back in the editor (a click,
    /// the mouse over the blocks) the blocks are the two before, and the save writes their GML.
    /// </summary>
    [Fact]
    public void AnUndoneBlockLeavesTheEditorAndTheSave()
    {
        string yyp = NewProject();
        var output = RunWithBlocks(yyp, ":point Common 176 40", ":dclick Common", ":wait 1", "open_undo_history",
            ":click undo_button", ":wait 1", ":click DnDWorkspace", ":point DnDWorkspace 10 10", ":windows", "close_project_ss", ":answer yes");
        var shown = output.Split("#1 Window")[^1];
        Assert.Contains("DnDStoryEntry : Assign Variable: hp, 100", shown);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(shown, "DnDStoryEntry : Return"));
        Assert.Equal("hp = 100; return 0;", Code(File.ReadAllText(Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_blocks", "scr_blocks.gml"))));
    }

    /// <summary>Both blocks have a comment; with both selected, removing the comments leaves them out of the preview and the save.</summary>
    [Fact]
    public void TheSelectedBlocksCommentsAreRemovedFromThePreviewAndTheSave()
    {
        string yyp = NewProject("/// @DnDAction : GML.Common.Assign Variable\n/// @DnDVersion : 1\n/// @DnDHash : 5EE70702\n/// @DnDComment : first note\n" +
            "/// @DnDArgument : \"name\" \"hp\"\n/// @DnDArgument : \"value\" \"100\"\nhp = 100;\n" +
            "/// @DnDAction : GML.Common.Return\n/// @DnDVersion : 1\n/// @DnDHash : 6E16FFB6\n/// @DnDComment : second note\n/// @DnDArgument : \"value\" \"0\"\nreturn 0;\n");
        var output = Run(yyp, ":wait 1", ":rclick dnd_node_titlebar", ":click GMLVisualEditor_CMenu_Preview", ":wait 1",
            "dnd_editor_select_all", "dnd_editor_comment_remove", ":wait 1", ":windows", "close_project_ss", ":answer yes");
        Assert.DoesNotContain("@DnDComment", Preview(output));
        string saved = File.ReadAllText(Path.Combine(Path.GetDirectoryName(yyp)!, "scripts", "scr_blocks", "scr_blocks.gml"));
        Assert.DoesNotContain("@DnDComment", saved);
        Assert.Equal("hp = 100; return 0;", Code(saved));
    }

    /// <summary>A block's menu entry that names a command (Disable) runs it: the block's GML is commented out in the preview.</summary>
    [Fact]
    public void AMenuEntryThatNamesACommandRunsIt()
    {
        var output = RunWithBlocks(NewProject(), ":rclick dnd_node_titlebar", ":click GMLVisualEditor_CMenu_Preview", ":wait 1",
            ":click dnd_node_titlebar", ":rclick dnd_node_titlebar", ":click GMLVisualModule_DisableNode", ":wait 1", ":windows");
        Assert.Contains("/// @DnDDisabled : 1", Preview(output));
        Assert.Contains("// hp = 100;", Preview(output));
    }
}
