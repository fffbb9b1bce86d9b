/*
 * Tests the LINKS and PREFABS commands on a small setup. The constructor installs a prefab library
 * project with a prefab.json under a central folder. It then makes a game whose obj_player names
 * the library's obj_rex as its parent through an "@"-prefixed path. Each test runs the tool
 * through Tool.Run and checks one of three things: the exit code, the output with carriage returns
 * stripped, or the parentObjectId written back into obj_player.yy. Tests that delete the library
 * folder cover the missing-library paths: NULL, and PREFABS RESTORE with and without a
 * PackageTool.
 */
using Newtonsoft.Json.Linq;

namespace ProjectTool.Tests;

/// <summary>
/// LINKS and PREFABS from ProjectTool's start, on a game whose object's parent is an object of a prefab library
/// (com.dinos-1.0.0) installed in a central prefabs folder.
/// </summary>
public class LinksAndPrefabsTests : TempDirTest
{
    /// <summary>
    /// This is the folder name of the installed library. Link paths repeat it after "@", and the
    /// expected scan output quotes it verbatim.
    /// </summary>
    private const string Lib = "com.dinos-1.0.0";
    private string Central => Path.Combine(Dir, "central");
    private string Game => Path.Combine(Dir, "game", "Game.yyp");
    private string PlayerYy => Path.Combine(Dir, "game", "objects", "obj_player", "obj_player.yy");

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a freshly made library
    /// and game.
    /// </summary>
    public LinksAndPrefabsTests()
    {
        MakeLibrary(Lib, "1.0.0");
        var (code, output) = Tool.Run("PROJECT", "NEW", "NAME=Game", "DESTINATION=" + Game);
        // The tool's output is the assertion message, so a failure shows what the tool printed.
        Assert.True(code == 0, output);
        // The parent path names the library folder after "@", which is the form the LINKS scans
        // report and CHANGE and NULL rewrite.
        AddObject(Game, "obj_player", new JObject { ["name"] = "obj_rex", ["path"] = $"@{Lib}/objects/obj_rex/obj_rex.yy" });
    }

    /// <summary>
    /// The folder name and the version in prefab.json are passed separately. This lets CHANGE find
    /// a second install such as com.dinos-1.1.0 by its folder name.
    /// </summary>
    private void MakeLibrary(string _name, string _version)
    {
        string yyp = Path.Combine(Central, _name, _name + ".yyp");
        var (code, output) = Tool.Run("PROJECT", "NEW", "NAME=" + _name, "DESTINATION=" + yyp);
        Assert.True(code == 0, output);
        // A null parent is written as an explicit JSON null by AddObject.
        AddObject(yyp, "obj_rex", null);
        File.WriteAllText(Path.Combine(Central, _name, "prefab.json"),
            new JObject { ["PackageId"] = "com.dinos", ["Version"] = _version, ["DisplayName"] = "Dinosaurs", ["Exports"] = new JArray() }.ToString());
    }

