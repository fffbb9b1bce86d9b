/*
 * Checks ProjectTool's rules from the outside. Most tests start the tool as a separate process
 * through Tool.Run, passing command words and KEY=VALUE arguments. They then inspect the exit
 * code, the captured output and the files written under the per-test temporary folder that P
 * builds paths into. Tool.NewProject supplies a VERSIONED project holding one script, which most
 * tests save into another FORMAT and then read back or reload. A few tests call library code in
 * the test process itself: ProjectLoader, the format classes, ConvRootArg, the signing manifest
 * and PackageManifest. Those that change the current directory or initialise FileSystem undo it in
 * a finally block, because later tests share that process state.
 */
using System.IO.Compression;
using Core.CoreOS.FileAPI;
using ProjectTool.Commands.Signing;
using SolbeTec.FileAPI;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool.Tests;

/// <summary>The global arguments, and the rules the jobs rest on: format detection, conversion between formats, the .yyz path, the signing manifest.</summary>
public class RuleTests : TempDirTest
{
    /// <summary>
    /// Each case pairs a project file with the version ProjectVersion reports and the
    /// space-separated names of the formats whose CanLoad accepts it. Examples from the cases: a
    /// "$GMProject" key with "2.0" gives 20, loadable by VERSIONED and VERS0 only. resourceType
    /// GMProject with "1.7" gives 17. The same with "2.5" gives 9999 and no format at all. A
    /// .project.gmx gives 9 and only GMX.
    /// </summary>
    [Theory]
    [InlineData("{\"$GMProject\":\"\",\"resourceVersion\":\"2.0\"}", ".yyp", 20, "VERSIONED VERS0")]
    [InlineData("{\"resourceType\":\"GMProject\",\"resourceVersion\":\"1.7\"}", ".yyp", 17, "VERS0 NOV23 AUG23 JUN23")]
    [InlineData("{\"resourceType\":\"GMProject\",\"resourceVersion\":\"1.6\"}", ".yyp", 16, "VERS0 NOV23 AUG23 JUN23 LTS22")]
    [InlineData("{\"resourceType\":\"GMProject\",\"resourceVersion\":\"2.5\"}", ".yyp", 9999, "")]
    [InlineData("<assets/>", ".project.gmx", 9, "GMX")]
    public void TheProjectVersionDecidesWhichFormatsCanLoadIt(string _content, string _ext, int _version, string _formats)
    {
        string file = P("Game" + _ext);
        File.WriteAllText(file, _content);
        Assert.Equal(_version, ProjectLoader.ProjectVersion(file));
        // Where and Select keep array order, so the expected names must be listed in this order.
        IProjectFormat[] all = [new VERSFormat(), new VERS0Format(), new NOV23Format(), new AUG23Format(), new JUN23Format(), new LTS22Format(), new MVCFormat(), new GMXFormat()];
        Assert.Equal(_formats, string.Join(" ", all.Where(_f => _f.CanLoad(file)).Select(_f => _f.FormatName())));
    }

    /// <summary>
    /// A save to AUG23 drops the "$GMProject" marker and writes resourceVersion 1.7, which
    /// ProjectVersion reads as 17. Saving that copy back as VERSIONED returns it to 20 and puts the
    /// "$GMScript" marker back into the script's .yy.
    /// </summary>
    [Fact]
    public void AProjectConvertsToAnOlderFormatAndBack()
    {
        string yyp = Tool.NewProject(P("v"));
        var (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("aug", "Demo.yyp"), "FORMAT=AUG23");
        // The output is passed as the failure message, so a failing run shows what the tool
        // printed.
        Assert.True(code == 0, output);
        string aug = File.ReadAllText(P("aug", "Demo.yyp"));
        Assert.DoesNotContain("$GMProject", aug);
        Assert.Contains("\"resourceVersion\": \"1.7\"", aug);
        Assert.Equal(17, ProjectLoader.ProjectVersion(P("aug", "Demo.yyp")));

        (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + P("aug", "Demo.yyp"), "DESTINATION=" + P("back", "Demo.yyp"), "FORMAT=VERSIONED");
        Assert.True(code == 0, output);
        Assert.Equal(20, ProjectLoader.ProjectVersion(P("back", "Demo.yyp")));
        Assert.Contains("\"$GMScript\": \"\"", File.ReadAllText(P("back", "scripts", "scr_hello", "scr_hello.yy")));
    }

