using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The Go To window (047), the undo history window (068) and the icon cache (037), driven as a user would through
/// the started IDE on a project with scripts, objects and a sprite in folders.
/// </summary>
[Collection("started IDE")]
public class NavigationAndHistoryTests(StartedIde ide)
{
    /// <summary>A project as the IDE writes it: two scripts, two objects with a Create event, a sprite with its frame image.</summary>
    internal static string NewProject()
    {
        string dir = Directory.CreateTempSubdirectory("nav").FullName, resources = "";
        void Resource(string kind, string folder, string name, string yy)
        {
            Directory.CreateDirectory(Path.Combine(dir, kind, name));
            File.WriteAllText(Path.Combine(dir, kind, name, name + ".yy"), "{\n" + yy + $"  \"name\": \"{name}\",\n  \"parent\": {{\"name\": \"{folder}\", \"path\": \"folders/{folder}.yy\",}},\n  \"resourceVersion\": \"2.0\",\n}}");
            resources += $"    {{\"id\":{{\"name\":\"{name}\",\"path\":\"{kind}/{name}/{name}.yy\",}},}},\n";
        }
        foreach (var script in new[] { "scr_move", "scr_helper" })
        {
            Resource("scripts", "Scripts", script, "  \"resourceType\": \"GMScript\",\n  \"isCompatibility\": false,\n  \"isDnD\": false,\n");
            File.WriteAllText(Path.Combine(dir, "scripts", script, script + ".gml"), $"function {script}() {{ return speed; }}\n");
        }
        foreach (var obj in new[] { "obj_player", "obj_enemy" })
        {
            Resource("objects", "Objects", obj, "  \"resourceType\": \"GMObject\",\n  \"eventList\": [ {\"collisionObjectId\":null,\"eventNum\":0,\"eventType\":0,\"isDnD\":false,\"resourceType\":\"GMEvent\",\"resourceVersion\":\"2.0\",}, ],\n  \"parentObjectId\": null,\n  \"spriteId\": null,\n");
            File.WriteAllText(Path.Combine(dir, "objects", obj, "Create_0.gml"), "speed = 4;\n");
        }
        // The sprite's first frame image (a 64x32 red PNG): what its icon is made from.
        var frame = new SolbeTec.ImageFile(64, 32);
        Array.Fill(frame.Pixels, (byte)255);
        Directory.CreateDirectory(Path.Combine(dir, "sprites", "spr_player"));
        frame.SavePNG(Path.Combine(dir, "sprites", "spr_player", "f1.png"));
        Resource("sprites", "Sprites", "spr_player", "  \"resourceType\": \"GMSprite\",\n  \"frames\": [ {\"name\":\"f1\",\"resourceType\":\"GMSpriteFrame\",\"resourceVersion\":\"2.0\",}, ],\n  \"layers\": [ {\"name\":\"l1\",\"displayName\":\"default\",\"visible\":true,\"resourceType\":\"GMImageLayer\",\"resourceVersion\":\"2.0\",}, ],\n  \"width\": 64,\n  \"height\": 32,\n  \"type\": 0,\n");
        string folders = string.Concat(new[] { "Scripts", "Objects", "Sprites" }.Select(f => $"    {{\"folderPath\":\"folders/{f}.yy\",\"name\":\"{f}\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"2.0\",}},\n"));
        string yyp = Path.Combine(dir, "Demo.yyp");
        File.WriteAllText(yyp, $"{{\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"2.0\",\n  \"name\": \"Demo\",\n  \"AudioGroups\": [],\n  \"configs\": {{\"children\": [], \"name\": \"Default\",}},\n  \"Folders\": [\n{folders}  ],\n  \"IncludedFiles\": [],\n  \"resources\": [\n{resources}  ],\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}}");
        return yyp;
    }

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
    public void GoToOpensItsWindowSearchesAsTheUserTypesAndClosesAgain()
    {
        Open(NewProject());

        Assert.Contains("TextBox textbox", ide.Run("goto_type") + ide.Run(":windows"));
        // The first search ran on opening: its result list is in the window.
        Assert.Contains("ListBox listbox", ide.Run(":type textbox scr") + ide.Run(":windows"));

        ide.Run("close_gototype");
        Assert.DoesNotContain("GoToType_Window", ide.Run(":windows"));
        // The shortcut's second press toggles: a closed window opens again.
        Assert.Contains("GoToType_Window", ide.Run("goto_type") + ide.Run(":windows"));
        ide.Run("close_gototype");
    }

    [Fact]
    public void GoToFindsTheProjectsFunctionsAndOpensTheOnePicked()
    {
        // The IDE program started with the code editor on (it starts the language server, whose workspace symbols
        // the Go To window lists).
        string home = Directory.CreateTempSubdirectory("goto-home").FullName;
        Directory.CreateDirectory(Path.Combine(home, "SolbeTec", "IDE"));
        File.WriteAllText(Path.Combine(home, "SolbeTec", "IDE", "local_settings.json"), "{\"cloud.Code Editor 2.Enabled\": true}");
        var output = PreferencesSearchInspectorTests.RunProgram(home, $":open \"{NewProject()}\"", ":edit scr_helper", ":wait 20",
            "goto_type", ":type textbox scr", ":wait 1", ":windows", ":select listbox scr_move", ":wait 1", ":windows");

        int picked = output.LastIndexOf("GoToType_Window", StringComparison.Ordinal);
        Assert.True(picked > 0, output);
        Assert.Contains("Label caption: scr_helper", output[picked..]);
        Assert.Contains("Label caption: scr_move", output[picked..]);
        // After the pick: the window is gone and the script is open in the code editor, focused.
        var after = output[output.LastIndexOf("#1 ", StringComparison.Ordinal)..];
        Assert.DoesNotContain("GoToType_Window", after);
        Assert.Contains("text_editor_panel2 (focused): function scr_move()", after);
        Directory.Delete(home, true);
    }

