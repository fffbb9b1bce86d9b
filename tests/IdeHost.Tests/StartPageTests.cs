using ToolRunner = SolbeTec.Resources.ProjectTool;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// What the tests' web services (stubs/WebServices) serve: two banner slides, a side-panel entry, and the templates
/// Platformer and Shooter (games) and Clock (a live wallpaper, a kind behind a feature flag).
/// </summary>
static class StartPageContent
{
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAwS2OUAAAAABJRU5ErkJggg==");

    public static void Write(string _folder)
    {
        void File(string _path, string _text) => Save(Path.Combine(_folder, _path), System.Text.Encoding.UTF8.GetBytes(_text));
        Save(Path.Combine(_folder, "startscreen/banner/01_welcome.png"), Png);
        File("startscreen/banner/01_welcome.json", """{ "title": "Welcome", "link": "http://127.0.0.1/welcome" }""");
        Save(Path.Combine(_folder, "startscreen/banner/02_news.png"), Png);
        File("startscreen/banner/02_news.json", """{ "title": "News", "link": "http://127.0.0.1/news" }""");
        File("startscreen/side_panel/tutorial.json", """{ "title": "Your first game", "link": "http://127.0.0.1/tutorial", "image": "tutorial.png" }""");
        Save(Path.Combine(_folder, "startscreen/side_panel/tutorial.png"), Png);
        foreach (var (name, type) in new[] { ("Platformer", "game"), ("Shooter", "game"), ("Clock", "live_wallpaper") })
        {
            File($"templates/{name}/template.json", $$"""{ "title": "{{name}}", "description": "The {{name}} template.", "project_type": "{{type}}" }""");
            Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME={name} DESTINATION=\"{Path.Combine(_folder, "templates", name, "code", name + ".yyp")}\"", null));
        }
    }

    private static void Save(string _path, byte[] _data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        System.IO.File.WriteAllBytes(_path, _data);
    }
}

/// <summary>
/// The start page (069) driven as a user would: its recent projects, its feeds from the web services, a new project
/// from a template (also through 043's new-project command), offline mode; and 043's opening of an older project.
/// </summary>
[Collection("started IDE")]
public class StartPageTests(StartedIde ide)
{
    private string Cache(string _folder) => Path.Combine(ide.UserFolder, "Cache", "StartPage", _folder);

    /// <summary>No project open, the start page shown past its first-start wizard; what it shows.</summary>
    private string StartPage()
    {
        ProjectFlowTests.CloseAll(ide);
        if (!ide.Run(":windows").Contains("StartScreen_RootGrid2"))
            ide.Run("show_start_page");
        if (ide.Run(":windows").Contains("StartScreen_WizardPanel"))
            ide.Run(":click close_label");
        return ide.Run(":windows");
    }

    /// <summary>What the windows show once it fulfils the condition (the web services answer in the background).</summary>
    private string WaitFor(Func<string, bool> _condition)
    {
        string windows = "";
        for (int i = 0; i < 100 && !_condition(windows = ide.Run(":windows")); i++)
        {
        }
        Assert.True(_condition(windows), windows);
        return windows;
    }

    private string NewFolder() => Directory.CreateDirectory(Path.Combine(ide.UserFolder, "New" + Guid.NewGuid().ToString("N")[..6])).FullName;

    [Fact]
    public void TheRecentProjectsAreListedAndOneOpensFromTheStartPage()
    {
        var path = Path.Combine(NewFolder(), "Recent", "Recent.yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Recent DESTINATION=\"{path}\"", null));
        ide.Run($":open \"{path}\"");

        var page = StartPage();
        if (page.Contains("SS_NewProjectFrame3"))
            page = ide.Run(":click close_icon") + ide.Run(":windows");
        Assert.Contains($"Label path_label: {path}", page);
        Assert.Contains(path, File.ReadAllText(Path.Combine(ide.UserFolder, "recent_projects.json")));