    /// <summary>
    /// The SCRIPT file runs both lines in one tool process, so the SAVE line, which has no SOURCE,
    /// acts on the project left open by the OPEN line. The "Source:" line in the output shows that
    /// the saved VERSIONED copy is the destination.
    /// </summary>
    [Fact]
    public void SavingAnOpenProjectAsVersionedUpgradesTheSavedCopy_AFailedConversionFailsTheSave()
    {
        string yyp = Tool.NewProject(P("v"));
        Assert.Equal(0, Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("aug", "Demo.yyp"), "FORMAT=AUG23").code);
        // SHOWVERSIONEDTYPES writes the resource types list that the failing second save is given.
        Assert.Equal(0, Tool.Run("SHOWVERSIONEDTYPES", "DESTINATION=" + P("types.json")).code);
        string open = $"PROJECT OPEN SOURCE={P("aug", "Demo.yyp")} FORMAT=AUG23\n";
        File.WriteAllText(P("save.txt"), open + $"PROJECT SAVE DESTINATION={P("out", "Demo.yyp")} FORMAT=VERSIONED\n");
        var (code, output) = Tool.Run("SCRIPT", "PATH=" + P("save.txt"));
        Assert.True(code == 0, output);
        Assert.Contains("Source: " + P("out", "Demo.yyp"), output);

