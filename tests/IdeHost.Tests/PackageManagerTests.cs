using System.Text.RegularExpressions;

namespace IdeHost.Tests;

[CollectionDefinition("package registry", DisableParallelization = true)]
public class PackageRegistryCollection : ICollectionFixture<PackageRegistry> { }

/// <summary>
/// The package manager's jobs through the IDE's start, the user's part typed: the Package Manager window lists the
/// registry's packages, installs one with its dependency (through gmpm), uninstalls it; a plugin package installed and
/// enabled loads at the next start, disabled it does not; the startup packages are installed at start.
/// </summary>
[Collection("package registry")]
public class PackageManagerTests(PackageRegistry registry)
{
    private static string Packages(string home) => Path.Combine(home, "gmpm", "packages");

    /// <summary>The #id (of the listing) of the check box in the package's row.</summary>
    private static string CheckBoxOf(string _windows, string _package)
    {
        var lines = _windows.Split('\n');
        var row = Array.FindIndex(lines, l => l.TrimEnd().EndsWith("Label name: " + _package));
        var line = lines.Take(row).Last(l => l.Contains("CheckBox checkbox"));
        return line.Trim().Split(' ')[0];
    }

    /// <summary>
    /// Opens the Package Manager once the package sources are set up (the console tells; a window opened before
    /// shows none), and waits until its list shows the package.
    /// </summary>
    private static void OpenPackageManager(IdeProcess ide, string package)
    {
        ide.WaitFor(":wait 0.5", _ => ide.Output.Contains("Package sources initialized"));
        ide.Run("open_package_manager");
        ide.WaitFor(":windows", shown => shown.Contains("Label name: " + package));
    }

    [Fact]
    public void InstallingAPackageInstallsItsDependencyAndUninstallingRemovesBoth()
    {
        var home = registry.NewUser();
        using var ide = registry.StartIde(home);
        OpenPackageManager(ide, "tools");
        // The sources dialog lists a new source's password box (no password yet).
        ide.Run(":click btn_add_source");
        ide.Run(":click button_add");
        Assert.Contains("TextBox password: ", ide.Run(":windows"));
        ide.Run(":close");
        // Closed and opened again: only the open window answers the install (one success message).
        ide.Run(":close PackageManagerWindowV2");
        OpenPackageManager(ide, "tools");
        ide.Run(":pick packages_list_box tools");
        Assert.Contains("Button btn_addupdate: PackageMan_Install", ide.Run(":windows"));

        ide.Run(":click btn_addupdate");
        // Nothing typed while npm installs: the IDE keeps reading its input (npm shares it).
        Thread.Sleep(1000);
        var shown = ide.WaitFor(":windows", s => s.Contains("MessageDialog"));
        Assert.Single(Regex.Matches(shown, "Label message: GMPM_Success"));
        Assert.Equal("tools", File.ReadAllText(Path.Combine(Packages(home), "acme", "tools", "tools.gml")));
        Assert.Equal("lib", File.ReadAllText(Path.Combine(Packages(home), "acme", "lib", "lib.gml")));
        ide.Run(":answer ok");
        // Both rows show the installed version.
        Assert.Equal(2, Regex.Matches(ide.Run(":windows"), @"Label version_installed: 1\.0\.0\r?$", RegexOptions.Multiline).Count);

        // The dependency can't go while the package that needs it is installed.
        ide.Run(":pick packages_list_box lib");
        ide.Run(":click btn_uninstall");
        Assert.Contains("Label message: PackageMan_UninstallDependencyFailure", ide.Run(":windows"));
        ide.Run(":answer ok");
        Assert.True(Directory.Exists(Path.Combine(Packages(home), "acme", "lib")));

        // Uninstalling the package removes its dependency too (its removal option: always).
        ide.Run(":pick packages_list_box tools");
        ide.Run(":click btn_uninstall");
        ide.WaitFor(":wait 0.5", _ => !Directory.Exists(Path.Combine(Packages(home), "acme")));
        Assert.Empty(Directory.GetFiles(Packages(home), "*.manifest"));
        ide.Quit();
    }