        Assert.Contains($"Opened project '{path}'", ide.Run($":click \"{path}\""));
        Assert.Equal("Recent", ProjectManager.Current.name);

        // A listed project that is gone is reported, and nothing opens.
        StartPage();
        Directory.Delete(Path.GetDirectoryName(path)!, true);
        Assert.Contains("StartPage_ProjectNotExists", ide.Run($":click \"{path}\"") + ide.Run(":windows"));
        Assert.Null(ProjectManager.Current);
        ProjectFlowTests.CloseAll(ide);
    }

    [Fact]
    public void TheStartPageShowsTheBannerAndSidePanelOfTheStartPageService()
    {
        // The carousel turns as time goes: a page opened anew shows its first slide.
        ide.Run("close_start_page");
        StartPage();
        var page = WaitFor(w => w.Split("StartScreenSlideButton").Length - 1 == 2);
        Assert.Contains("SSMediaPanel : Your first game", page);
        Assert.Equal(2, Directory.GetFiles(Cache("Banner")).Length);

        Assert.Contains("Open in browser: http://127.0.0.1/welcome", ide.Run(":click panel_slides"));
    }

    [Fact]
    public void ASlideButtonClickedBeforeTheCarouselHasTurnedMovesToThatSlide()
    {
        StartPage();
        var page = WaitFor(w => w.Split("StartScreenSlideButton").Length - 1 == 2);
        var second = System.Text.RegularExpressions.Regex.Matches(page, @"#(\d+) StartScreenSlideButton")[1].Groups[1].Value;
        Assert.DoesNotContain("failed", ide.Run($":click #{second}"));
        // The carousel turns to the second slide and rests there: a click on the banner opens its link.
        Assert.Contains("Open in browser: http://127.0.0.1/news", ide.Run(":wait 2") + ide.Run(":click panel_slides"));
    }

    [Fact]
    public void ANewProjectIsMadeFromATemplateOfTheTemplateService()
    {
        StartPage();
        ide.Run(":click button_new");
        var panel = WaitFor(w => w.Contains("SSTemplateButton : [off] Platformer"));
        // The live wallpaper kind needs a feature flag the free user doesn't have: neither it nor its templates show.
        Assert.Contains("SS_Template_Game", panel);
        Assert.DoesNotContain("SS_Template_Wallpaper", panel);
        Assert.DoesNotContain("Clock", panel);

        // The blank game is chosen when the panel opens: the user picks the kind again, then the template.
        ide.Run(":click SS_Template_Game");
        Assert.Contains("template_desc_label: The Platformer template.", ide.Run(":click \"[off] Platformer\"") + ide.Run(":windows"));
        var folder = NewFolder();
        ide.Run(":type name_textbox Runner");
        ide.Run($":type location_browse \"{folder}\"");
        var output = ide.Run(":click go_button");

        // The project's folder is made and the template's package downloaded; the package import (026) makes the
        // project there and opens it, and the page's final actions give it its kind.
        Assert.True(Directory.Exists(Path.Combine(folder, "Runner")), output);
        var package = Path.Combine(Cache("TemplateFiles"), "Platformer.yymps");
        WaitFor(_ => File.Exists(package));
        using var zip = System.IO.Compression.ZipFile.OpenRead(package);
        Assert.Contains(zip.Entries, e => e.FullName == "Platformer.yyp");
        WaitFor(_ => ProjectManager.Current?.templateType == "game");
        Assert.Equal(Path.Combine(folder, "Runner", "Runner.yyp"), SolbeTec.DefaultMacros.ProjectFullFilePath);
        Assert.Equal("Runner", ProjectManager.Current!.name);
        // The recent projects list it by its name, not its template's.
        Assert.Equal("Runner", SolbeTec.Plugins.RecentFiles.RecentProjects.List[0].Name);
    }

    [Fact]
    public void TheNameWarningGoesWhenTheNameIsGoodAgain()
    {
        StartPage();
        ide.Run(":click button_new");
        ide.Run(":type name_textbox " + new string('a', 100));
        Assert.Contains("existing_project_name_label: SS_ProjNameTooLong", ide.Run(":windows"));
        ide.Run(":type name_textbox Good");
        Assert.DoesNotContain("SS_ProjNameTooLong", ide.Run(":windows"));
        ide.Run(":click close_icon");
    }

    [Fact]
    public void TheNewProjectCommandClosesTheProjectAndStartsANewProjectOnTheStartPage()
    {
        var path = Path.Combine(NewFolder(), "Old", "Old.yyp");
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Old DESTINATION=\"{path}\"", null));
        StartPage();
        ide.Run($":open \"{path}\"");

        Assert.Contains("NewProjectDialog_CloseConfirm", ide.Run("create_new_project_ss") + ide.Run(":windows"));
        var panel = ide.Run(":answer ok") + ide.Run(":windows");
        Assert.Null(ProjectManager.Current);
        // The blank game is chosen, its name and the projects folder filled in.
        Assert.Contains("template_name: SSNew_Game_Title", panel);

        var folder = NewFolder();
        ide.Run(":type name_textbox Blank");
        ide.Run($":type location_browse \"{folder}\"");
        var output = ide.Run(":click go_button");
        // The blank game (065 imports the shipped .yyz) is made there and opened; the page's final actions (a new game
        // id in its main options, then its kind) run on it.
        WaitFor(_ => ProjectManager.Current?.templateType == "game");
        Assert.Equal(Path.Combine(folder, "Blank", "Blank.yyp"), SolbeTec.DefaultMacros.ProjectFullFilePath);
        Assert.DoesNotContain("failed", output);
    }

    [Fact]
    public void OfflineTheNewProjectPanelListsOnlyTheTemplatesOnThisMachine()
    {
        StartPage();
        ide.StopWebServices();
        string offline;
        try
        {
            offline = ide.Run(":click button_new") + ide.Run(":windows");
        }
        finally
        {
            ide.StartWebServices();
        }
        Assert.Contains("offline_label: SS_OfflineTemplates", offline);
        Assert.DoesNotContain("SSTemplateButton : [off] Shooter", offline);
        Assert.Contains("SSNew_Game_ButtonCaption", offline);

        var online = ide.Run(":click button_new") + ide.Run(":windows");
        Assert.DoesNotContain("SS_OfflineTemplates", online);
        Assert.Contains("SSTemplateButton : [off] Shooter", online);
    }

    [Fact]
    public void AnOlderProjectOpenedFromTheOpenDialogIsConvertedWhereTheUserSaysAndOpened()
    {
        ProjectFlowTests.CloseAll(ide);
        var older = MVCFormat.Tests.OlderProjects.Write22(NewFolder());
        ide.Run("load_project_dialog");
        Assert.Contains("FileDialog SaveFileDialog", ide.Run($":answer \"{older}\"") + ide.Run(":windows"));
        // Its own folder is refused; OK asks again, the conversion going on.
        Assert.Contains("Convert_SameFolderMessage", ide.Run($":answer \"{Path.Combine(Path.GetDirectoryName(older)!, "Same.yyp")}\"") + ide.Run(":windows"));
        Assert.Contains("FileDialog SaveFileDialog", ide.Run(":answer ok") + ide.Run(":windows"));

        var destination = Path.Combine(NewFolder(), "Game22");
        var output = ide.Run($":answer \"{destination}\"");
        var converted = Path.Combine(destination, "Game22.yyp");
        Assert.Contains($"Opened project '{converted}'", output);
        Assert.Equal("Game22", ProjectManager.Current.name);
        Assert.True(File.Exists(Path.Combine(destination, "scripts", "scr_hello", "scr_hello.gml")));
        ProjectFlowTests.CloseAll(ide);
    }
}