        // A resource types list without a prefabs folder stops the conversion to VERSIONED.
        File.WriteAllText(P("save.txt"), open + $"PROJECT SAVE DESTINATION={P("bad", "Demo.yyp")} FORMAT=VERSIONED RESOURCETYPESPATH={P("types.json")}\n");
        (code, output) = Tool.Run("SCRIPT", "PATH=" + P("save.txt"));
        // A RESOURCETYPESPATH without PREFABSFOLDER makes the whole SCRIPT run exit with 1.
        Assert.Equal(1, code);
        Assert.Contains("RESOURCETYPESPATH and PREFABSFOLDER arguments must both be present", output);
    }

    /// <summary>
    /// PROJECT NEW with FORMAT=AUG23 gives the same result as a save into AUG23: no "$GMProject"
    /// marker, and version 17.
    /// </summary>
    [Fact]
    public void ProjectNewInAnOlderFormatWritesWhatASaveInItWrites()
    {
        var (code, output) = Tool.Run("PROJECT", "NEW", "NAME=Demo", "DESTINATION=" + P("new", "Demo.yyp"), "FORMAT=AUG23");
        Assert.True(code == 0, output);
        Assert.DoesNotContain("$GMProject", File.ReadAllText(P("new", "Demo.yyp")));
        Assert.Equal(17, ProjectLoader.ProjectVersion(P("new", "Demo.yyp")));
    }

    /// <summary>
    /// A destination ending in .yyz makes the save write a zip. Entry names are compared after
    /// turning backslashes into slashes and sorting, so the archive must hold exactly these four
    /// entries.
    /// </summary>
    [Fact]
    public void AYyzIsWrittenFromASavedCopyAndOpenedFromItsExtractedFolder()
    {
        string yyp = Tool.NewProject(P("v"));
        var (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("Game.yyz"), "FORMAT=AUG23");
        Assert.True(code == 0, output);
        using (var zip = ZipFile.OpenRead(P("Game.yyz")))
            Assert.Equal(["Game.resource_order", "Game.yyp", "scripts/scr_hello/scr_hello.gml", "scripts/scr_hello/scr_hello.yy"],
                zip.Entries.Select(_e => _e.FullName.Replace('\\', '/')).Order());
        // No folder named "yyp" may be left beside the archive after it is written.
        Assert.False(Directory.Exists(P("yyp")));

        // VERSIONED projects are converted in place on load, so no .yyz is made from them.
        (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("v2.yyz"), "FORMAT=VERSIONED");
        // Saving VERSIONED into a .yyz is refused, and only the message is checked here.
        Assert.Contains("Cannot make YYZ from a VERSIONED project", output);

        (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + P("Game.yyz"), "DESTINATION=" + P("out", "Game.yyp"), "FORMAT=VERSIONED", "CONVROOT=" + P("conv"), "CLEANUP=FALSE");
        // Opening the .yyz extracts it into a folder under CONVROOT whose name matches Game_*_yyz.
        // CLEANUP=FALSE keeps that folder, so exactly one such folder must exist.
        Assert.True(code == 0, output);
        Assert.Contains("scripts/scr_hello/scr_hello.yy", File.ReadAllText(P("out", "Game.yyp")));
        Assert.Single(Directory.GetDirectories(P("conv"), "Game_*_yyz"));
    }

    /// <summary>
    /// After a value has been set, assigning the current folder spelled with a trailing separator
    /// must leave the earlier value in place.
    /// </summary>
    [Fact]
    public void ConvRootKeepsItsValueWhenGivenTheCurrentFolderWithATrailingSeparator()
    {
        string cwd = Directory.GetCurrentDirectory();
        GMTool.GMTool.ProgramPath = AppContext.BaseDirectory;
        var convRoot = ProjectTool.Commands.ConvRootArg.Optional("", P("conv"));
        convRoot.Value = P("conv");
        // The test folder is made current so that Dir plus a separator names the current folder.
        // The previous directory is restored in finally because the process-wide current directory
        // is shared with later tests.
        Directory.SetCurrentDirectory(Dir);
        try { convRoot.Value = Dir + Path.DirectorySeparatorChar; }
        finally { Directory.SetCurrentDirectory(cwd); }
        Assert.Equal(P("conv"), convRoot.Value);
    }

    /// <summary>
    /// Opening a .yyz extracts it under CONVROOT. CLEANUP=TRUE deletes that folder once the open is
    /// done, and FALSE keeps it.
    /// </summary>
    [Theory]
    [InlineData("TRUE", false)]
    [InlineData("FALSE", true)]
    public void CleanupRemovesTheConversionFolder(string _cleanup, bool _kept)
    {
        string yyp = Tool.NewProject(P("v"));
        // The zip is built from the project folder itself, so the .yyp sits at the archive root.
        ZipFile.CreateFromDirectory(P("v"), P("Demo.yyz"));
        var (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + P("Demo.yyz"), "CONVROOT=" + P("conv"), "CLEANUP=" + _cleanup);
        Assert.True(code == 0, output);
        Assert.Equal(_kept, Directory.Exists(P("conv")));
    }

    /// <summary>
    /// A freshly made project needs no changes on load. READONLY=TRUE reports what would have been
    /// changed instead of changing it, and both modes report 0 of 2 files.
    /// </summary>
    [Theory]
    [InlineData("TRUE", "Project requested to be read only, 0 files would have been changed of 2")]
    [InlineData("FALSE", "0 files changed of 2")]
    public void ReadOnlyLoadsChangeNothingOnDisk(string _readOnly, string _expected)
    {
        string yyp = Tool.NewProject(Dir);
        var (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + yyp, "READONLY=" + _readOnly);
        Assert.True(code == 0, output);
        Assert.Contains(_expected, output);
    }

    /// <summary>
    /// The .yyp's path to the script is rewritten with different letter case than the files on
    /// disk. Only with CASEINSENSITIVE=TRUE is the script found and its .gml copied to the
    /// destination, yet the save exits 0 either way.
    /// </summary>
    [Theory]
    [InlineData("TRUE", true)]
    [InlineData("FALSE", false)]
    public void CaseInsensitiveFindsFilesWhosePathCaseDiffers(string _caseInsensitive, bool _found)
    {
        string yyp = Tool.NewProject(P("v"));
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("scripts/scr_hello/scr_hello.yy", "Scripts/SCR_Hello/scr_hello.yy"));
        var (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("out", "Demo.yyp"), "CASEINSENSITIVE=" + _caseInsensitive);
        Assert.True(code == 0, output);
        Assert.Equal(_found, File.Exists(P("out", "scripts", "scr_hello", "scr_hello.gml")));
    }

    /// <summary>
    /// RESOURCETYPESPATH alone fails the open with exit code 1. Adding PREFABSFOLDER lets it
    /// succeed, and the output then names the list being targeted.
    /// </summary>
    [Fact]
    public void AResourceTypesListNeedsAPrefabsFolderAndIsTargeted()
    {
        string yyp = Tool.NewProject(Dir);
        Assert.Equal(0, Tool.Run("SHOWVERSIONEDTYPES", "DESTINATION=" + P("types.json")).code);
        var (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + yyp, "RESOURCETYPESPATH=" + P("types.json"));
        Assert.Equal(1, code);
        Assert.Contains("RESOURCETYPESPATH and PREFABSFOLDER arguments must both be present", output);
        (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + yyp, "RESOURCETYPESPATH=" + P("types.json"), "PREFABSFOLDER=" + P("prefabs"));
        Assert.True(code == 0, output);
        Assert.Contains("Targeting resource versions from: " + P("types.json"), output);
    }

    /// <summary>
    /// SIGNING CREATE writes a certificate protected by the password "pw". CreateManifest returns
    /// false with the wrong password and true with the right one, after which VerifyManifest
    /// passes. Verification then fails both for a file added after signing and for a manifest whose
    /// listed file name was edited.
    /// </summary>
    [Fact]
    public void TheSigningManifestCoversEveryFileAndIsSignedWithTheCertificate()
    {
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + P("cert.pem"), "CERTIFICATEPASSWORD=pw").code);
        Tool.AddScript(P("pkg"), "Pkg", "scr_a");
        Assert.False(SigningCommands.Manifest.CreateManifest(P("pkg"), P("cert.pem"), "wrong"));
        Assert.True(SigningCommands.Manifest.CreateManifest(P("pkg"), P("cert.pem"), "pw"));
        Assert.True(SigningCommands.Manifest.VerifyManifest(P("pkg")));

        File.WriteAllText(P("pkg", "extra.txt"), "added after signing");
        Assert.False(SigningCommands.Manifest.VerifyManifest(P("pkg")));
        // The extra file is removed first, so the second failure comes from the manifest edit
        // alone.
        File.Delete(P("pkg", "extra.txt"));
        string manifest = P("pkg", SigningCommands.Manifest.ManifestFile);
        File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("scr_a.gml", "scr_b.gml"));
        Assert.False(SigningCommands.Manifest.VerifyManifest(P("pkg")));
    }

    /// <summary>
    /// Even when the folder is given with a trailing separator, the manifest's entries still start
    /// with "scripts", a path relative to the package folder, and verification of the folder
    /// passes.
    /// </summary>
    [Fact]
    public void TheSigningManifestNamesTheFilesOfAFolderGivenWithATrailingSeparator()
    {
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + P("cert.pem"), "CERTIFICATEPASSWORD=pw").code);
        Tool.AddScript(P("pkg"), "Pkg", "scr_a");
        Assert.True(SigningCommands.Manifest.CreateManifest(P("pkg") + Path.DirectorySeparatorChar, P("cert.pem"), "pw"));
        Assert.Contains(">scripts", File.ReadAllText(P("pkg", SigningCommands.Manifest.ManifestFile)));
        Assert.True(SigningCommands.Manifest.VerifyManifest(P("pkg")));
    }

    /// <summary>
    /// PackageManifest works through FileSystem, so a local file system on an AsyncQueue of 2 is
    /// initialised around its use and shut down in finally. Its callback reports success in its
    /// first argument. Making the manifest twice in the same folder must succeed both times and
    /// still pass the tool's VerifyManifest.
    /// </summary>
    [Fact]
    public void AnExportersManifestMadeAgainInTheSameFolderStillValidates()
    {
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + P("cert.pem"), "CERTIFICATEPASSWORD=pw").code);
        Tool.AddScript(P("pkg"), "Pkg", "scr_a");
        FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(2)));
        try
        {
            var manifest = new PackageManifest();
            bool made = false;
            manifest.CreateManifest(P("pkg"), P("cert.pem"), "pw", (_ok, _) => made = _ok, null);
            Assert.True(made);
            manifest.CreateManifest(P("pkg"), P("cert.pem"), "pw", (_ok, _) => made = _ok, null);
            Assert.True(made);
        }
        finally { FileSystem.Quit(); }
        Assert.True(SigningCommands.Manifest.VerifyManifest(P("pkg")));
    }

    /// <summary>
    /// With no DESTINATION, SIGNING PACKAGE rewrites the .yymps in place, and VALIDATE on the same
    /// file then succeeds.
    /// </summary>
    [Fact]
    public void SigningPackageWithoutDestinationSignsTheSourceInPlace_WithoutSourceTheOpenProject()
    {
        string cert = P("cert.pem");
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw").code);
        Tool.AddScript(P("pkg"), "Pkg", "scr_a");
        ZipFile.CreateFromDirectory(P("pkg"), P("pkg.yymps"));
        var (code, output) = Tool.Run("SIGNING", "PACKAGE", "SOURCE=" + P("pkg.yymps"), "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw");
        Assert.True(code == 0, output);
        (code, output) = Tool.Run("SIGNING", "VALIDATE", "SOURCE=" + P("pkg.yymps"));
        Assert.True(code == 0, output);
        // A package named by its file name alone, from its own folder, is replaced there too.
        string cwd = Environment.CurrentDirectory;
        // A started process inherits the parent's current directory when no working directory is
        // set, so the relative SOURCE resolves inside the test folder.
        Environment.CurrentDirectory = Dir;
        try { (code, output) = Tool.Run("SIGNING", "PACKAGE", "SOURCE=pkg.yymps", "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw"); }
        finally { Environment.CurrentDirectory = cwd; }
        Assert.True(code == 0, output);
        (code, output) = Tool.Run("SIGNING", "VALIDATE", "SOURCE=" + P("pkg.yymps"));
        Assert.True(code == 0, output);

        // This project is driven through the CLI on standard input: OPEN, then SIGNING PACKAGE
        // without SOURCE, which signs the open project's own folder.
        string yyp = Tool.NewProject(P("game"));
        (code, output) = Tool.RunWithInput($"PROJECT OPEN SOURCE={yyp}\nSIGNING PACKAGE CERTIFICATEPATH={cert} CERTIFICATEPASSWORD=pw\nEXIT\n", "CLI");
        // In this mode a failing command shows up as "Command Failed" in the output, so the output
        // text is checked.
        Assert.DoesNotContain("Command Failed", output);
        Assert.True(SigningCommands.Manifest.VerifyManifest(P("game")));
    }
}
