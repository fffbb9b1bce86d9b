/*
 * Tests that drive one shared, already started IDE by typing command lines into it through
 * ide.Run, then check what it wrote, the windows it lists and the files it left on disk. Each test
 * first builds a small project with Game inside m_dir, then opens it and works its dialogs. Tests
 * that need the prefab builder turn on the "prefab-builder" feature flag and turn it off again in
 * a finally block, closing the windows they opened. They do this because the IDE and its flags
 * outlive each test. Dispose closes the open project and deletes the folder.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using SolbeTec;

namespace IdeHost.Tests;

/// <summary>
/// Packages made from the open project, as the user makes them in the started IDE: ProjectTool run on it (002), a
/// local package exported and imported (026), a prefab built and installed (060), a .yyz exported and imported (065).
/// </summary>
[Collection("started IDE")]
public class PackagesFromProjectsTests(StartedIde ide) : IDisposable
{
    /// <summary>
    /// A new folder for each test, since xUnit creates a new instance for each fact; every project,
    /// package and archive a test writes goes under it.
    /// </summary>
    private readonly string m_dir = Directory.CreateTempSubdirectory("idehost-packages").FullName;

    /// <summary>
    /// Joins the parts onto m_dir: P("Out", "Tool.yyp") gives m_dir/Out/Tool.yyp, and P() gives
    /// m_dir itself.
    /// </summary>
    private string P(params string[] _parts) => Path.Combine([m_dir, .. _parts]);

    /// <summary>A project (the form PROJECT NEW writes) with a script for each name.</summary>
    private string Game(string _name, params string[] _scripts)
    {
        string dir = Directory.CreateDirectory(P(_name)).FullName;
        // One resource line for each script: for "scr_hello" it is
        // {"id":{"name":"scr_hello","path":"scripts/scr_hello/scr_hello.yy",},}, plus a newline.
        // With no scripts the string is empty and the resources list stays empty.
        string resources = string.Concat(_scripts.Select(s => $$"""    {"id":{"name":"{{s}}","path":"scripts/{{s}}/{{s}}.yy",},},""" + "\n"));
        File.WriteAllText(Path.Combine(dir, _name + ".yyp"), $$"""
            {
              "$GMProject": "",
              "%Name": "{{_name}}",
              "AudioGroups": [
                {"$GMAudioGroup":"","%Name":"audiogroup_default","name":"audiogroup_default","resourceType":"GMAudioGroup","resourceVersion":"2.0","targets":-1,},
              ],
              "configs": {"children": [],"name": "Default",},
              "defaultScriptType": 0,
              "Folders": [],
              "IncludedFiles": [],
              "isEcma": false,
              "LibraryEmitters": [],
              "MetaData": {},
              "name": "{{_name}}",
              "resources": [
            {{resources}}  ],
              "resourceType": "GMProject",
              "resourceVersion": "2.0",
              "RoomOrderNodes": [],
              "templateType": null,
              "TextureGroups": [
                {"$GMTextureGroup":"","%Name":"Default","autocrop":true,"border":2,"compressFormat":"bz2","customOptions":"","directory":"","groupParent":null,"isScaled":true,"loadType":"default","mipsToGenerate":0,"name":"Default","resourceType":"GMTextureGroup","resourceVersion":"2.0","targets":-1,},
              ],
            }
            """);
        // Each script listed in the .yyp gets its own folder with the .yy the path points to, so
        // the project opens with every listed resource present.
        foreach (var s in _scripts)
        {
            string folder = Directory.CreateDirectory(Path.Combine(dir, "scripts", s)).FullName;
            File.WriteAllText(Path.Combine(folder, s + ".yy"),
                $$"""{"$GMScript":"","%Name":"{{s}}","isCompatibility":false,"isDnD":false,"name":"{{s}}","parent":{"name":"{{_name}}","path":"{{_name}}.yyp",},"resourceType":"GMScript","resourceVersion":"2.0",}""");
            // The body returns 42; import tests compare the copied .gml against this exact text to
            // prove the file came from the package.
            File.WriteAllText(Path.Combine(folder, s + ".gml"), $"function {s}() {{ return 42; }}\n");
        }
        return Path.Combine(dir, _name + ".yyp");
    }

    /// <summary>Runs the lines; returns what they wrote.</summary>
    private string Run(params string[] _lines) => string.Concat(_lines.Select(ide.Run));

    /// <summary>The #id of the gadget listed by :windows on a line matching the pattern.</summary>
    private static string Id(string _listing, string _pattern) =>
        Regex.Match(_listing, @"#(\d+) " + _pattern, RegexOptions.Multiline) is { Success: true } m ? "#" + m.Groups[1].Value : throw new Xunit.Sdk.XunitException(_pattern + " not in\n" + _listing);

    /// <summary>
    /// Entry names are sorted so the result does not depend on the order the archive was written
    /// in. The using disposes the archive before the IDE or the next poll touches the file.
    /// </summary>
    private static string[] Entries(string _zip)
    {
        using var zip = ZipFile.OpenRead(_zip);
        return zip.Entries.Select(e => e.FullName).Order().ToArray();
    }

    [Fact]
    public void ProjectToolSavesTheOpenProjectInTheChosenFormat()
    {
        string game = Game("Tool", "scr_hello");
        Run($":open {game}", "open_project_tool");
        // A destination that does not exist goes into a folder of its own name.
        var output = Run($":type dest {P("Out", "Tool.yyp")}", ":select format LTS22", ":click convert");

        // The typed destination Out/Tool.yyp did not exist, so the command ran with
        // Out/Tool/Tool.yyp. The whole command line and its result are echoed in the output.
        Assert.Contains($"ProjectTool PROJECT SAVE SOURCE=\"{game}\" DESTINATION=\"{P("Out", "Tool", "Tool.yyp")}\" FORMAT=\"LTS22\" CLEANUP=False succeeded", output);
        // Saving in the LTS22 format writes resourceVersion 1.7 into the project file, which shows
        // the chosen format was applied.
        Assert.Contains("\"resourceVersion\": \"1.7\"", File.ReadAllText(P("Out", "Tool", "Tool.yyp")));
        Assert.True(File.Exists(P("Out", "Tool", "scripts", "scr_hello", "scr_hello.gml")));
        Run(":close ProjectToolUI");
    }

    [Fact]
    public void AProjectToolDestinationCommittedAgainIsNotMovedIntoAnotherFolder()
    {
        string game = Game("Again", "scr_hello");
        // The first :type lets the dialog nest the path into Out2/Again/Again.yyp.
        Run($":open {game}", "open_project_tool", $":type dest {P("Out2", "Again.yyp")}");
        // The nested path is typed back as it stands; the command must use it unchanged rather
        // than nesting a third level.
        var output = Run($":type dest {P("Out2", "Again", "Again.yyp")}", ":select format LTS22", ":click convert");

        Assert.Contains($"DESTINATION=\"{P("Out2", "Again", "Again.yyp")}\"", output);
        Run(":close ProjectToolUI");
    }

    [Fact]
    public void ALocalPackageOfChosenResourcesIsImportedIntoAnotherProject()
    {
        // Only scr_hello is moved into the package; scr_world stays behind so the test can check
        // that it was left out.
        Run($":open {Game("Source", "scr_hello", "scr_world")}", "create_local_package",
            ":type package_id_textbox com.test.hello", ":type display_name_textbox Hello",
            ":select source_treeview scr_hello", ":click button_add", ":click button_ok");
        // Answers the save dialog that the OK button opened with the package's file name.
        var output = Run($":answer {P("hello.yymps")}");

        Assert.Contains("PACKAGETYPE=PACKAGE PACKAGEID=\"com.test.hello\"", output);
        Assert.Contains("scripts/scr_hello/scr_hello.gml", Entries(P("hello.yymps")));
        Assert.DoesNotContain("scripts/scr_world/scr_world.yy", Entries(P("hello.yymps")));
        Run(":close Package_CreateLocalPackage", ":close");

        // Into a project that has scr_world only: the package's resources are listed, all are chosen.
        string target = Game("Target", "scr_world");
        // The target already has scr_world but not scr_hello, so importing scr_hello causes no
        // name clash.
        Run($":open {target}", "import_local_package", $":answer {P("hello.yymps")}");
        var listing = Run(":windows");
        Assert.Matches(@"ResourceSelectorImport[\s\S]*TreeViewNode treeViewNode: scr_hello", listing);
        output = Run(":click button_add_all", ":click ok_button");

        Assert.Contains("Import Completed successfully", output);
        Assert.Contains("scripts/scr_hello/scr_hello.yy", File.ReadAllText(target));
        // The copied script must be byte for byte the one Game wrote into the source project.
        Assert.Equal("function scr_hello() { return 42; }\n", File.ReadAllText(P("Target", "scripts", "scr_hello", "scr_hello.gml")));
    }

    [Fact]
    public void AnImportedResourceOfAnExistingNameReplacesItWhenTheUserSaysSo()
    {
        // A package of every resource of a project that has only scr_hello.
        Run($":open {Game("Pkg", "scr_hello")}", "create_local_package", ":type package_id_textbox com.test.same",
            ":type display_name_textbox Same", ":click button_add_all", ":click button_ok", $":answer {P("same.yymps")}",
            ":close Package_CreateLocalPackage", ":close");
        string target = Game("Clash", "scr_hello");
        // The target's scr_hello is given different text, so a replaced file can be told apart
        // from the project's own.
        File.WriteAllText(P("Clash", "scripts", "scr_hello", "scr_hello.gml"), "// the project's own\n");

        Run($":open {target}", "import_local_package", $":answer {P("same.yymps")}", ":click button_add_all", ":click ok_button");
        // The same resource name in package and project brings up the conflict dialog before
        // anything is written.
        Assert.Contains("ImportConflictDialog", Run(":windows"));
        var output = Run(":click button_import");

        Assert.Contains("Import Completed successfully", output);
        // After the replacement the project still lists scr_hello exactly once, not twice.
        Assert.Single(Regex.Matches(File.ReadAllText(target), "scr_hello.yy"));
        Assert.Equal("function scr_hello() { return 42; }\n", File.ReadAllText(P("Clash", "scripts", "scr_hello", "scr_hello.gml")));
    }

    [Fact]
    public void APrefabIsBuiltWithProjectToolAndInstalled()
    {
        string game = Game("Prefab", "scr_hello", "scr_world");
        // The install folder is named id-version under the environment's packages folder, outside
        // m_dir. It is removed first so that a copy left by an earlier run cannot satisfy the
        // checks.
        string installed = Path.Combine(SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, "com.test.prefab-1.0.0");
        if (Directory.Exists(installed))
            Directory.Delete(installed, true);

        // The stand-in user has no feature flags: the builder does not open for them.
        Assert.DoesNotContain("PrefabBuilder2", Run($":open {game}", "open_prefab_builder", ":windows"));

        // A user whose account has the prefab-builder feature.
        CorePlugins.CorePlugins.UpdateFeatureFlags(["prefab-builder"], [], false);
        try
        {
            var listing = Run("open_prefab_builder", ":type collection_name Test Prefabs", ":type package_id com.test.prefab",
                ":type package_name test-prefab", ":type publisher_name Me", ":windows");
            // The tree's id is read from the listing, because the builder's tree is addressed by
            // its #id here.
            Run($":select {Id(listing, "BuilderTree")} scr_hello");
            listing = Run(":windows");
            // The row's second check box exports the asset (and includes it).
            int label = int.Parse(Id(listing, "Label : scr_hello")[1..]);
            // Takes the gadget numbered two after the row's label to be that second check box; for
            // example, label #57 means #59 is ticked.
            Run($":tick #{label + 2}");
            Run(":click btn_save");
            Assert.Contains("\"name\": \"test-prefab\"", File.ReadAllText(P("Prefab", "package.json")));
            Assert.Contains("\"name\": \"scr_hello\"", File.ReadAllText(P("Prefab", "prefab_assets.json")));

            // The asset explorer adds scr_world as a dependency of the chosen asset.
            Run(":click btn_add_asset_deps");
            // The asset explorer's list is open only after the button was clicked.
            Assert.Contains("ListBox asset_list", Run(":windows"));
            Run(":select asset_list scr_world");
            // The chosen dependency shows up as a label inside the asset's dependency cell.
            Assert.Matches(@"StackPanel deps_cell\s*#\d+ ListBox :\s*#\d+ Grid\s*#\d+ CachedResourceImage\s*#\d+ Label : scr_world", Run(":windows"));

            // Answers the save dialog with the package path; the ProjectTool command it runs is
            // echoed in the output checked below.
            var output = Run(":click btn_package_install", $":answer {P("out", "com.test.prefab-1.0.0.yymps")}");
            Assert.Contains("PACKAGETYPE=PREFAB PACKAGEID=\"com.test.prefab\"", output);
            // The dependency goes into the package with the asset.
            Assert.Contains("PREFABASSETS=\"scr_hello;scr_world\"", output);
            // Dismisses the message shown once the install finishes.
            Run(":answer ok");

            var prefab = File.ReadAllText(Path.Combine(installed, "prefab.json"));
            Assert.Contains("\"PackageId\": \"com.test.prefab\"", prefab);
            Assert.Matches(@"""Exports"": \[\s*\{\s*""Asset"": \{\s*""name"": ""scr_hello""", prefab);
            Assert.True(File.Exists(Path.Combine(installed, "com.test.prefab-1.0.0.yyp")));
        }
        finally
        {
            // Flags are reset and the builder closed even when an assertion fails, since later
            // tests in the same IDE expect a user with no features.
            CorePlugins.CorePlugins.UpdateFeatureFlags([], [], false);
            Run(":close PrefabBuilder_Title");
            if (Directory.Exists(installed))
                Directory.Delete(installed, true);
        }
    }

    [Fact]
    public void ARegistryPasswordIsSavedEncryptedAndShownBackWhenEdited()
    {
        CorePlugins.CorePlugins.UpdateFeatureFlags(["prefab-builder"], [], false);
        try
        {
            Run($":open {Game("Distribute", "scr_hello")}", "open_prefab_builder", ":click btn_distribute", ":click btn_add_registry",
                ":type url_textbox http://127.0.0.1:4873/", ":type username_textbox me", ":type password_textbox secret1", ":click btn_apply");
            // The user's builder settings must not hold the password in plain text.
            Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(ide.UserFolder, "prefab_builder.json")));

            // Editing the registry and ticking show_password must bring back the decrypted
            // password.
            Run(":click btn_edit", ":tick show_password");
            Assert.Contains("TextBox password_textbox: secret1", Run(":windows"));
        }
        finally
        {
            CorePlugins.CorePlugins.UpdateFeatureFlags([], [], false);
            Run(":close PB_RegistryEdit_Window", ":close PB_DistributeWindow", ":close PrefabBuilder_Title");
        }
    }

    [Fact]
    public void APackageJsonWithoutAGmSectionFillsTheBuilder()
    {
        string game = Game("Plain", "scr_hello");
        // Written by hand: no "gm" section (display name, icon, IDE versions).
        File.WriteAllText(P("Plain", "package.json"), """{ "name": "plain-prefab", "version": "1.2.3", "author": "Me" }""");
        CorePlugins.CorePlugins.UpdateFeatureFlags(["prefab-builder"], [], false);
        try
        {
            var listing = Run($":open {game}", "open_prefab_builder", ":windows");
            // Version 1.2.3 from the hand-written package.json is split into parts, and the minor
            // part 2 fills the builder's field.
            Assert.Contains("version_minor: 2", listing);
        }
        finally
        {
            CorePlugins.CorePlugins.UpdateFeatureFlags([], [], false);
            Run(":close PrefabBuilder_Title");
        }
    }

    [Fact]
    public void APrefabArchiveThatFailsToExtractShowsTheErrorAndLeavesNoFolder()
    {
        // Both entries are stored without compression, so each holds "{}" as written.
        string file = P("com.test.broken-1.0.0.yymps");
        using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            foreach (var name in new[] { "prefab.json", "com.test.broken-1.0.0.yyp" })
                using (var writer = new StreamWriter(zip.CreateEntry(name, CompressionLevel.NoCompression).Open()))
                    writer.Write("{}");
        // A corrupt archive: its listing is whole, the second file's own header is damaged.
        byte[] bytes = File.ReadAllBytes(file);
        // The search starts at offset 4 to skip the first entry's local header signature at 0.
        // Adding 4 back turns the span index into an offset in the whole file.
        int second = bytes.AsSpan(4).IndexOf("PK\u0003\u0004"u8) + 4;
        // Zeroing the last byte of that signature damages the second entry's local header. The
        // central directory still lists both files.
        bytes[second + 3] = 0;
        File.WriteAllBytes(file, bytes);
        string installed = Path.Combine(SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, "com.test.broken-1.0.0");

        // Installing the damaged archive must show the error dialog, and the listing is taken
        // while it is still open.
        var windows = Run($"import_local_package_file {file}", ":windows");
        Run(":answer ok");

        Assert.Contains("Prefab_InstallError_Title", windows);
        Assert.DoesNotContain("Prefab_Installed", windows);
        Assert.False(Directory.Exists(installed));
    }

    [Fact]
    public void OnlyAnInternalDeveloperMayUseTheDebugBuildOrUppercaseNames()
    {
        CorePlugins.CorePlugins.UpdateFeatureFlags(["prefab-builder"], [], false);
        try
        {
            Run($":open {Game("Rules", "scr_hello")}", "open_prefab_builder", ":click btn_add_minver");
            // Keeps the listing from the context menu to its end, so the checks below look only at
            // the menu's entries and what follows.
            var menu = Regex.Match(Run(":windows"), @"ContextMenu context_menu[\s\S]*").Value;
            Assert.Contains("MenuEntry Stable", menu);
            Assert.Contains("MenuEntry Monthly", menu);
            // Without the internal-developer rights this user lacks, no Debug build is offered.
            Assert.DoesNotContain("Debug", menu);
            Run(":close context_menu");

            // The package name has uppercase letters, so installing must stop at a warning.
            Run(":type collection_name Rules", ":type package_id com.test.rules", ":type package_name Rules-Upper", ":click btn_package_install");
            Assert.Contains("PFB_Dialog_PackageNameWarning", Run(":windows"));
            // No save dialog means the install did not go on past the warning.
            Assert.DoesNotContain("SaveFileDialog", Run(":windows"));
        }
        finally
        {
            CorePlugins.CorePlugins.UpdateFeatureFlags([], [], false);
            Run(":close PFB_Dialog_PackageNameWarning", ":close PrefabBuilder_Title");
        }
    }

    [Fact]
    public void AProjectExportedToAYyzIsImportedAsANewProject()
    {
        // Exports the open project and answers the save dialog with the archive's path.
        Run($":open {Game("Zip", "scr_hello")}", "menu_export_yyz_project", $":answer {P("Zip.yyz")}");
        // The archive is written on a worker task.
        var deadline = DateTime.Now.AddSeconds(30);
        string[] entries = [];
        // Polls until the script's entry is in the archive or 30 seconds pass. The asserts after
        // the loop report a timeout.
        while (DateTime.Now < deadline && !entries.Contains("scripts/scr_hello/scr_hello.gml"))
        {
            Thread.Sleep(100);
            // While the worker is still writing, the file may be locked or its archive incomplete;
            // those reads are ignored and retried.
            try { entries = Entries(P("Zip.yyz")); } catch (IOException) { } catch (InvalidDataException) { }
        }
        Assert.Contains("Zip.yyp", entries);
        Assert.Contains("scripts/scr_hello/scr_hello.gml", entries);
        Run(":windows");

        // The command takes the archive and the new project's path, and the test then expects that
        // project to be open.
        var output = Run($"import_yyz_archive {P("Zip.yyz")} {P("New", "Imported", "Imported.yyp")}");

        Assert.Contains($"imported as {P("New", "Imported", "Imported.yyp")}", output);
        // The imported project becomes the IDE's current project.
        Assert.Equal(P("New", "Imported", "Imported.yyp"), SolbeTec.Resources.ProjectInfo.GetProjectPath(SolbeTec.Resources.ProjectInfo.Current));
        Assert.Contains("\"name\": \"Imported\"", File.ReadAllText(P("New", "Imported", "Imported.yyp")));
        Assert.True(File.Exists(P("New", "Imported", "scripts", "scr_hello", "scr_hello.gml")));
    }

    public void Dispose()
    {
        // Closes the project through the IDE, then at once, so that nothing in m_dir is still in
        // use when it is deleted.
        ide.Run(":close");
        IDE.CloseProjectImmediate();
        Directory.Delete(m_dir, true);
    }
}
