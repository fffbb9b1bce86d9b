/*
 * Runs each ProjectTool job end to end with command words and KEY=VALUE arguments, checking the
 * exit code (0 on success, 1 on failure), the printed text and the files written. Projects come
 * from Tool.NewProject and are then edited with plain text replacements on their JSON, so those
 * edits depend on the exact text NewProject writes. P builds paths under the test's temporary
 * directory Dir. Most tests check a success and then, in the same method, a failing case such as a
 * missing argument, a bad value or a changed file. Zip archives are built and read with
 * System.IO.Compression to make packages and to look inside exports.
 */
using System.IO.Compression;

namespace ProjectTool.Tests;

/// <summary>Each job of ProjectTool, run from its start on projects the tests make, once with a mistake its code checks for.</summary>
public class JobTests : TempDirTest
{
    [Fact]
    public void VersionPrintsTheVersionFromPackageJson()
    {
        var (code, output) = Tool.Run("VERSION");
        Assert.Equal(0, code);
        // Only the text up to the "+" is fixed; whatever follows it is not checked.
        Assert.Contains("ProjectTool@1.0.0+", output);
    }

    [Fact]
    public void HelpListsEveryCommandOrOne_UnknownCommandFailsWithHelp()
    {
        var (code, output) = Tool.Run("HELP");
        Assert.Equal(0, code);
        // HELP with no topic must name a command of each group and the CONVROOT option.
        foreach (var s in new[] { "PROJECT OPEN", "SIGNING VALIDATE", "IMPORT YY", "JSON FORMAT", "FILE CHANGEVERSION", "CONVROOT" })
            Assert.Contains(s, output);
        (code, output) = Tool.Run("HELP", "SIGNING");
        Assert.Contains("SIGNING VALIDATE", output);
        Assert.DoesNotContain("JSON FORMAT", output);
        (code, output) = Tool.Run("JUGGLE");
        Assert.Equal(1, code);
        Assert.Contains("Available Commands:", output);
    }

    [Fact]
    public void FormatsListsWhatCanBeReadAndWritten()
    {
        // With QUIET, the output must begin with the formats heading itself, with nothing printed
        // before it.
        var (code, output) = Tool.Run("QUIET", "FORMATS");
        Assert.Equal(0, code);
        Assert.StartsWith("ProjectTool Formats:", output);
        Assert.Contains("Write: LTS22, JUN23, AUG23, NOV23, VERSIONED", output);
    }

    [Fact]
    public void CliRunsTypedCommandsUntilExit()
    {
        // Lines are typed on standard input; with ECHO each one is echoed after "|> ". BOGUS fails
        // but the loop goes on, and VERSION after EXIT is never run, so no version line appears.
        var (code, output) = Tool.RunWithInput("FORMATS\nBOGUS\nEXIT\nVERSION\n", "ECHO", "CLI");
        // A failed command inside CLI still leaves an exit code of 0 once EXIT ends the session.
        Assert.Equal(0, code);
        Assert.Contains("|> FORMATS", output);
        Assert.Contains("Command Failed", output);
        Assert.DoesNotContain("ProjectTool@", output);
    }

    [Fact]
    public void ScriptRunsItsLines_DefaultsSetChangesWhatCommandsUse()
    {
        File.WriteAllText(P("in.json"), "{\"a\":[1,{\"b\":2}]}");
        // The JSON FORMAT line gives no COMMAS argument, so it has to use the default set two
        // lines earlier.
        File.WriteAllText(P("script.txt"), $"DEFAULTS SET JSON FORMAT COMMAS=STANDARD\nDEFAULTS GET JSON FORMAT COMMAS\nJSON FORMAT INPUT={P("in.json")} OUTPUT={P("out.json")}\n");
        var (code, output) = Tool.Run("SCRIPT", "PATH=" + P("script.txt"));
        Assert.True(code == 0, output);
        Assert.Contains("Default for JSON FORMAT.COMMAS: STANDARD", output);
        // Once \r and the one ",\n    {" that the standard layout puts between 1 and the object
        // are removed, any ",\n" left would be a trailing comma.
        Assert.DoesNotContain(",\n", File.ReadAllText(P("out.json")).Replace("\r", "").Replace(",\n    {", ""));
        // SCRIPT without PATH fails.
        Assert.Equal(1, Tool.Run("SCRIPT").code);
    }

