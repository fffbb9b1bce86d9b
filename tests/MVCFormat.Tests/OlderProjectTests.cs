/*
 * Runs the project tool's PROJECT SAVE job on older projects (a 2.2 .yyp and a GMX project)
 * written into a temporary directory, then reads the JSON and code files it produces to check the
 * current-format result. The other tests call single pieces directly: the older-string rewriter,
 * the offset-keeping script rewriter, colour track evaluation, and the id a path layer or sprite
 * graphic keeps when it is given a new object. xUnit makes a new instance for each test, so each
 * test gets its own directory from the field initialiser and deletes it in Dispose. The assembly
 * attribute makes all tests in this assembly run one at a time.
 */
using SolbeTec.GMX;
using SolbeTec.GMLParserLibrary;
using SolbeTec.Core.Utils;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MVCFormat.Tests;

public class OlderProjectTests : IDisposable
{
    /// <summary>
    /// Created once per test instance, and so once per test; every source, output and conversion
    /// folder below lives under it.
    /// </summary>
    readonly string m_dir = OlderProjects.NewDir();

    public void Dispose()
    {
        // Only an IOException during the recursive delete is ignored, so a file still held open
        // does not fail an otherwise passing test; other exceptions still surface.
        try { Directory.Delete(m_dir, true); } catch (IOException) { }
    }

    [Fact]
    public void Project22_SavedInTheCurrentFormat()
    {
        // Write22 returns the path of the .yyp it wrote under src; the converted project goes to a
        // sibling out folder so the two never mix.
        string yyp = OlderProjects.Write22(Path.Combine(m_dir, "src"));
        string outDir = Path.Combine(m_dir, "out");

        // Tool returns the exit code and the captured text, and that text is passed as the
        // assertion message so a failure shows the tool's own log.
        var (code, output) = OlderProjects.Tool("PROJECT", "SAVE", "SOURCE=" + yyp, "DESTINATION=" + Path.Combine(outDir, "p22.yyp"));

        Assert.True(code == 0, output);
        var project = OlderProjects.Json(outDir, "p22.yyp");
        // Names are sorted before comparing, so the order of the resources array in the saved file
        // does not matter.
        Assert.Equal(new[] { "obj_player", "obj_wall", "scr_hello" }, project["resources"]!.Select(r => (string)r["id"]!["name"]!).OrderBy(n => n));
        Assert.Equal("ResourceTree_Scripts", (string)OlderProjects.Json(outDir, "scripts/scr_hello/scr_hello.yy")["parent"]!["name"]!);
        // An old script becomes a function taking as many arguments as it reads (argument0 .. argument[2]).
        Assert.StartsWith("function scr_hello(argument0, argument1, argument2) {", File.ReadAllText(Path.Combine(outDir, "scripts/scr_hello/scr_hello.gml")));

        var player = OlderProjects.Json(outDir, "objects/obj_player/obj_player.yy");
        Assert.True((bool)player["persistent"]!);
        Assert.Equal("obj_wall", (string)player["parentObjectId"]!["name"]!);
        // Picks the one event entry with eventType 4, the entry carrying collisionObjectId; Single
        // fails if there are none or several.
        Assert.Equal("obj_wall", (string)player["eventList"]!.Single(e => (int)e["eventType"]! == 4)["collisionObjectId"]!["name"]!);
        // Compared exactly, including the trailing newline, so any change to how code files are
        // written shows up here.
        Assert.Equal("hp = 3;\n", File.ReadAllText(Path.Combine(outDir, "objects/obj_player/Create_0.gml")));
        // A collision event's code file, named after the event's id in 2.2, is named after the object it collides with.
        Assert.Equal("hp -= 1;\n", File.ReadAllText(Path.Combine(outDir, "objects/obj_player/Collision_obj_wall.gml")));
    }