    [Fact]
    public void UninstallingAPackageKeepsTheDependencyAnotherInstalledPackageNeeds()
    {
        registry.Publish("kit", """{ "name": "@acme/kit", "version": "1.0.0", "description": "Kit", "dependencies": { "@acme/lib": "^1.0.0" }, "gm": { "destination": "acme/kit" } }""", ("kit.gml", "kit"));
        var home = registry.NewUser();
        using var ide = registry.StartIde(home);
        OpenPackageManager(ide, "kit");
        foreach (var package in new[] { "kit", "tools" })
        {
            ide.Run(":pick packages_list_box " + package);
            ide.Run(":click btn_addupdate");
            ide.WaitFor(":windows", s => s.Contains("Label message: GMPM_Success"));
            ide.Run(":answer ok");
        }

        ide.Run(":pick packages_list_box tools");
        ide.Run(":click btn_uninstall");
        ide.WaitFor(":wait 0.5", _ => !Directory.Exists(Path.Combine(Packages(home), "acme", "tools")));
        ide.Run(":wait 3");
        Assert.Equal("lib", File.ReadAllText(Path.Combine(Packages(home), "acme", "lib", "lib.gml")));
        ide.Quit();
    }

    [Fact]
    public void APluginPackageDisabledIsNotLoadedAtTheNextStart()
    {
        var home = registry.NewUser();
        using (var ide = registry.StartIde(home))
        {
            OpenPackageManager(ide, "hello");
            ide.Run(":pick packages_list_box hello");
            ide.Run(":click btn_addupdate");
            ide.WaitFor(":windows", s => s.Contains("Label message: GMPM_Success"));
            ide.Run(":answer ok");
            // Installed (its bundle checked and known), not loaded yet: the user enables it for the next start.
            var windows = ide.Run(":windows");
            Assert.Contains($"{CheckBoxOf(windows, "hello")} CheckBox checkbox: [ ]", windows);
            ide.Run(":tick " + CheckBoxOf(windows, "hello"));
            Assert.Contains("Plugin_RestartPrompt", ide.Run(":windows"));
            ide.Run(":answer ok");
            Assert.DoesNotContain("Loaded bundle HelloPlugin", ide.Quit());
        }

        using (var ide = registry.StartIde(home))
        {
            Assert.Contains("Loaded bundle HelloPlugin 1.0.0 - acme", ide.Run(":windows"));
            OpenPackageManager(ide, "hello");
            var windows = ide.Run(":windows");
            Assert.Contains($"{CheckBoxOf(windows, "hello")} CheckBox checkbox: [x]", windows);
            ide.Run(":tick " + CheckBoxOf(windows, "hello"));
            ide.Run(":answer ok");
            ide.Quit();
        }

        using (var ide = registry.StartIde(home))
        {
            ide.Run(":windows");
            Assert.DoesNotContain("Loaded bundle HelloPlugin", ide.Output);
            Assert.Contains("Loaded bundle PackageManager 1.0.0", ide.Output);
            ide.Quit();
        }
    }

    [Fact]
    public void TheNotifierReportsAnUpdateAndTheQuickUpdateInstallsIt()
    {
        var home = registry.NewUser();
        using (var ide = registry.StartIde(home))
        {
            OpenPackageManager(ide, "news");
            ide.Run(":pick packages_list_box news");
            ide.Run(":click btn_addupdate");
            ide.WaitFor(":windows", s => s.Contains("Label message: GMPM_Success"));
            ide.Quit();
        }
        var installed = Path.Combine(Packages(home), "acme", "news", "news.gml");
        Assert.Equal("1.0.0", File.ReadAllText(installed));
        registry.Publish("news", PackageRegistry.News("1.1.0"), ("news.gml", "1.1.0"));

        using (var ide = registry.StartIde(home))
        {
            // Waited for by its message: the start's own output may name notifications before the notice shows.
            var notice = ide.WaitFor(":windows", s => s.Contains("Label message: Notification_PackageUpdateAvailable"));
            Assert.Contains("Label message: Notification_PackageUpdateAvailable", notice);
            ide.Run(":click open");
            Assert.Contains("Label label_version: 1.1.0", ide.Run(":windows"));
            ide.Run(":click btn_update");
            ide.WaitFor(":windows", s => s.Contains("Label label_result: PackageMan_UpdateSuccessful"));
            Assert.Equal("1.1.0", File.ReadAllText(installed));
            ide.Quit();
        }
    }