    /// <summary>
    /// GAMEMAKER adds trailing commas and keeps the inner object on one line; STANDARD expands it
    /// with none; the lowercase value is refused, so the values are case-sensitive.
    /// </summary>
    [Theory]
    [InlineData("GAMEMAKER", 0, "{\n  \"a\": [\n    1,\n    {\"b\":2,},\n  ],\n}")]
    [InlineData("STANDARD", 0, "{\n  \"a\": [\n    1,\n    {\n      \"b\": 2\n    }\n  ]\n}")]
    [InlineData("standard", 1, null)]
    public void JsonFormatRewritesWhitespaceAndCommas(string _commas, int _code, string _expected)
    {
        File.WriteAllText(P("in.json"), "{\"a\":[1,{\"b\":2}]}");
        var (code, output) = Tool.Run("JSON", "FORMAT", "INPUT=" + P("in.json"), "OUTPUT=" + P("out.json"), "COMMAS=" + _commas);
        Assert.True(code == _code, output);
        // \r is removed first, so the check holds for either line ending.
        if (_expected != null) Assert.Equal(_expected, File.ReadAllText(P("out.json")).Replace("\r", ""));
        else Assert.Contains("Unrecognised COMMAS argument value", output);
    }

    [Fact]
    public void JsonFormatLeavesAnEmptyArrayInAnArrayEmpty()
    {
        File.WriteAllText(P("in.json"), "{\"a\":[[],[1]]}");
        var (code, output) = Tool.Run("JSON", "FORMAT", "INPUT=" + P("in.json"), "OUTPUT=" + P("out.json"), "COMMAS=GAMEMAKER");
        Assert.True(code == 0, output);
        // The empty inner array stays as [] on one line, while [1] is expanded and gets trailing
        // commas.
        Assert.Equal("{\n  \"a\": [\n    [],\n    [\n      1,\n    ],\n  ],\n}", File.ReadAllText(P("out.json")).Replace("\r", ""));
    }

    [Fact]
    public void ProjectNewWritesAVersionedProject_WithoutNameFails()
    {
        string yyp = Tool.NewProject(Dir);
        Assert.Contains("\"$GMProject\": \"\"", File.ReadAllText(yyp));
        Assert.Contains("audiogroup_default", File.ReadAllText(yyp));
        // NEW with a destination but no NAME fails.
        var (code, output) = Tool.Run("PROJECT", "NEW", "DESTINATION=" + P("x", "x.yyp"));
        Assert.Equal(1, code);
        Assert.Contains("Missing Argument: NAME", output);
    }

    [Fact]
    public void ProjectOpenLoadsTheProject_MissingSourceFails()
    {
        string yyp = Tool.NewProject(Dir);
        var (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + yyp);
        Assert.True(code == 0, output);
        Assert.Contains("Versioned project successfully changed to target resource versions", output);
        // OPEN fails both with no SOURCE and with a SOURCE that does not exist.
        Assert.Equal(1, Tool.Run("PROJECT", "OPEN").code);
        (code, output) = Tool.Run("PROJECT", "OPEN", "SOURCE=" + P("none.yyp"));
        Assert.Equal(1, code);
        Assert.Contains("does not exist", output);
    }

