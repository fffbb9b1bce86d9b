/*
 * Checks the game options editor window inside the shared started IDE. Each test builds a fresh
 * project from BuildTests, adds hand-written Linux, Windows, Main and operagx options files, and
 * opens the editor at a single option given by its dotted path through open_options_editor. It
 * then changes gadgets, found by name or by #number in ':windows', and presses OK. Afterwards it
 * reads the options' .yy to see what was written, and often reopens the editor to confirm the
 * value is shown again. Editor looks the window up by its layout name in the IDE's window list, so
 * tests can also inspect gadgets as objects, while Pick drives image rows and their file dialogs.
 */
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The game options editor (032's GameOptionsDialog on the build plugin's options adapters): a configuration problem's
/// row opens it at its option and OK writes the options' file; open_options_editor and close_options_editor; Go To's
/// game options; refresh_options and refresh_all_options; the build plugin's settings gadgets on an options page and the
/// texture page preview (the runtime's asset compiler, its stand-in).
/// </summary>
[Collection("started IDE")]
public class GameOptionsEditorTests(StartedIde ide)
{
    /// <summary>BuildTests' project, its Linux options with no icon, plus main, Windows and OperaGX options.</summary>
    private string OpenProject(string _name)
    {
        string yyp = BuildTests.NewProject(_name);
        string dir = Path.GetDirectoryName(yyp)!;
        // The Linux options get an empty icon, which the first test's run reports as a
        // configuration problem.
        File.WriteAllText(Path.Combine(dir, "options/linux/options_linux.yy"), "{\n  \"name\": \"Linux\",\n  \"option_linux_icon\": \"\",\n  \"resourceType\": \"GMLinuxOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        Directory.CreateDirectory(Path.Combine(dir, "options/windows"));
        // The display name starts as Old Name, so the new name seen after OK must come from the
        // editor.
        File.WriteAllText(Path.Combine(dir, "options/windows/options_windows.yy"), "{\n  \"name\": \"Windows\",\n  \"option_windows_display_name\": \"Old Name\",\n  \"resourceType\": \"GMWindowsOptions\",\n  \"resourceVersion\": \"1.1\",\n}");
        Directory.CreateDirectory(Path.Combine(dir, "options/main"));
        File.WriteAllText(Path.Combine(dir, "options/main/options_main.yy"), "{\n  \"name\": \"Main\",\n  \"resourceType\": \"GMMainOptions\",\n  \"resourceVersion\": \"1.4\",\n}");
        Directory.CreateDirectory(Path.Combine(dir, "options/operagx"));
        File.WriteAllText(Path.Combine(dir, "options/operagx/options_operagx.yy"), "{\n  \"name\": \"operagx\",\n  \"resourceType\": \"GMOperaGXOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        BuildTests.Open(ide, yyp);
        return dir;
    }

    /// <summary>
    /// Null when no editor is open; SingleOrDefault throws if two are open, so a test must OK or
    /// close one editor before opening the next.
    /// </summary>
    private static GUIBase Editor => SolbeTec.IDE.WindowManager.Windows.SingleOrDefault(w => w.LayoutID?.Name == "GameOptionsDialog");

    [Fact]
    public void TheLinuxIconProblemsRowOpensTheEditorAtTheIconAndOkWritesTheIconChosen()
    {
        string dir = OpenProject("NoIcon");
        // Runs the program, waits for its completion message, then dumps the windows, so the
        // problems list is present in the text searched.
        string windows = ide.Run("run_program") + ide.Run(":wait \"Run Program Complete\" 60") + ide.Run(":windows");
        var row = System.Text.RegularExpressions.Regex.Match(windows, @"#(\d+) TableRow : ConfigurationProblem_LinuxIcon").Groups[1].Value;
        // The dump is passed as the failure message, so a missing row shows what was on screen
        // instead.
        Assert.True(row != "", windows);
        ide.Run($":dclick #{row}");
        // The editor holds two tree views: settings_tree, whose selection must be Images, and
        // another with a selected node whose descendants must include the required-size label 64 x
        // 64.
        var trees = Editor.Descendants().OfType<TreeView>().ToList();
        Assert.Equal("Images", trees.Single(t => t.LayoutID?.Name == "settings_tree").SelectedNode?.DisplayText);
        Assert.Contains(trees.Single(t => t.LayoutID?.Name != "settings_tree" && t.SelectedNode != null).SelectedNode.Descendants(), g => g is Label && g.DisplayText == "64 x 64");

        // A 64x64 opaque PNG picked, then OK: copied into the options folder and kept in the options' file.
        string icon = Path.Combine(dir, "picked.png");
        new ImageFile(64, 64, Enumerable.Repeat(0xffffffffu, 64 * 64).ToArray()).SavePNG(icon);
        ide.Run(":click setting_button");
        ide.Run($":answer {icon}");
        ide.Run(":click pref_ok_button");
        Assert.Null(Editor);
        // The picked file is stored under the options folder with a name taken from its size,
        // 64.png, and referenced through ${options_dir} rather than by an absolute path.
        Assert.Contains("\"option_linux_icon\": \"${options_dir}/linux/icons/64.png\"", File.ReadAllText(Path.Combine(dir, "options/linux/options_linux.yy")));
        Assert.True(File.Exists(Path.Combine(dir, "options/linux/icons/64.png")));

        ide.Run("open_options_editor Linux \"\" \"\" game.Linux.Images.game_icon");
        // Reopened at the icon option, the single Image gadget shows the copied file.
        Assert.EndsWith("options/linux/icons/64.png", Editor.Descendants().OfType<Image>().Single().ImagePath);
        ide.Run("close_options_editor");
        Assert.Null(Editor);
    }

    [Fact]
    public void OpenOptionsEditorChangesTheGamesDisplayNameAndGoToOpensAnOption()
    {
        string dir = OpenProject("Named");
        // The option path is quoted because it contains spaces.
        ide.Run("open_options_editor Windows \"\" \"\" \"game.Windows.General.Product Information.display_name\"");
        ide.Run(":type setting_value New Name");
        ide.Run(":click pref_ok_button");
        Assert.Contains("\"option_windows_display_name\": \"New Name\"", File.ReadAllText(Path.Combine(dir, "options/windows/options_windows.yy")));

        // Go To (in the IDE program) lists the game options by name; the one picked opens the editor at it.
        string home = Directory.CreateTempSubdirectory("goto-options-home").FullName;
        // The Go To steps run in a separate program with its own new home folder, typing a search,
        // selecting the first list entry, and dumping the windows before and after.
        var output = PreferencesSearchInspectorTests.RunProgram(home, $":open \"{Path.Combine(dir, "Named.yyp")}\"",
            "goto_type", ":type textbox template_desc", ":wait 1", ":windows", ":select listbox 1", ":wait 1", ":windows");
        Assert.Contains("Label caption: ggs_template_desc", output);
        // Slicing from the last "#1 " keeps only the final dump, taken after the list entry was
        // picked.
        Assert.Contains("Label content_label: Main Options - TemplateInfo", output[output.LastIndexOf("#1 ", StringComparison.Ordinal)..]);
        Directory.Delete(home, true);
    }

    [Fact]
    public void RefreshAllOptionsShowsTheOptionsValuesAgain()
    {
        OpenProject("Refreshed");
        ide.Run("open_options_editor operagx \"\" \"\" \"game.OperaGX.Game.Product Information.game_name\"");
        // The OperaGX sync's id-and-name lists (004's settings gadgets) are on the page.
        Assert.Equal(2, Editor.Descendants().Count(g => g.GetType().Name == "IdAndNameDropdownList"));
        var gx = ProjectManager.Current.Options.Single(o => o.name == "operagx");
        // The value is set on the options object by reflection, behind the editor's back, so only
        // a refresh can make the editor show it.
        gx.GetType().GetProperty("option_operagx_game_name")!.SetValue(gx, "Changed");
        ide.Run("refresh_all_options");
        Assert.Contains(Editor.Descendants(), g => g is TextBox && g.DisplayText == "Changed");
        // refresh_options takes the options by name; @NAME (options are no named resources) fails as a command fails.
        Assert.Contains("Command refresh_options failed", ide.Run("refresh_options @operagx"));
        gx.GetType().GetProperty("option_operagx_game_name")!.SetValue(gx, "Again");
        // By bare name the command succeeds and the editor picks up the second change.
        ide.Run("refresh_options operagx");
        Assert.Contains(Editor.Descendants(), g => g is TextBox && g.DisplayText == "Again");
        ide.Run("close_options_editor");
    }

    [Fact]
    public void TheOperaGxScalingRowListsItsChoicesAndOkKeepsTheChosenOnesIndex()
    {
        string dir = OpenProject("Scaled");
        ide.Run("open_options_editor operagx \"\" \"\" game.OperaGX.Graphics.Options.scale");
        // The rows after the scaling row are on the page too.
        Assert.Contains(Editor.Descendants(), g => g.GetType().Name == "TexturePageGadget");
        // The scaling combo is found by the choice it shows now, keepaspectratio.
        var combo = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) ComboBox setting_value: ggs_graphics_scale_keepaspectratio").Groups[1].Value;
        ide.Run($":select #{combo} ggs_graphics_scale_fullscale");
        ide.Run(":click pref_ok_button");
        // The choice is saved as its index, 1, not as its text.
        Assert.Contains("\"option_operagx_scale\": 1,", File.ReadAllText(Path.Combine(dir, "options/operagx/options_operagx.yy")));
        // Reopening shows the saved index mapped back to the choice's text.
        ide.Run("open_options_editor operagx \"\" \"\" game.OperaGX.Graphics.Options.scale");
        Assert.Contains(Editor.Descendants(), g => g is ComboBox && g.DisplayText == "ggs_graphics_scale_fullscale");
        ide.Run("close_options_editor");
    }

    [Fact]
    public void TheWindowsSaveLocationRowListsItsChoicesAndOkKeepsTheChosenOnesIndex()
    {
        string dir = OpenProject("SaveLocation");
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.General.Options.save_location");
        // The save-location combo is found by its current choice, localappdata; appdata is then
        // saved as index 1.
        var combo = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) ComboBox setting_value: ggs_windows_save_localappdata").Groups[1].Value;
        ide.Run($":select #{combo} ggs_windows_save_appdata");
        ide.Run(":click pref_ok_button");
        Assert.Contains("\"option_windows_save_location\": 1,", File.ReadAllText(Path.Combine(dir, "options/windows/options_windows.yy")));
    }