    [Fact]
    public void AQuickUpdateRefusedForTheIdesVersionIsReportedWhileThePackageManagerHasNoPackageSelected()
    {
        var home = registry.NewUser();
        registry.Publish("aged", """{ "name": "@acme/aged", "version": "1.0.0", "gm": { "destination": "acme/aged", "notifyOfUpdates": true } }""");
        using (var ide = registry.StartIde(home))
        {
            OpenPackageManager(ide, "aged");
            ide.Run(":pick packages_list_box aged");
            ide.Run(":click btn_addupdate");
            ide.WaitFor(":windows", s => s.Contains("Label message: GMPM_Success"));
            ide.Quit();
        }
        registry.Publish("aged", """{ "name": "@acme/aged", "version": "1.1.0", "gm": { "destination": "acme/aged", "notifyOfUpdates": true,""" +
            """ "ide_versions": { "eBuildType_Public": "<0.0.1", "eBuildType_LTS": "<0.0.1", "eBuildType_Beta": "<0.0.1" } } }""");

        using (var ide = registry.StartIde(home))
        {
            ide.WaitFor(":windows", s => s.Contains("Label message: Notification_PackageUpdateAvailable"));
            ide.Run(":click open");
            OpenPackageManager(ide, "aged");
            ide.Run(":click btn_update");
            var shown = ide.WaitFor(":windows", s => s.Contains("Label label_result: PackageMan_UpdateFailed"));
            Assert.Contains("GMPM_Package_Not_Valid_With_IDE_Body", shown);
            ide.Quit();
        }
    }

    [Fact]
    public void ChoosingTheSourcesLatestVersionMissingFromItsVersionsQueuesItsInstall()
    {
        registry.Publish("stale", """{ "name": "@acme/stale", "version": "1.0.0", "gm": { "destination": "acme/stale" } }""");
        registry.Publish("stale", """{ "name": "@acme/stale", "version": "1.1.0", "gm": { "destination": "acme/stale" } }""");
        using var ide = registry.StartIde(registry.NewUser());
        OpenPackageManager(ide, "stale");
        // The source's list (read) names 1.1.0 as the latest; the versions fetched once it is picked no longer hold it.
        registry.Unpublish("stale", "1.1.0");
        ide.Run(":pick packages_list_box stale");
        ide.Run(":wait 3");
        Assert.Contains("ComboBox package_version_combo: 1.1.0", ide.Run(":windows"));

        // The install of the shown version is queued: it ends (the version is gone) and the button is usable again.
        ide.Run(":click btn_addupdate");
        ide.WaitFor(":windows", s => Regex.IsMatch(s, @"Button btn_addupdate( \(focused\))?: PackageMan_Install\r?$", RegexOptions.Multiline), 60);
        ide.Quit();
    }

    [Fact]
    public void ManagePluginsIsForInternalDevelopersOnly()
    {
        using var ide = registry.StartIde(registry.NewUser());
        ide.Run("manage_plugins");
        Assert.DoesNotContain("PluginEditorGadget", ide.Run(":windows"));
        ide.Quit();
    }

    [Fact]
    public void TheStartupPackagesAreInstalledAtStart()
    {
        var home = registry.NewUser();
        var folder = Directory.CreateDirectory(Path.Combine(home, "ide")).FullName;
        File.WriteAllText(Path.Combine(folder, "startup_packages.json"),
            """{ "Packages": [ { "Package": "@acme/lib@^1.0.0", "Platforms": "Windows, Linux, MacOs" } ] }""");
        using var ide = registry.StartIde(home, folder);
        ide.WaitFor(":wait 0.5", _ => File.Exists(Path.Combine(Packages(home), "acme", "lib", "lib.gml")));
        Assert.False(Directory.Exists(Path.Combine(Packages(home), "acme", "tools")));
        ide.Quit();
    }
}