    [Fact]
    public void ProjectSaveWritesTheProjectAndItsFilesElsewhere()
    {
        string yyp = Tool.NewProject(P("src"));
        // The copy takes its name from the destination file, so %Name becomes Copy, and the
        // script's code file is copied unchanged.
        var (code, output) = Tool.Run("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + P("out", "Copy.yyp"), "FORMAT=VERSIONED");
        Assert.True(code == 0, output);
        string copy = File.ReadAllText(P("out", "Copy.yyp"));
        Assert.Contains("\"%Name\": \"Copy\"", copy);
        Assert.Contains("scripts/scr_hello/scr_hello.yy", copy);
        Assert.Equal("function scr_hello() { return 42; }\n", File.ReadAllText(P("out", "scripts", "scr_hello", "scr_hello.gml")));
    }

    [Fact]
    public void ProjectCloseLeavesNothingToSave()
    {
        string yyp = Tool.NewProject(Dir);
        // All commands run in one CLI process, so the opened project carries over until CLOSE
        // drops it; SAVE then has nothing to write.
        var (code, output) = Tool.RunWithInput($"PROJECT OPEN SOURCE={yyp}\nPROJECT CLOSE\nPROJECT SAVE\nEXIT\n", "CLI");
        Assert.Equal(0, code);
        Assert.Contains("No project loaded to save", output);
    }

    [Fact]
    public void ImportYYAddsAResourceOfAnotherProject_ANonYYSourceFails()
    {
        string target = Tool.NewProject(P("target"));
        string source = Tool.NewProject(P("source"), "Other");
        Tool.AddScript(P("source"), "Other", "scr_other");
        // Adds scr_other to the start of the source project's resources array; if NewProject's
        // text ever stops matching "\"resources\": [\n", Replace changes nothing and the import
        // has no listed resource.
        File.WriteAllText(source, File.ReadAllText(source).Replace("\"resources\": [\n", "\"resources\": [\n    {\"id\":{\"name\":\"scr_other\",\"path\":\"scripts/scr_other/scr_other.yy\",},},\n"));
        // The target is opened with READONLY=FALSE and saved in the same script, so the import
        // must end up in the target's own files.
        File.WriteAllText(P("import.txt"), $"PROJECT OPEN SOURCE={target} READONLY=FALSE\nIMPORT YY SOURCES={P("source", "scripts", "scr_other", "scr_other.yy")}\nPROJECT SAVE\n");

        var (code, output) = Tool.Run("SCRIPT", "PATH=" + P("import.txt"));
        Assert.True(code == 0, output);
        Assert.Contains("scripts/scr_other/scr_other.yy", File.ReadAllText(target));
        Assert.True(File.Exists(P("target", "scripts", "scr_other", "scr_other.gml")));
        (code, output) = Tool.Run("IMPORT", "YY", "SOURCES=" + P("import.txt"), "DESTINATION=" + target);
        Assert.Equal(1, code);
        Assert.Contains("Not a .YY file", output);
    }

    [Fact]
    public void ShowVersionedTypesAndFileChangeVersion()
    {
        string yyp = Tool.NewProject(Dir);
        string script = P("scripts", "scr_hello", "scr_hello.yy");
        var (code, output) = Tool.Run("SHOWVERSIONEDTYPES", "DESTINATION=" + P("types.json"));
        Assert.True(code == 0, output);
        string types = File.ReadAllText(P("types.json"));
        Assert.Contains("\"GMScript\": \"\"", types);

        (code, output) = Tool.Run("FILE", "CHANGEVERSION", "SOURCE=" + script, "DESTINATION=" + P("same.yy"), "RESOURCETYPESPATH=" + P("types.json"));
        Assert.True(code == 0, output);
        Assert.Equal(File.ReadAllText(script), File.ReadAllText(P("same.yy")));

        // Asks for GMScript at version v1, a change the tool reports it has no conversion for,
        // from version 0 to 1.
        File.WriteAllText(P("v1.json"), types.Replace("\"GMScript\": \"\"", "\"GMScript\": \"v1\""));
        (code, output) = Tool.Run("FILE", "CHANGEVERSION", "SOURCE=" + script, "RESOURCETYPESPATH=" + P("v1.json"));
        Assert.Equal(1, code);
        Assert.Contains("no conversion of GMScript from version 0 to 1", output);
        // CHANGEVERSION without SOURCE fails.
        Assert.Equal(1, Tool.Run("FILE", "CHANGEVERSION", "RESOURCETYPESPATH=" + P("v1.json")).code);
    }

    [Fact]
    public void SigningCreatesACertificateSignsAPackageAndValidatesIt_AChangedPackageFails()
    {
        string cert = P("cert.pem"), pkg = P("pkg.yymps"), signed = P("signed.yymps"), changed = P("changed.yymps");
        // The certificate is made with a password; VERIFY passes with that password and fails with
        // any other.
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw", "PUBLISHERNAME=Me").code);
        Assert.Equal(0, Tool.Run("SIGNING", "VERIFY", "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw").code);
        Assert.Equal(1, Tool.Run("SIGNING", "VERIFY", "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=no").code);

        Tool.AddScript(P("pkg"), "Pkg", "scr_a");
        // The folder holding one script is zipped as the package to sign.
        ZipFile.CreateFromDirectory(P("pkg"), pkg);
        var (code, output) = Tool.Run("SIGNING", "PACKAGE", "SOURCE=" + pkg, "DESTINATION=" + signed, "CERTIFICATEPATH=" + cert, "CERTIFICATEPASSWORD=pw");
        Assert.True(code == 0, output);
        (code, output) = Tool.Run("SIGNING", "VALIDATE", "SOURCE=" + signed);
        Assert.True(code == 0, output);

        File.Copy(signed, changed);
        // The writer is disposed before the archive, and the archive writes the change when it is
        // disposed at the end of the block.
        using (var zip = ZipFile.Open(changed, ZipArchiveMode.Update))
        using (var w = new StreamWriter(zip.GetEntry("scripts/scr_a/scr_a.gml")!.Open()))
        {
            // Seeking to the end appends the text rather than overwriting the start of the file,
            // so only the content changes and the entry stays valid.
            w.BaseStream.Seek(0, SeekOrigin.End);
            w.Write("// changed\n");
        }
        (code, output) = Tool.Run("SIGNING", "VALIDATE", "SOURCE=" + changed);
        Assert.Equal(1, code);
        // Validation checks an MD5 hash for each file and names the one that differs.
        Assert.Contains("Md5 mismatch for file scripts/scr_a/scr_a.gml", output);
        Assert.Equal(1, Tool.Run("SIGNING", "VALIDATE").code);
    }
    /// <summary>
    /// DESTINATION is always Demo.yymps, but the file written depends on the type: Project gives
    /// Demo.yyz and Zip gives Demo.zip, each holding the .yyp, while the two package types hold
    /// metadata.json.
    /// </summary>
    [Theory]
    [InlineData("Package", "Demo.yymps", "metadata.json")]
    [InlineData("Prefab", "Demo.yymps", "metadata.json")]
    [InlineData("Project", "Demo.yyz", "Demo.yyp")]
    [InlineData("Zip", "Demo.zip", "Demo.yyp")]
    public void ExportWritesEachPackageType(string _type, string _file, string _entry)
    {
        string yyp = Tool.NewProject(P("v"));
        var (code, output) = Tool.Run("EXPORT", "SOURCE=" + yyp, "DESTINATION=" + P("out", "Demo.yymps"), "PACKAGETYPE=" + _type,
            "PACKAGEID=com.test.demo", "PACKAGENAME=Demo", "PACKAGEVERSION=1.0.0");
        Assert.True(code == 0, output);
        using var zip = ZipFile.OpenRead(P("out", _file));
        Assert.Contains(_entry, zip.Entries.Select(_e => _e.FullName));
        // Separators are changed to "/" before comparing, so either separator in entry names
        // passes.
        Assert.Contains("scripts/scr_hello/scr_hello.gml", zip.Entries.Select(_e => _e.FullName.Replace('\\', '/')));
    }

    /// <summary>
    /// Each row gives one argument, an entry that must be in the package and one that must not.
    /// </summary>
    [Theory]
    [InlineData("EXCLUDEFOLDERS=Lib", "scripts/scr_actor/scr_actor.gml", "scripts/scr_hello/scr_hello.gml")]
    [InlineData("INCLUDEOPTIONS=ALL", "options/linux/options_linux.yy", "")]
    [InlineData("INCLUDEOPTIONS=Main", "options/main/options_main.yy", "options/linux/options_linux.yy")]
    public void ExportLeavesOutExcludedFoldersAndTakesTheOptionsNamed(string _arg, string _kept, string _left)
    {
        string yyp = Tool.NewProject(P("v"));
        // Lists scr_actor in the project and adds a top-level Lib folder, again by replacing exact
        // text that NewProject writes.
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("\"resources\": [\n", "\"resources\": [\n    {\"id\":{\"name\":\"scr_actor\",\"path\":\"scripts/scr_actor/scr_actor.yy\",},},\n")
            .Replace("\"Folders\": [],", "\"Folders\": [{\"$GMFolder\":\"\",\"%Name\":\"Lib\",\"folderPath\":\"folders/Lib.yy\",\"name\":\"Lib\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"2.0\",},],"));
        Tool.AddScript(P("v"), "Demo", "scr_actor");
        string hello = P("v", "scripts", "scr_hello", "scr_hello.yy");
        // Moves scr_hello into Lib by rewriting its parent, while scr_actor keeps the project as
        // its parent; EXCLUDEFOLDERS=Lib then drops only scr_hello.
        File.WriteAllText(hello, File.ReadAllText(hello).Replace("\"name\":\"Demo\",\"path\":\"Demo.yyp\"", "\"name\":\"Lib\",\"path\":\"folders/Lib.yy\""));
        foreach (var (name, type) in new[] { ("Main", "main"), ("Linux", "linux") })
        {
            Directory.CreateDirectory(P("v", "options", type));
            // Writes main and linux option files, so INCLUDEOPTIONS=Main can be seen taking one
            // and ALL both.
            File.WriteAllText(P("v", "options", type, $"options_{type}.yy"), $"{{\"name\":\"{name}\",\"resourceType\":\"GM{name}Options\",\"resourceVersion\":\"1.0\",}}");
        }
        var (code, output) = Tool.Run("EXPORT", "SOURCE=" + yyp, "DESTINATION=" + P("Demo.yymps"), "PACKAGETYPE=Package", "PACKAGEID=com.test.demo",
            "PACKAGENAME=Demo", "PACKAGEVERSION=1.0.0", _arg);
        Assert.True(code == 0, output);
        using var zip = ZipFile.OpenRead(P("Demo.yymps"));
        var entries = zip.Entries.Select(_e => _e.FullName.Replace('\\', '/')).ToList();
        Assert.Contains(_kept, entries);
        Assert.DoesNotContain(_left, entries);
    }