    /// <summary>An object resource in the project's folder and its .yyp, its parent object given as a link.</summary>
    private static void AddObject(string _yyp, string _name, JObject _parentObject)
    {
        // The project name comes from the file name, for example "Game" for Game.yyp, and becomes
        // the .yy's parent entry that points back at the project file.
        string project = Path.GetFileNameWithoutExtension(_yyp);
        string rel = $"objects/{_name}/{_name}.yy";
        var yyp = JObject.Parse(File.ReadAllText(_yyp));
        ((JArray)yyp["resources"]).Add(new JObject { ["id"] = new JObject { ["name"] = _name, ["path"] = rel } });
        File.WriteAllText(_yyp, yyp.ToString());
        string file = Path.Combine(Path.GetDirectoryName(_yyp), rel);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, new JObject
        {
            ["$GMObject"] = "", ["%Name"] = _name, ["name"] = _name, ["eventList"] = new JArray(),
            ["parent"] = new JObject { ["name"] = project, ["path"] = project + ".yyp" },
            ["parentObjectId"] = (JToken)_parentObject ?? JValue.CreateNull(), ["spriteId"] = null,
            ["resourceType"] = "GMObject", ["resourceVersion"] = "2.0",
        }.ToString());
    }

    /// <summary>
    /// PREFABSFOLDER=Central is always appended last, so callers pass only the job and its own
    /// arguments. For example, Links("LIST", "SOURCE=g") runs LINKS LIST SOURCE=g
    /// PREFABSFOLDER=&lt;Dir&gt;/central.
    /// </summary>
    private (int code, string output) Links(params string[] _args) =>
        Tool.Run(new[] { "LINKS" }.Concat(_args).Append("PREFABSFOLDER=" + Central).ToArray());

    /// <summary>
    /// The .yy is read from disk on every call, so this sees what APPLY or CHANGE has just written.
    /// </summary>
    private string ParentLinkPath() => (string)JObject.Parse(File.ReadAllText(PlayerYy))["parentObjectId"]?["path"];

    /// <summary>
    /// All three scans see the single link from obj_player. Stripping "\r" lets the LIBS case match
    /// its "\n" whatever line endings the tool prints.
    /// </summary>
    [Theory]
    [InlineData("LIST", "com.dinos-1.0.0, obj_rex")]
    [InlineData("FREQUENCY", "1, com.dinos-1.0.0, objects/obj_rex/obj_rex.yy")]
    [InlineData("LIBS", "Game depends on 1 x prefab libraries.\ncom.dinos-1.0.0")]
    public void Scans_report_the_prefab_links_the_game_holds(string _job, string _expected)
    {
        var (code, output) = Links(_job, "SOURCE=" + Game);
        Assert.True(code == 0, output);
        Assert.Contains(_expected, output.Replace("\r", ""));
    }

    [Fact]
    public void Get_writes_the_links_file_and_Apply_points_the_edited_link_elsewhere()
    {
        string linksFile = Path.Combine(Dir, "links.txt");
        // GET lists each link as "old => new" with both sides equal, so an unedited links file
        // changes nothing.
        Assert.Equal(0, Links("GET", "SOURCE=" + Game, "OUTPUT=" + linksFile).code);
        string text = File.ReadAllText(linksFile);
        string link = $"obj_rex @{Lib}/objects/obj_rex/obj_rex.yy";
        Assert.Contains($"{link} => {link}", text);

        // Only the text after "=> " is replaced, so the left side still identifies the link. APPLY
        // must then point it at the plain project path.
        File.WriteAllText(linksFile, text.Replace($"=> {link}", "=> obj_rex objects/obj_rex/obj_rex.yy"));
        var (code, output) = Links("APPLY", "SOURCE=" + Game, "LINKSFILE=" + linksFile);
        Assert.True(code == 0, output);
        Assert.Equal("objects/obj_rex/obj_rex.yy", ParentLinkPath());
    }

    /// <summary>
    /// In both cases com.dinos-1.1.0 is installed beside 1.0.0. The missing 2.0 still has its link
    /// rewritten and counted, and only the exit code of 1 reports the failure.
    /// </summary>
    [Theory]
    [InlineData("1.1.0", 0, "@com.dinos-1.1.0/objects/obj_rex/obj_rex.yy")]
    [InlineData("2.0", 1, "@com.dinos-2.0/objects/obj_rex/obj_rex.yy")]
    public void Change_moves_the_links_to_another_version_and_fails_when_it_is_not_installed(string _new, int _code, string _path)
    {
        MakeLibrary("com.dinos-1.1.0", "1.1.0");
        var (code, output) = Links("CHANGE", "PROJECT=" + Game, "OLD=com.dinos", "NEW=" + _new);
        Assert.True(code == _code, output);
        // The count line is printed whether or not the new version is installed.
        Assert.Contains("Changed 1 links in total", output);
        Assert.Equal(_path, ParentLinkPath());
    }

    [Fact]
    public void Null_sets_a_link_into_a_missing_library_to_null_and_saves()
    {
        // Removing the library folder makes the link broken. NULL reports it and saves obj_player
        // with a JSON null parent.
        Directory.Delete(Path.Combine(Central, Lib), true);
        var (code, output) = Links("NULL", "SOURCE=" + Game);
        Assert.True(code == 0, output);
        Assert.Contains($"Found 1 broken links.", output);
        Assert.Equal(JTokenType.Null, JObject.Parse(File.ReadAllText(PlayerYy))["parentObjectId"].Type);
    }

    /// <summary>
    /// Without PACKAGETOOL the missing library is listed and the code is 1. With a PackageTool path
    /// that does not exist, the output names the package call and the code is 2.
    /// </summary>
    [Theory]
    [InlineData(false, 1, "Specify path to PackageTool to automatically download and install these.\ncom.dinos-1.0.0")]
    [InlineData(true, 2, "EXEC PACKAGE TOOL: find package=\"com.dinos-1.0.0\"")]
    public void Restore_lists_a_missing_library_or_hands_it_to_the_PackageTool(bool _tool, int _code, string _expected)
    {
        Directory.Delete(Path.Combine(Central, Lib), true);
        var args = new List<string> { "PREFABS", "RESTORE", "SOURCE=" + Game, "PREFABSFOLDER=" + Central };
        if (_tool) args.Add("PACKAGETOOL=" + Path.Combine(Dir, "no-such-packagetool"));
        var (code, output) = Tool.Run(args.ToArray());
        Assert.True(code == _code, output);
        Assert.Contains(_expected, output.Replace("\r", ""));
    }

    [Fact]
    public void Restore_hands_the_gmpm_path_to_the_PackageTool_as_one_argument()
    {
        Directory.Delete(Path.Combine(Central, Lib), true);
        // The fake PackageTool is a shell script that writes each argument it receives on its own
        // line. A GMPM path containing a space must therefore arrive whole as the line
        // "gmpm_dll=<path>".
        string tool = Path.Combine(Dir, "packagetool.sh"), gmpm = Path.Combine(Dir, "my gmpm.dll");
        File.WriteAllText(tool, $"#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > '{Path.Combine(Dir, "args.txt")}'\n");
        // File.SetUnixFileMode throws on Windows, so this test runs only on a Unix host.
        File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The exit code is not checked; only the arguments the script recorded matter.
        Tool.Run("PREFABS", "RESTORE", "SOURCE=" + Game, "PREFABSFOLDER=" + Central, "PACKAGETOOL=" + tool, "GMPM=" + gmpm);
        Assert.Contains("gmpm_dll=" + gmpm, File.ReadAllLines(Path.Combine(Dir, "args.txt")));
    }
}