    [Fact]
    public void MainsLegacyHelpLinkOpensItsPageInTheBrowserWhenClicked()
    {
        OpenProject("Linked");
        ide.Run("open_options_editor Main \"\" \"\" \"game.Main Options.General.Legacy.help_link\"");
        var link = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) LinkLabel setting_value: gameoptions_legacy_help_link").Groups[1].Value;
        // Clicking the link prints the browser request, here for the game_settings page, instead
        // of opening a page.
        Assert.Equal("Open in browser: game_settings", ide.Run($":click #{link}").Trim());
        ide.Run("close_options_editor");
    }

    [Fact]
    public void MainsAuthorAndWindowsTexturePageRowsKeepTheTextTypedOrPicked()
    {
        string dir = OpenProject("Authored");
        // Opens the editor at the option, fills the ComboBox after the given label by typing or
        // selecting, presses OK, and then reopens to check the combo shows the text before
        // closing.
        void Change(string _options, string _option, string _label, string _action, string _text)
        {
            ide.Run($"open_options_editor {_options} \"\" \"\" \"{_option}\"");
            // The row's ComboBox number follows its setting_label in the dump.
            var row = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), $@"setting_label: {_label}\s+#(\d+) ComboBox").Groups[1].Value;
            // _action is the command itself, :type for an editable combo or :select to pick a
            // listed entry.
            ide.Run($"{_action} #{row} {_text}");
            ide.Run(":click pref_ok_button");
            ide.Run($"open_options_editor {_options} \"\" \"\" \"{_option}\"");
            Assert.Contains(Editor.Descendants(), g => g is ComboBox && g.DisplayText == _text);
            ide.Run("close_options_editor");
        }
        Change("Main", "game.Main Options.General.author", "ggs_author", ":type", "Jane Doe");
        Assert.Contains("\"option_author\": \"Jane Doe\"", File.ReadAllText(Path.Combine(dir, "options/main/options_main.yy")));
        // The texture page size is saved as its text, 4096x4096, not as an index.
        Change("Windows", "game.Windows.Graphics.Options.texture_page", "ggs_texturepage_size", ":select", "4096x4096");
        Assert.Contains("\"option_windows_texture_page\": \"4096x4096\"", File.ReadAllText(Path.Combine(dir, "options/windows/options_windows.yy")));
    }

    [Fact]
    public void TheTexturePagePreviewRunsTheAssetCompilerAndOpensThePageOfTheSizeChosen()
    {
        string dir = OpenProject("Previewed");
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Graphics.Options.texture_page");
        var row = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"setting_label: ggs_texturepage_size\s+#(\d+) ComboBox").Groups[1].Value;
        ide.Run($":select #{row} 1024x1024");
        // Joins the click's output with the wait for the "Open file:" line, so the compiler's
        // command line and the opened page are both in the text.
        string seen = ide.Run(":click preview_button") + ide.Run(":wait \"Open file:\" 30");
        ide.Run("close_options_editor");
        // The preview has already written the chosen size to the options file before the editor is
        // closed.
        Assert.Contains("\"option_windows_texture_page\": \"1024x1024\"", File.ReadAllText(Path.Combine(dir, "options/windows/options_windows.yy")));
        Assert.Contains("Runtime/bin/GMAssetCompiler  /c /zpex", seen);
        // /tp carries the chosen page size, 1024.
        Assert.Contains(" /m=windows /tgt=64 /tp=1024 ", seen);
        Assert.DoesNotContain("creating texture page preview", seen);
        // The page is texture_0.png in a folder named after the project with a hex suffix.
        string page = System.Text.RegularExpressions.Regex.Match(seen, @"Open file: (\S*/Previewed_[0-9A-F]+/texture_0\.png)").Groups[1].Value;
        byte[] png = File.ReadAllBytes(page);
        // A PNG stores its width and height as big-endian 32-bit integers at bytes 16 and 20, so
        // both being 1024 proves the page has the size chosen.
        Assert.Equal(1024, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(1024, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    /// <summary>Clicks the button of the page's N-th image row and answers its file dialog; the dialogs then open.</summary>
    private string Pick(int _row, string _answer)
    {
        // Every image row shows a dimensions label followed by its choose button, so the matches
        // list the buttons in row order and _row indexes image rows on the current page.
        var buttons = System.Text.RegularExpressions.Regex.Matches(ide.Run(":windows"), @"Label dimensions[^\n]*\s+#(\d+) Button setting_button");
        ide.Run($":click #{buttons[_row].Groups[1].Value}");
        ide.Run($":answer {_answer}");
        // The dump is returned so the caller can look for a MessageDialog raised by the pick.
        return ide.Run(":windows");
    }

    [Fact]
    public void OkOnAPageWithEmptyImageRowsSavesItsOtherRows()
    {
        string dir = OpenProject("EmptyImages");
        ide.Run("open_options_editor Main \"\" \"\" \"game.Main Options.TemplateInfo.template_description\"");
        var box = System.Text.RegularExpressions.Regex.Match(ide.Run(":windows"), @"#(\d+) TextBox setting_value").Groups[1].Value;
        ide.Run($":type #{box} A template");
        // The template image row is left empty, yet OK must not fail, and it still writes the
        // typed description.
        Assert.DoesNotContain("failed", ide.Run(":click pref_ok_button"));
        string options = File.ReadAllText(Path.Combine(dir, "options/main/options_main.yy"));
        Assert.Contains("\"option_template_description\": \"A template\"", options);
        // The untouched image row is saved as an empty string.
        Assert.Contains("\"option_template_image\": \"\"", options);
    }

    [Fact]
    public void PicturesPickedOnAnyOptionsPageAreCopiedIntoThoseOptionsFolder()
    {
        string dir = OpenProject("Pictures");
        string splash = Path.Combine(dir, "picked.png"), template = Path.Combine(dir, "template.png");
        new ImageFile(40, 30).SavePNG(splash);
        new ImageFile(438, 180).SavePNG(template);
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Images.splash_screen");
        // Row 1 is the page's second image row, the splash screen.
        Pick(1, splash);
        ide.Run(":click pref_ok_button");
        ide.Run("open_options_editor Main \"\" \"\" \"game.Main Options.TemplateInfo.template_image\"");
        Pick(0, template);
        ide.Run(":click pref_ok_button");
        // Copied pictures are renamed after their row, splash.png and template_image.png, whatever
        // name the picked file had.
        Assert.Contains("\"option_windows_splash_screen\": \"${options_dir}/windows/splash/splash.png\"", File.ReadAllText(Path.Combine(dir, "options/windows/options_windows.yy")));
        Assert.Contains("\"option_template_image\": \"${options_dir}/main/template_image.png\"", File.ReadAllText(Path.Combine(dir, "options/main/options_main.yy")));
        // Byte-equal files show the pictures were copied unchanged.
        Assert.Equal(File.ReadAllBytes(splash), File.ReadAllBytes(Path.Combine(dir, "options/windows/splash/splash.png")));
        Assert.Equal(File.ReadAllBytes(template), File.ReadAllBytes(Path.Combine(dir, "options/main/template_image.png")));
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Images.splash_screen");
        Assert.Contains(Editor.Descendants().OfType<Image>(), i => i.ImagePath.EndsWith("options/windows/splash/splash.png"));
        ide.Run("close_options_editor");
    }

    [Fact]
    public void IcoAndBmpPicturesAreReadByTheirHeadersAndAPngForABmpRowIsSavedAsABmp()
    {
        string dir = OpenProject("Formats");
        // Writes an image of the given size and format, with every pixel set to the same value,
        // into the project folder and returns its path.
        string File_(string _name, int _width, int _height, ImageFormat _format)
        {
            var image = new ImageFile(_width, _height, Enumerable.Repeat(0xff1e140au, _width * _height).ToArray());
            File.WriteAllBytes(Path.Combine(dir, _name), image.GetBinaryFile(_format));
            return Path.Combine(dir, _name);
        }
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Images.game_icon");
        // The icon row wants an ICO, so a PNG is refused with ImagePath_NotExpectedFormat, and
        // :answer ok dismisses that message.
        Assert.Contains("ImagePath_NotExpectedFormat", Pick(0, File_("icon.png", 32, 32, ImageFormat.PNG)));
        ide.Run(":answer ok");
        string icon = File_("icon.ico", 32, 32, ImageFormat.ICO);
        // An ICO of the same size raises no message.
        Assert.DoesNotContain("MessageDialog", Pick(0, icon));
        ide.Run(":click pref_ok_button");
        Assert.Equal(File.ReadAllBytes(icon), File.ReadAllBytes(Path.Combine(dir, "options/windows/icons/icon.ico")));

        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Installer.Images.installer_header");
        // Row 1 refuses a 100x57 picture on its dimensions, while 150x57 is accepted there further
        // down.
        Assert.Contains("ImagePath_NotExpectedDimensions", Pick(1, File_("small.bmp", 100, 57, ImageFormat.BMP)));
        ide.Run(":answer ok");
        string finished = File_("finished.bmp", 164, 314, ImageFormat.BMP);
        Pick(0, finished);
        Pick(1, File_("header.png", 150, 57, ImageFormat.PNG));
        ide.Run(":click pref_ok_button");
        Assert.Equal(File.ReadAllBytes(finished), File.ReadAllBytes(Path.Combine(dir, "options/windows/installer/finished.bmp")));
        // A PNG given to a BMP row is saved as header.bmp, with the same bytes as the BMP encoding
        // of the same pixels.
        Assert.Equal(File.ReadAllBytes(File_("header.bmp", 150, 57, ImageFormat.BMP)), File.ReadAllBytes(Path.Combine(dir, "options/windows/installer/header.bmp")));
    }

    [Fact]
    public void ACancelledPictureDialogShowsNothing()
    {
        OpenProject("Cancelled");
        ide.Run("open_options_editor Windows \"\" \"\" game.Windows.Images.game_icon");
        // Answering "cancel" closes the file dialog with nothing picked, and no message follows.
        Assert.DoesNotContain("MessageDialog", Pick(0, "cancel"));
        ide.Run("close_options_editor");
    }
}