    [Fact]
    public void ExportOfAnIncludedFolderLeavesOutItsExcludedSubfolder()
    {
        string yyp = Tool.NewProject(P("v"));
        File.WriteAllText(yyp, File.ReadAllText(yyp).Replace("\"resources\": [\n", "\"resources\": [\n    {\"id\":{\"name\":\"scr_actor\",\"path\":\"scripts/scr_actor/scr_actor.yy\",},},\n")
            .Replace("\"Folders\": [],", "\"Folders\": [{\"$GMFolder\":\"\",\"%Name\":\"Lib\",\"folderPath\":\"folders/Lib.yy\",\"name\":\"Lib\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"2.0\",},"
                + "{\"$GMFolder\":\"\",\"%Name\":\"Sub\",\"folderPath\":\"folders/Lib/Sub.yy\",\"name\":\"Sub\",\"resourceType\":\"GMFolder\",\"resourceVersion\":\"2.0\",},],"));
        Tool.AddScript(P("v"), "Demo", "scr_actor");
        string actor = P("v", "scripts", "scr_actor", "scr_actor.yy"), hello = P("v", "scripts", "scr_hello", "scr_hello.yy");
        File.WriteAllText(actor, File.ReadAllText(actor).Replace("\"name\":\"Demo\",\"path\":\"Demo.yyp\"", "\"name\":\"Lib\",\"path\":\"folders/Lib.yy\""));
        // scr_actor sits in Lib and scr_hello in Lib/Sub, so including Lib but excluding Lib/Sub
        // keeps the first and drops the second.
        File.WriteAllText(hello, File.ReadAllText(hello).Replace("\"name\":\"Demo\",\"path\":\"Demo.yyp\"", "\"name\":\"Sub\",\"path\":\"folders/Lib/Sub.yy\""));
        var (code, output) = Tool.Run("EXPORT", "SOURCE=" + yyp, "DESTINATION=" + P("Demo.yymps"), "PACKAGETYPE=Package", "PACKAGEID=com.test.demo",
            "PACKAGENAME=Demo", "PACKAGEVERSION=1.0.0", "INCLUDEFOLDERS=Lib", "EXCLUDEFOLDERS=Lib/Sub");
        Assert.True(code == 0, output);
        using var zip = ZipFile.OpenRead(P("Demo.yymps"));
        var entries = zip.Entries.Select(_e => _e.FullName.Replace('\\', '/')).ToList();
        Assert.Contains("scripts/scr_actor/scr_actor.gml", entries);
        Assert.DoesNotContain("scripts/scr_hello/scr_hello.gml", entries);
    }