    [Fact]
    public void GmxProject_SavedInTheCurrentFormat()
    {
        string gmx = OlderProjects.WriteGmx(Path.Combine(m_dir, "src"));
        string outDir = Path.Combine(m_dir, "out");

        var (code, output) = OlderProjects.Tool("PROJECT", "SAVE", "SOURCE=" + gmx, "DESTINATION=" + Path.Combine(outDir, "g1.yyp"));

        Assert.True(code == 0, output);
        // Older strings have no escapes and may be single-quoted.
        Assert.Contains("var s = \"it\" + \"C:\\\\dir\\\\\" + \"x\";", File.ReadAllText(Path.Combine(outDir, "scripts/scr_a/scr_a.gml")));
        Assert.Contains("function legacy_fn(argument0) {", File.ReadAllText(Path.Combine(outDir, "scripts/legacy_fn/legacy_fn.gml")));
        // No scripts/unused_fn folder is expected in the output, though WriteGmx's project has
        // such a script.
        Assert.False(Directory.Exists(Path.Combine(outDir, "scripts/unused_fn")));
        var obj = OlderProjects.Json(outDir, "objects/obj_a/obj_a.yy");
        Assert.Equal("spr_a", (string)obj["spriteId"]!["name"]!);
        Assert.True((bool)obj["persistent"]!);
        Assert.Equal("hp = 3;", File.ReadAllText(Path.Combine(outDir, "objects/obj_a/Create_0.gml")).Trim());
        Assert.Equal(16, (int)OlderProjects.Json(outDir, "sprites/spr_a/spr_a.yy")["width"]!);
        // At least one image file must be written for the sprite; the count and names are not
        // checked.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(outDir, "sprites/spr_a"), "*.png"));
        var room = OlderProjects.Json(outDir, "rooms/room0/room0.yy");
        Assert.Equal(640, (int)room["roomSettings"]!["Width"]!);
        // Flattens the instances of every layer; Single makes the test also require that the room
        // holds exactly one instance.
        Assert.Equal("obj_a", (string)room["layers"]!.SelectMany(l => l["instances"]!).Single()["objectId"]!["name"]!);
        Assert.Equal("RoomCreationCode.gml", (string)room["creationCodeFile"]!);
        Assert.Equal("global.level = 1;", File.ReadAllText(Path.Combine(outDir, "rooms/room0/RoomCreationCode.gml")).Trim());
    }

    [Fact]
    public void GmxActions_AScriptCallInABlock_KeepsTheActionAfterIt()
    {
        string gmx = OlderProjects.WriteGmx(Path.Combine(m_dir, "src"));
        // Builds the XML of one GMX action from its kind, execution type, function name and one
        // string argument; a null _arg gives an empty arguments element.
        string Action(int _kind, int _exe, string _fn, string _arg) => $"<action><libid>1</libid><id>603</id><kind>{_kind}</kind><userelative>0</userelative><isquestion>0</isquestion>" +
            $"<useapplyto>-1</useapplyto><exetype>{_exe}</exetype><functionname>{_fn}</functionname><codestring></codestring><whoName>self</whoName><relative>0</relative><isnot>0</isnot>" +
            $"<arguments>{(_arg == null ? "" : $"<argument><kind>1</kind><string>{_arg}</string></argument>")}</arguments></action>";
        // Gives obj_a a Create event (eventtype 0, enumb 0) of four actions: the second passes
        // scr_a to script_execute, and the third holds the code that must still reach Create_0.gml
        // after the script call.
        OlderProjects.Write(Path.Combine(m_dir, "src"), ("objects/obj_a.object.gmx", "<object><spriteName>spr_a</spriteName><solid>0</solid><visible>-1</visible><depth>0</depth><persistent>-1</persistent>" +
            "<parentName>&lt;undefined&gt;</parentName><maskName>&lt;undefined&gt;</maskName><events><event eventtype=\"0\" enumb=\"0\">" +
            Action(1, 0, "", null) + Action(0, 1, "script_execute", "scr_a") + Action(7, 2, "", "hp = 3;") + Action(2, 0, "", null) + "</event></events></object>"));
        string outDir = Path.Combine(m_dir, "out");

        var (code, output) = OlderProjects.Tool("PROJECT", "SAVE", "SOURCE=" + gmx, "DESTINATION=" + Path.Combine(outDir, "g1.yyp"));

        Assert.True(code == 0, output);
        string create = File.ReadAllText(Path.Combine(outDir, "objects/obj_a/Create_0.gml"));
        Assert.Contains("scr_a", create);
        Assert.Contains("hp = 3;", create);
    }

