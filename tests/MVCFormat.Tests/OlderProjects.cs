/*
 * Writes the small older-format projects the conversion tests load, runs the project tool in a
 * child process, and parses the JSON files it saves. Write is the primitive the other writers
 * share: it creates missing folders and overwrites existing files, so a test can replace one file
 * of a project written by Write22 or WriteGmx. Write22 ties its JSON files together with ids from
 * Key. WriteGmx names its assets by path and also rebuilds the compatibility archive next to the
 * test binaries. Tool hands back the exit code with the console text for assertions.
 */
using System.Text;
using Newtonsoft.Json.Linq;


namespace MVCFormat.Tests;

/// <summary>Writes the tiny older projects the tests load, and runs the loads the way the tool does.</summary>
static class OlderProjects
{
    public static string NewDir()
    {
        // The "N" format gives 32 hex digits with no hyphens, so every call yields a new folder
        // under the temp path; the caller deletes it.
        string dir = Path.Combine(Path.GetTempPath(), "mvcfmt_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Paths are relative to _root and may use '/' and nested folders. A later pair for the same
    /// path overwrites an earlier one.
    /// </summary>
    public static void Write(string _root, params (string path, string text)[] _files)
    {
        foreach (var (path, text) in _files)
        {
            string full = Path.Combine(_root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, text);
        }
    }

    /// <summary>
    /// Pads the number to eight digits in the first group; e.g. Key(21) gives
    /// 00000021-0000-4000-8000-000000000000. The same number always gives the same id, so files can
    /// refer to each other by it. Numbers above 99999999 would give a longer first group.
    /// </summary>
    static string Key(int _n) => $"{_n:D8}-0000-4000-8000-000000000000";

    /// <summary>A 2.2 project: scripts/scr_hello, objects obj_wall and obj_player (child of obj_wall, with a Create and a collision-with-obj_wall event), in folder views.</summary>
    public static string Write22(string _dir)
    {
        // The entry's Key is the resource's own id, and its Value id is the number plus 100; e.g.
        // Res(1, ...) pairs Key(1) with Key(101). Doubled braces are literal braces inside the
        // interpolated string.
        string Res(int _key, string _path, string _type) => $"{{\"Key\":\"{Key(_key)}\",\"Value\":{{\"id\":\"{Key(_key + 100)}\",\"resourcePath\":\"{_path}\",\"resourceType\":\"{_type}\"}}}}";
        // Children are listed by key, and only the folder with filter "root" is marked as the
        // default view.
        string Folder(int _key, string _filter, string _name, params int[] _children) =>
            $"{{\"id\":\"{Key(_key)}\",\"modelName\":\"GMFolder\",\"mvc\":\"1.1\",\"name\":\"{Key(_key)}\",\"children\":[{string.Join(",", _children.Select(c => $"\"{Key(c)}\""))}],\"filterType\":\"{_filter}\",\"folderName\":\"{_name}\",\"isDefaultView\":{(_filter == "root" ? "true" : "false")},\"localisedFolderName\":\"\"}}";
        // A _collision of 0 writes the empty GUID, meaning no collision object; otherwise it is
        // the key of the object collided with.
        string Event(int _key, int _owner, int _type, int _collision) =>
            $"{{\"id\":\"{Key(_key)}\",\"modelName\":\"GMEvent\",\"mvc\":\"1.0\",\"IsDnD\":false,\"collisionObjectId\":\"{(_collision == 0 ? Guid.Empty.ToString() : Key(_collision))}\",\"enumb\":0,\"eventtype\":{_type},\"m_owner\":\"{Key(_owner)}\"}}";
        // A _parent of 0 writes the empty GUID for no parent; sprite and mask are always the empty
        // GUID.
        string Obj(int _key, string _name, int _parent, bool _persistent, params string[] _events) =>
            $"{{\"id\":\"{Key(_key)}\",\"modelName\":\"GMObject\",\"mvc\":\"1.0\",\"name\":\"{_name}\",\"eventList\":[{string.Join(",", _events)}],\"maskSpriteId\":\"{Guid.Empty}\",\"parentObjectId\":\"{(_parent == 0 ? Guid.Empty.ToString() : Key(_parent))}\",\"persistent\":{(_persistent ? "true" : "false")},\"physicsShape\":1,\"solid\":true,\"spriteId\":\"{Guid.Empty}\",\"visible\":true}}";

        // The project lists three resources and three views: view 10 is the root holding views 11
        // (scripts, with scr_hello) and 12 (objects). Each "\\\\" in the C# source becomes an
        // escaped backslash in the JSON path. scr_hello reads argument0 and argument[2].
        // obj_player's collision code file is named after its event's key, 21.
        Write(_dir,
            ("p22.yyp", $"{{\"id\":\"{Key(90)}\",\"modelName\":\"GMProject\",\"mvc\":\"1.0\",\"IsDnDProject\":false,\"configs\":[],\"option_ecma\":false," +
                $"\"parentProject\":{{\"id\":\"{Key(91)}\",\"modelName\":\"GMProjectParent\",\"mvc\":\"1.0\",\"alteredResources\":[],\"hiddenResources\":[],\"projectPath\":\"${{base_project}}\"}}," +
                $"\"resources\":[{Res(1, "scripts\\\\scr_hello\\\\scr_hello.yy", "GMScript")},{Res(2, "objects\\\\obj_wall\\\\obj_wall.yy", "GMObject")},{Res(3, "objects\\\\obj_player\\\\obj_player.yy", "GMObject")}," +
                $"{Res(10, $"views\\\\{Key(10)}.yy", "GMFolder")},{Res(11, $"views\\\\{Key(11)}.yy", "GMFolder")},{Res(12, $"views\\\\{Key(12)}.yy", "GMFolder")}],\"script_order\":[\"{Key(1)}\"],\"tutorial\":\"\"}}"),
            ($"views/{Key(10)}.yy", Folder(10, "root", "Default", 11, 12)),
            ($"views/{Key(11)}.yy", Folder(11, "GMScript", "scripts", 1)),
            ($"views/{Key(12)}.yy", Folder(12, "GMObject", "objects", 2, 3)),
            ("scripts/scr_hello/scr_hello.yy", $"{{\"id\":\"{Key(1)}\",\"modelName\":\"GMScript\",\"mvc\":\"1.0\",\"name\":\"scr_hello\",\"IsCompatibility\":false,\"IsDnD\":false}}"),
            ("scripts/scr_hello/scr_hello.gml", "show_debug_message(argument0);\nreturn argument[2];\n"),
            ("objects/obj_wall/obj_wall.yy", Obj(2, "obj_wall", 0, false)),
            ("objects/obj_player/obj_player.yy", Obj(3, "obj_player", 2, true, Event(20, 3, 0, 0), Event(21, 3, 4, 2))),
            ("objects/obj_player/Create_0.gml", "hp = 3;\n"),
            ($"objects/obj_player/Collision_{Key(21)}.gml", "hp -= 1;\n"));
        return Path.Combine(_dir, "p22.yyp");
    }

    /// <summary>A 1.x project: a script, a sprite with one frame, an object (that sprite, a code action in Create) and a room with creation code and one instance of it.</summary>
    public static string WriteGmx(string _dir)
    {
        // Asset lists use backslash paths; sprites, objects and rooms are named without extension,
        // while the script includes .gml. scr_a's text is var s = 'it' + "C:\dir\" + 'x'; where
        // the backslashes are not escapes. It calls legacy_fn, which no project asset defines.
        Write(_dir,
            ("g1.project.gmx", "<assets>\n<sprites name=\"sprites\"><sprite>sprites\\spr_a</sprite></sprites>\n<objects name=\"objects\"><object>objects\\obj_a</object></objects>\n" +
                "<rooms name=\"rooms\"><room>rooms\\room0</room></rooms>\n<scripts name=\"scripts\"><script>scripts\\scr_a.gml</script></scripts>\n</assets>\n"),
            ("scripts/scr_a.gml", "var s = 'it' + \"C:\\dir\\\" + 'x';\nreturn legacy_fn(s);\n"),
            ("objects/obj_a.object.gmx", "<object><spriteName>spr_a</spriteName><solid>0</solid><visible>-1</visible><depth>0</depth><persistent>-1</persistent>" +
                "<parentName>&lt;undefined&gt;</parentName><maskName>&lt;undefined&gt;</maskName><events><event eventtype=\"0\" enumb=\"0\"><action><libid>1</libid><id>603</id><kind>7</kind>" +
                "<userelative>0</userelative><isquestion>0</isquestion><useapplyto>-1</useapplyto><exetype>2</exetype><functionname></functionname><codestring></codestring>" +
                "<whoName>self</whoName><relative>0</relative><isnot>0</isnot><arguments><argument><kind>1</kind><string>hp = 3;</string></argument></arguments></action></event></events></object>"),
            ("sprites/spr_a.sprite.gmx", "<sprite><type>0</type><xorig>8</xorig><yorigin>8</yorigin><colkind>1</colkind><width>16</width><height>16</height>" +
                "<bbox_left>0</bbox_left><bbox_right>15</bbox_right><bbox_top>0</bbox_top><bbox_bottom>15</bbox_bottom><frames><frame index=\"0\">images\\spr_a_0.png</frame></frames></sprite>"),
            ("rooms/room0.room.gmx", "<room><width>640</width><height>480</height><speed>30</speed><persistent>0</persistent><code>global.level = 1;</code>" +
                "<instances><instance objName=\"obj_a\" x=\"64\" y=\"32\" name=\"inst_1A2B3C4D\" locked=\"0\" code=\"\" scaleX=\"1\" scaleY=\"1\" colour=\"4294967295\" rotation=\"0\"/></instances></room>"));
        // legacy_fn and unused_fn go into separate subfolders of compat, which becomes the
        // compatibility archive below.
        Write(_dir, ("sprites/images/spr_a_0.png", "png"), ("compat/legacy/legacy_fn.gml", "return argument0;\n"), ("compat/other/unused_fn.gml", "return 0;\n"));
        // The compatibility library is a zip of older scripts: those the project names are added to it.
        string library = Path.Combine(AppContext.BaseDirectory, "Formats", "225", "compatibility");
        // File.Delete does nothing when the file is missing, and CreateFromDirectory throws if the
        // archive already exists, so an earlier test's archive is removed first.
        File.Delete(library);
        // Entries are stored relative to compat, such as legacy/legacy_fn.gml, without the compat
        // folder itself.
        System.IO.Compression.ZipFile.CreateFromDirectory(Path.Combine(_dir, "compat"), library);
        return Path.Combine(_dir, "g1.project.gmx");
    }

    /// <summary>Runs ProjectTool from its start (Program.Main) in a process of its own.</summary>
    public static (int code, string output) Tool(params string[] _args)
    {
        // DOTNET_HOST_PATH names the dotnet host when it is set; otherwise "dotnet" is looked up
        // on the PATH.
        var psi = new System.Diagnostics.ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProjectTool.dll"));
        // ArgumentList passes each argument whole, so a path with spaces reaches the tool as one
        // argument.
        foreach (string a in _args) psi.ArgumentList.Add(a);
        using var p = System.Diagnostics.Process.Start(psi)!;
        // Closing stdin at once means a command that reads input sees its end instead of waiting.
        p.StandardInput.Close();
        // stderr is drained on another task while stdout is read to the end, so neither pipe can
        // fill up and block the tool while the other is read.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(120_000), "ProjectTool did not finish: " + output);
        // stdout comes first and stderr after it, not interleaved in the order they were written.
        return (p.ExitCode, output + err.Result);
    }

    /// <summary>A file of the converted project (current format: JSON with trailing commas).</summary>
    public static JObject Json(string _root, string _path) => JObject.Parse(File.ReadAllText(Path.Combine(_root, _path)));
}