    [Fact]
    public void AnExportedPackageSignedWithACertificateValidates_ExportWithoutDestinationFails()
    {
        string yyp = Tool.NewProject(P("v"));
        // A certificate made without PUBLISHERNAME is still accepted.
        Assert.Equal(0, Tool.Run("SIGNING", "CREATE", "CERTIFICATEPATH=" + P("cert.pem"), "CERTIFICATEPASSWORD=pw").code);
        var (code, output) = Tool.Run("EXPORT", "SOURCE=" + yyp, "DESTINATION=" + P("Demo.yymps"), "PACKAGETYPE=Package", "PACKAGEID=com.test.demo",
            "PACKAGENAME=Demo", "PACKAGEVERSION=1.0.0", "CERTIFICATEPATH=" + P("cert.pem"), "CERTIFICATEPASSWORD=pw");
        Assert.True(code == 0, output);
        (code, output) = Tool.Run("SIGNING", "VALIDATE", "SOURCE=" + P("Demo.yymps"));
        Assert.True(code == 0, output);
        (code, output) = Tool.Run("EXPORT", "SOURCE=" + yyp, "PACKAGETYPE=Package");
        Assert.Equal(1, code);
        Assert.Contains("Missing Argument: DESTINATION", output);
    }

    [Fact]
    public void ExportWhoseProjectFileCannotBeWritten_WritesNoPackage()
    {
        string yyp = Tool.NewProject(P("v"));
        // A prefab library's project file is named ID-VERSION.yyp: with this version, past the file name limit.
        string output = Tool.Run("EXPORT", "SOURCE=" + yyp, "DESTINATION=" + P("out", "Demo.yymps"), "PACKAGETYPE=Prefab",
            "PACKAGEID=com.test.demo", "PACKAGENAME=Demo", "PACKAGEVERSION=1.0." + new string('0', 250)).output;
        // The exit code is not checked here, only the failure message and that no package file is
        // left behind.
        Assert.Contains("FAILED creating package", output);
        // No package, not even a partial one, may be left at the destination after the failure.
        Assert.False(File.Exists(P("out", "Demo.yymps")), output);
    }

}