    [Fact]
    public void GmxProject_IsConvertedUnderConvRoot_AFolderNamedMvcBesideItIsKept()
    {
        string gmx = OlderProjects.WriteGmx(Path.Combine(m_dir, "src"));
        // A user file in a folder named mvc beside the source project, which the conversion must
        // leave as it is.
        OlderProjects.Write(m_dir, ("src/mvc/mine.txt", "the user's own"));
        string conv = Path.Combine(m_dir, "conv");

        var (code, output) = OlderProjects.Tool("PROJECT", "SAVE", "SOURCE=" + gmx, "DESTINATION=" + Path.Combine(m_dir, "out", "g1.yyp"), "CONVROOT=" + conv, "CLEANUP=FALSE");

        Assert.True(code == 0, output);
        // The mvc folder beside the source must still hold exactly the user's one file and nothing
        // the conversion wrote.
        Assert.Equal(new[] { "mine.txt" }, Directory.GetFileSystemEntries(Path.Combine(m_dir, "src", "mvc")).Select(Path.GetFileName));
        string srcDir = Path.Combine(m_dir, "src");
        // The conversion tree is expected under CONVROOT at the source's path minus its root: for
        // /tmp/x/src the root "/" is cut off, giving conv/tmp/x/src/mvc; for C:\t\src,
        // conv\t\src\mvc.
        Assert.True(Directory.Exists(Path.Combine(conv, srcDir.Substring(Path.GetPathRoot(srcDir)!.Length), "mvc")));
    }

    /// <summary>
    /// Each row gives a file name, text that cannot be parsed (JSON cut off inside the resources
    /// array, XML whose root element is never closed) and the error text the tool must report.
    /// </summary>
    [Theory]
    [InlineData("bad.yyp", "{ \"modelName\": \"GMProject\", \"resources\": [ {\"Key\": ", "Could not open project")]
    [InlineData("bad.project.gmx", "<assets>\n<scripts name=\"scripts\"><script>scripts\\a.gml</script></scripts>\n", "Failed to open GMX project - invalid XML")]
    public void MalformedProject_IsRefusedWithTheError(string _file, string _text, string _reported)
    {
        OlderProjects.Write(m_dir, (_file, _text));

        var (code, output) = OlderProjects.Tool("PROJECT", "SAVE", "SOURCE=" + Path.Combine(m_dir, _file), "DESTINATION=" + Path.Combine(m_dir, "out", "x.yyp"));

        // A refused project must end the run with exit code 1, not only print an error.
        Assert.Equal(1, code);
        Assert.Contains(_reported, output);
        Assert.False(File.Exists(Path.Combine(m_dir, "out", "x.yyp")));
        // Nothing is written beside the broken file either.
        Assert.Equal(new[] { _file }, Directory.GetFileSystemEntries(m_dir).Select(Path.GetFileName));
    }

    /// <summary>
    /// Rows show each rewrite: single quotes become double quotes, backslashes are doubled because
    /// older strings had no escapes, a double quote inside a single-quoted string gets escaped,
    /// quotes inside a comment are left alone, and a raw newline becomes \n.
    /// </summary>
    [Theory]
    [InlineData("s = 'a' + \"b\";", "s = \"a\" + \"b\";")]
    [InlineData("p = \"C:\\x\\\" + s;", "p = \"C:\\\\x\\\\\" + s;")]
    [InlineData("m = 'say \"hi\"'; // 'not a string'", "m = \"say \\\"hi\\\"\"; // 'not a string'")]
    [InlineData("t = \"two\nlines\";", "t = \"two\\nlines\";")]
    public void OlderStrings_AreRewrittenForTheCurrentLanguage(string _older, string _current)
    {
        // Rewrites one source text under the name "test"; the result must match the
        // current-language text exactly.
        Assert.Equal(_current, GMXFile.GML1XReparse(_older, "test", false, false));
    }