    [Fact]
    public void TheUndoHistorySwitchesTheProjectsUndoAndKeepsOneWindow()
    {
        Open(NewProject());
        Assert.True(ProjectManager.Current.ProjectUndo.IsActive);

        var windows = ide.Run("open_undo_history") + ide.Run(":windows");
        Assert.Contains("Label context_label: No Context", windows);
        Assert.Contains("CheckBox isActive: [x]", windows);

        ide.Run(":tick isActive");
        Assert.False(ProjectManager.Current.ProjectUndo.IsActive);

        // A second open focuses the window already open.
        ide.Run("open_undo_history");
        Assert.Single(SolbeTec.IDE.WindowManager.Windows, w => w.LayoutID.Name == "UndoActionHistory");
        ide.Run(":tick isActive");
        Assert.True(ProjectManager.Current.ProjectUndo.IsActive);
        ide.Run(":close UndoActionHistory");
    }

    [Fact]
    public void TheIconCacheBuildsTheSpritesIconsInTheUserFolderAndARemovedIconAgainWhenRefreshed()
    {
        string yyp = NewProject();
        string icons = Path.Combine(ide.UserFolder, "Cache", Path.GetFileName(SolbeTec.User.UserPrefs.ProjectLayout.GetLayoutDirectory(yyp)), "Icons");
        Directory.CreateDirectory(icons);
        File.WriteAllText(Path.Combine(icons, "stale.png"), "");

        Open(yyp);

        // Made anew on every load: what an earlier session left is gone, and the sprite's icon is built from its frame.
        for (int i = 0; i < 100 && !File.Exists(Path.Combine(icons, "spr_player.png")); i++)
            ide.Run(":windows");
        Assert.Equal(new[] { "spr_player.png" }, Directory.GetFiles(icons).Select(Path.GetFileName));
        var icon = SolbeTec.ImageFile.FromFilename(Path.Combine(icons, "spr_player.png"));
        Assert.True(icon.Width > 0 && icon.Height > 0);

        // An icon removed from the cache (once its build has handed the file to the sprite) is built again when refreshed.
        string png = Path.Combine(icons, "spr_player.png");
        for (int i = 0; i < 50 && File.Exists(png); i++)
        {
            ide.Run(":wait 0.2");
            ide.Run("remove_cached_icon spr_player");
        }
        Assert.False(File.Exists(png));
        ide.Run("refresh_cached_icon spr_player");
        for (int i = 0; i < 100 && !File.Exists(png); i++)
            ide.Run(":windows");
        Assert.True(File.Exists(png));
    }

    [Fact]
    public void AnIconWhoseFrameImageCannotBeReadDoesNotHoldUpTheIconsRequestedAfterIt()
    {
        // A second sprite whose frame image is missing: its source image fails to load.
        string yyp = NewProject(), sprites = Path.Combine(Path.GetDirectoryName(yyp)!, "sprites");
        Directory.CreateDirectory(Path.Combine(sprites, "spr_broken"));
        File.WriteAllText(Path.Combine(sprites, "spr_broken", "spr_broken.yy"), File.ReadAllText(Path.Combine(sprites, "spr_player", "spr_player.yy")).Replace("spr_player", "spr_broken"));
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("\"resources\": [\n", "\"resources\": [\n    {\"id\":{\"name\":\"spr_broken\",\"path\":\"sprites/spr_broken/spr_broken.yy\",},},\n"));
        Open(yyp);
        var sprite = (string name) => ProjectManager.Current.GetResourcesByType<GMSprite>().Cast<GMSprite>().Single(s => s.name == name);
        // Both sprites' scans have run: the icon cache answers their icon requests.
        for (int i = 0; i < 100 && !new[] { "spr_broken", "spr_player" }.All(n => sprite(n).adapter<IDEResourceAdapter>().OnIconRequested.HasListeners); i++)
            ide.Run(":windows");
        var broken = SolbeTec.Core.Utils.ImageManager.Load(sprite("spr_broken").frames[0].adapter<GMSpriteFrameAdapter>().GetCompositePath());

        // The resource tree asks for the broken sprite's icon, then the player's: the broken one's image is taken first,
        // and once it has failed to load it is let go for the player's.
        sprite("spr_broken").adapter<IDEResourceAdapter>().OnIconRequested.Throw();
        sprite("spr_player").adapter<IDEResourceAdapter>().OnIconRequested.Throw();
        ide.Run(":windows");
        Assert.Equal(1, broken.RefCount);
        for (int i = 0; i < 20 && broken.RefCount > 0; i++)
            ide.Run(":wait 0.1");
        Assert.Equal(0, broken.RefCount);
    }

    [Fact]
    public void AfterSaveAsTheIconsAreInTheCopysCacheFolder()
    {
        Open(NewProject());
        string copy = Path.Combine(Directory.CreateTempSubdirectory("nav-copy").FullName, "Copy.yyp");
        ide.Run("menu_save_project_as");
        ide.Run($":answer {copy}");

        string icons = Path.Combine(ide.UserFolder, "Cache", Path.GetFileName(SolbeTec.User.UserPrefs.ProjectLayout.GetLayoutDirectory(copy)), "Icons");
        for (int i = 0; i < 100 && !File.Exists(Path.Combine(icons, "spr_player.png")); i++)
            ide.Run(":windows");
        Assert.True(File.Exists(Path.Combine(icons, "spr_player.png")), icons);
    }
}