    [Fact]
    public void ScriptFileRewriter_EditsFollowTheOffsetMap()
    {
        //                                 0123456789012345
        var rewriter = new ScriptFileRewriter("a = 'x' + 'yy';");
        // Every offset passed here is in the original text, even after earlier edits changed the
        // length: 10 is still the first quote of 'yy', and 14 the original semicolon.
        rewriter.Replace(4, 3, "\"x1\"");      // one longer: later originals move right
        rewriter.Replace(10, 4, "\"yy\"");
        rewriter.Insert(0, "var ");
        rewriter.Remove(14, 1);
        rewriter.Replace(15, 0, ";\n");        // at the end of the text: appended

        Assert.Equal("var a = \"x1\" + \"yy\";\n", rewriter.ToString());
        // Reads also use the original text: original index 8 is '+' (in the edited text it is a
        // quote), and the range 0..3 gives "a =" without the inserted "var ".
        Assert.Equal('+', rewriter.GetCharAt(8));
        Assert.Equal("a =", rewriter.SubString(new GMLLexer.RangeInfo { start_index = 0, end_index = 3 }));
    }

    [Fact]
    public void ColourTrack_AKeyWithoutTheChannel_IsPassedOver()
    {
        // Builds a keyframe at _key that holds a colour in just the one channel given.
        static Keyframe<ColorKeyframe> Key(float _key, int _channel, string _colour) =>
            new Keyframe<ColorKeyframe> { Key = _key, Channels = new ChannelValueCollection<ColorKeyframe> { [_channel] = new ColorKeyframe(new Colour(_colour)) } };
        // With no interpolation, the value between keys is the earlier key's colour and is never
        // blended.
        var track = new GMColorTrack_Model { interpolation = eInterpolationMode.None };
        // Keys at 0, 10 and 20; the middle one sets channel 1, the others channel 0.
        track.keyframes.Keyframes.AddRange(new[] { Key(0, 0, "#ff0000ff"), Key(10, 1, "#00ff00ff"), Key(20, 0, "#0000ffff") });

        // At 15 the last key holding channel 0 is the one at 0; the key at 10 only holds channel 1.
        var value = Task.Run(() => track.interpolateKeys(0, 15, 30, null, false));

        // The evaluation runs on another task with a ten-second limit, so an evaluation that never
        // returns fails the test instead of hanging the run.
        Assert.True(value.Wait(10_000), "the evaluation did not finish");
        Assert.Equal(new Colour("#ff0000ff"), value.Result);
    }

    [Fact]
    public void PathLayer_ANewPath_IsTheOneItsIdNames()
    {
        var oldPath = new GMPath_Model(Guid.NewGuid(), null);
        var newPath = new GMPath_Model(Guid.NewGuid(), null);
        var layer = new GMRPathLayer_Model(null).controller;
        layer.pathId = oldPath.id;      // as loaded

        // Setting the layer's Path controller must replace the loaded pathId, not only the object
        // reference.
        layer.Path = newPath.controller;

        // The id is what the room keeps and what Finalise and the conversion look the path up by.
        Assert.Equal(newPath.id, layer.pathId);
    }

    [Fact]
    public void SpriteGraphic_ANewSprite_IsTheOneItsIdNames()
    {
        var oldSprite = new GMSprite_Model(Guid.NewGuid(), null);
        var newSprite = new GMSprite_Model(Guid.NewGuid(), null);
        var graphic = new GMRSpriteGraphic_Model(null).controller;
        graphic.spriteId = oldSprite.id;      // as loaded

        // Assigning the view must carry the new sprite's id into spriteId as well.
        graphic.sprView = newSprite.view;

        // The id is what the room saves and what Finalise looks the sprite up by.
        Assert.Equal(newSprite.id, graphic.spriteId);
    }
}
