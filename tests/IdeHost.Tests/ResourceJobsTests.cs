/*
 * Builds a small project on disk for each test, opens it in the shared started IDE, and checks the
 * background jobs the IDE runs on its resources. These are sound conversion into the cache,
 * texture and audio group editing, tileset texture building and rebuilding, saves held back by a
 * job, and an external image editor. The frame image and tileset texture paths follow m_project,
 * which OpenNewProject sets. WaitFor lets the IDE run between checks because the jobs finish in
 * the background, and each test starts by closing whatever an earlier one left open.
 */
using System.Text.Json.Nodes;
using SolbeTec;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using ToolRunner = SolbeTec.Resources.ProjectTool;

namespace IdeHost.Tests;

/// <summary>
/// The jobs on a project's resources, driven through the started IDE with the user's part typed, on a project made
/// here: a sound (a 2 s WAV), a sprite of three 16x16 tiles (red, green, blue) and a tileset made from it.
/// </summary>
[Collection("started IDE")]
public class ResourceJobsTests(StartedIde ide)
{
    /// <summary>
    /// The name of the sprite's only frame; it is both the frame's name in the sprite file and the
    /// name of its PNG, so the two must match.
    /// </summary>
    private const string Frame = "f0000000-0000-0000-0000-000000000001";

    /// <summary>
    /// Path of the project file opened last; the folder properties derive from it and only have
    /// meaning after OpenNewProject.
    /// </summary>
    private string m_project = "";
    private string Folder => Path.GetDirectoryName(m_project)!;
    private string FrameImage => Path.Combine(Folder, "sprites", "spr_tiles", Frame + ".png");
    private string TilesetTexture => Path.Combine(Folder, "tilesets", "ts_ground", "output_tileset.png");

    private void OpenNewProject()
    {
        CloseAll();
        // A six character slice of a new GUID gives each test its own project folder under the
        // IDE's user folder.
        m_project = Path.Combine(ide.UserFolder, "Projects", "Res" + Guid.NewGuid().ToString("N")[..6], "Res.yyp");
        // The project tool makes an empty project, and exit code 0 is required before the project
        // is edited.
        Assert.Equal(0, ToolRunner.Run($"PROJECT NEW NAME=Res DESTINATION=\"{m_project}\"", null));
        // The three resources are added by replacing the empty resources array as text, so this
        // depends on the new project file holding that exact text; otherwise nothing is replaced
        // and no resource is listed.
        File.WriteAllText(m_project, File.ReadAllText(m_project).Replace("\"resources\": [],", """
            "resources": [
              {"id":{"name":"snd_boom","path":"sounds/snd_boom/snd_boom.yy",},},
              {"id":{"name":"spr_tiles","path":"sprites/spr_tiles/spr_tiles.yy",},},
              {"id":{"name":"ts_ground","path":"tilesets/ts_ground/ts_ground.yy",},},
            ],
            """));
        // Shared pieces of the resource files: each names the project as its parent, and the
        // sprite and tileset use the Default texture group.
        const string parent = "\"parent\":{\"name\":\"Res\",\"path\":\"Res.yyp\",}";
        const string textureGroup = "\"textureGroupId\":{\"name\":\"Default\",\"path\":\"texturegroups/Default\",}";
        Write("sounds/snd_boom/snd_boom.yy", $$"""
            {"$GMSound":"","%Name":"snd_boom","audioGroupId":{"name":"audiogroup_default","path":"audiogroups/audiogroup_default",},"bitDepth":1,"bitRate":128,"compression":1,
             "conversionMode":0,"duration":2.0,"name":"snd_boom",{{parent}},"preload":false,"resourceType":"GMSound","resourceVersion":"2.0","sampleRate":44100,
             "soundFile":"snd_boom.wav","type":1,"volume":1.0,}
            """);
        // The WAV is mono at 22050 Hz for 2 s, matching the duration in the sound's file.
        WriteWav(Path.Combine(Folder, "sounds", "snd_boom", "snd_boom.wav"), 22050, 2);
        Write("sprites/spr_tiles/spr_tiles.yy", $$"""
            {"$GMSprite":"","%Name":"spr_tiles","bboxMode":0,"bbox_bottom":15,"bbox_left":0,"bbox_right":47,"bbox_top":0,"collisionKind":1,"collisionTolerance":0,
             "frames":[{"$GMSpriteFrame":"","%Name":"{{Frame}}","name":"{{Frame}}","resourceType":"GMSpriteFrame","resourceVersion":"2.0",},],"height":16,
             "layers":[{"$GMImageLayer":"","%Name":"l1","blendMode":0,"displayName":"default","isLocked":false,"name":"l1","opacity":100.0,"resourceType":"GMImageLayer","resourceVersion":"2.0","visible":true,},],
             "name":"spr_tiles","origin":0,{{parent}},"resourceType":"GMSprite","resourceVersion":"2.0",{{textureGroup}},"type":0,"width":48,}
            """);
        // Red, green and blue tiles from left to right, matching the sprite's 48x16 size and
        // bounding box.
        WriteTiles(FrameImage, 0xFFFF0000, 0xFF00FF00, 0xFF0000FF);
        // Tiles are 16x16 with a 2 pixel border on each side, so each tile takes a 20 pixel slot
        // in the built texture.
        Write("tilesets/ts_ground/ts_ground.yy", $$"""
            {"$GMTileSet":"","%Name":"ts_ground","autoTileSets":[],"name":"ts_ground","out_columns":0,"out_tilehborder":2,"out_tilevborder":2,{{parent}},
             "resourceType":"GMTileSet","resourceVersion":"2.0","spriteId":{"name":"spr_tiles","path":"sprites/spr_tiles/spr_tiles.yy",},"spriteNoExport":true,{{textureGroup}},
             "tileAnimationFrames":[],"tileAnimationSpeed":15.0,"tileHeight":16,"tilehsep":0,"tilevsep":0,"tileWidth":16,"tilexoff":0,"tileyoff":0,"tile_count":0,}
            """);
        // Opening starts the background jobs, among them the tileset texture build.
        Assert.Contains("Opened project", ide.Run($":open \"{m_project}\""));
    }

    private void Write(string _relative, string _text)
    {
        var path = Path.Combine(Folder, _relative);
        // Creates any missing folders on the way, so a resource path can be written in one call.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, _text);
    }

    /// <summary>A mono 16-bit sine of _seconds.</summary>
    private static void WriteWav(string _path, int _rate, int _seconds)
    {
        using var w = new BinaryWriter(File.Create(_path));
        // For 22050 Hz and 2 s this gives 44100 samples, 88200 data bytes, and a RIFF size of 36 +
        // 88200 = 88236, because the header after the size field is 36 bytes.
        int samples = _rate * _seconds;
        // Header fields in order: PCM format 1, one channel, sample rate, a byte rate of rate × 2
        // because each sample is 2 bytes, block align 2 and 16 bits.
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(_rate); w.Write(_rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples * 2);
        for (int i = 0; i < samples; i++)
            w.Write((short)(12000 * Math.Sin(2 * Math.PI * 440 * i / _rate)));
    }

    /// <summary>A 48x16 image of three 16x16 tiles of the colours (0xAARRGGBB).</summary>
    private static void WriteTiles(string _path, params uint[] _colours)
    {
        var image = new ImageFile(48, 16);
        for (int y = 0; y < 16; y++)
            for (int x = 0; x < 48; x++)
                BitConverter.GetBytes(_colours[x / 16]).CopyTo(image.Pixels, (y * 48 + x) * 4);
        // The image is written to a temporary name and moved over the target, so the target goes
        // from the old image straight to the complete new one while the IDE may be watching it.
        var temp = _path + ".tmp";
        image.SavePNG(temp);
        File.Move(temp, _path, true);
    }

    private static uint Pixel(string _path, int _x, int _y)
    {
        using var file = File.OpenRead(_path);
        var image = new ImageFile(file);
        // Reads the four bytes at row y, column x back into a uint in the same byte order
        // WriteTiles used, so results compare directly with 0xAARRGGBB values.
        return BitConverter.ToUInt32(image.Pixels, (_y * image.Width + _x) * 4);
    }

    /// <summary>Lets the IDE run until the condition holds (at most 60 s).</summary>
    private void WaitFor(Func<bool> _condition)
    {
        // 300 waits of 0.2 s give the 60 s limit; the condition is checked once more for the
        // assertion, so a timeout fails there.
        for (int i = 0; i < 300 && !_condition(); i++)
            ide.Run(":wait 0.2");
        Assert.True(_condition());
    }

    private void CloseAll()
    {
        // Closes any open project without saving, then every window.
        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        while (IDE.WindowManager.Windows.Count > 0)
            ide.Run(":close");
    }

    [Fact]
    public void ASoundPlaysFromItsConversionInTheCacheWithItsWaveformAndThePurgeEmptiesIt()
    {
        OpenNewProject();
        Assert.Contains("Null Output", ide.Run("audio_device_manager_list"));

        // The instance's id is the text before the first colon of what the create command prints.
        var instance = ide.Run("audio_instance_create snd_boom false -1").Trim().Split(':')[0];
        var cache = Path.Combine(ide.UserFolder, "Cache");
        // Returns the first cached file matching the pattern in any subfolder, or an empty string
        // when there is none.
        string Cached(string _pattern) => Directory.GetFiles(cache, _pattern, SearchOption.AllDirectories).FirstOrDefault() ?? "";
        // The cache names show two channels at 44100 Hz, although the source is mono at 22050 Hz.
        WaitFor(() => Cached("snd_boom-2ch-44100hz-2q.tiff") != "");
        Assert.EndsWith(Path.Combine("Audio", "snd_boom-2ch-44100hz-2q.ogg"), Cached("snd_boom-*.ogg"));
        // The instance takes the converted file once the conversion has reported it (after its waveform is written).
        WaitFor(() => ide.Run($"audio_instance_get_duration {instance}").Trim() == "2");

        ide.Run($"audio_instance_play {instance}");
        Assert.Equal("True", ide.Run($"audio_instance_is_playing {instance}").Trim());
        ide.Run($"audio_instance_pause {instance}");
        Assert.Equal("False", ide.Run($"audio_instance_is_playing {instance}").Trim());
        ide.Run($"audio_instance_stop {instance}");

        // Purging the sound removes every cached file named after it.
        ide.Run("audio_cache_purge snd_boom");
        Assert.Equal("", Cached("snd_boom-*"));
        CloseAll();
    }

    [Fact]
    public void ATextureGroupCreatedEditedAndGivenASpriteIsSavedInTheProject()
    {
        OpenNewProject();
        ide.Run("manage_texture_groups");
        var windows = ide.Run(":windows");
        Assert.Contains("CheckBox : [x] Windows", windows);
        // The free licence: no tvOS, no Reddit.
        Assert.DoesNotContain("tvOS", windows);
        Assert.DoesNotContain("reddit", windows);

        // Adds a group, sets it to PNG with mipmaps and a 10 pixel border, picks Android in the
        // platform list and puts the sprite in it through the explorer.
        ide.Run(":click btn_addnew");
        ide.Run(":select combo_format Format_PNG");
        ide.Run(":tick chck_mipmap");
        ide.Run(":type num_border 10");
        ide.Run(":select platformList Android");
        ide.Run(":click btn_explorer");
        ide.Run(":click spr_tiles");
        // Renamed by editing the group combo: the project is saved, the group under its new name, its sprite still in it.
        Assert.Contains("Project saved", ide.Run(":type combo_currentgroup tex_ui"));

        // The project's JSON allows trailing commas.
        var project = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(m_project), @",(\s*[}\]])", "$1");
        var group = JsonNode.Parse(project)!["TextureGroups"]!.AsArray()
            .Single(g => g!["name"]!.GetValue<string>() == "tex_ui")!;
        // A ticked mipmap box is saved as -1 mips to generate.
        Assert.Equal(("png", -1, 10), (group["compressFormat"]!.GetValue<string>(), group["mipsToGenerate"]!.GetValue<int>(), group["border"]!.GetValue<int>()));
        // Both Android bits are clear in the group's targets, so picking Android in the platform
        // list turned it off for this group.
        Assert.Equal(0L, long.Parse(group["targets"]!.ToString()) & (long)(eTargetPlatforms.Android | eTargetPlatforms.AndroidYYCSelected));
        // The sprite's own file names the renamed group.
        Assert.Contains("\"name\": \"tex_ui\"", File.ReadAllText(Path.Combine(Folder, "sprites", "spr_tiles", "spr_tiles.yy")));
    }

    [Fact]
    public void AnAudioGroupGivenASoundAndRenamedStaysShownUnderItsNewNameAndTheSoundIsSavedInIt()
    {
        OpenNewProject();
        ide.Run("manage_audio_groups");
        ide.Run(":click btn_addnew");
        ide.Run(":click btn_explorer");
        ide.Run(":click snd_boom");
        // Renaming through the combo's text keeps it shown under the new name.
        ide.Run(":type combo_currentgroup ag_music");
        Assert.Contains("ComboBox combo_currentgroup: ag_music", ide.Run(":windows"));
        Assert.Contains("\"name\": \"ag_music\"", File.ReadAllText(Path.Combine(Folder, "sounds", "snd_boom", "snd_boom.yy")));
        CloseAll();
    }

    [Fact]
    public void ATilesetsTextureIsBuiltWithBordersAndRebuiltWhenItsSourceChanges()
    {
        OpenNewProject();
        WaitFor(() => File.Exists(TilesetTexture));
        // 20 pixel slots (16 and a 2 pixel border): the checkered empty tile, then the source's second and third.
        Assert.Equal((0xFF000000u, 0xFF00FF00u, 0xFF00FF00u, 0xFF0000FFu), (Pixel(TilesetTexture, 2, 2), Pixel(TilesetTexture, 20, 0), Pixel(TilesetTexture, 22, 10), Pixel(TilesetTexture, 59, 19)));

        WriteTiles(FrameImage, 0xFFFF0000, 0xFFFFFF00, 0xFF00FFFF);
        // Rewriting the frame with a yellow middle tile and a cyan last tile makes the texture
        // rebuild; once the second slot's middle is yellow, the third slot's far corner is cyan.
        WaitFor(() => Pixel(TilesetTexture, 22, 10) == 0xFFFFFF00u);
        Assert.Equal(0xFF00FFFFu, Pixel(TilesetTexture, 59, 19));
        CloseAll();
    }

    [Fact]
    public void ASaveAskedForWhileABackgroundJobWritesTheProjectWaitsForIt()
    {
        OpenNewProject();
        // The tileset's texture, built in the background at the open, holds the save back while it is made.
        WaitFor(() => File.Exists(TilesetTexture));
        ide.Run(":wait 0.5");
        // save_blocked holds saving back in the way a background job writing the project would.
        ide.Run("save_blocked");
        // Closing with yes asks for a save, which waits: nothing is saved and the project stays
        // open.
        var asked = ide.Run("close_project_ss") + ide.Run(":answer yes");
        Assert.Contains("Saving waits", asked);
        Assert.DoesNotContain("Project saved", asked);
        Assert.NotNull(ProjectManager.Current);

        // Unblocking lets the waiting save run, and the close that asked for it then completes.
        var done = ide.Run("save_unblocked");
        Assert.Contains("Project saved", done);
        Assert.Contains("Closed project", done);
    }

    [Fact]
    public void TheExternalEditorSetInThePreferencesEditsTheSpritesImageAndTheIDEPicksTheChangeUp()
    {
        OpenNewProject();
        WaitFor(() => File.Exists(TilesetTexture));
        // The editor: a script that writes the file it is given (the green tile becomes yellow).
        var editor = Path.Combine(ide.UserFolder, "editor.sh");
        var edited = Path.Combine(Folder, "edited.png");
        WriteTiles(edited, 0xFFFF0000, 0xFFFFFF00, 0xFF0000FF);
        // The script writes the path it is given to a log file beside itself, then copies the
        // edited image over that path.
        File.WriteAllText(editor, $"#!/bin/sh\necho \"$1\" > \"{editor}.log\"\ncp \"{edited}\" \"$1\"\n");
        // Making the script executable uses Unix file modes, so this test can only run on a
        // Unix-like system.
        File.SetUnixFileMode(editor, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        PreferencesManager.Set("machine.General Settings.Paths.External Editors.Bitmap_Editor", editor);

        ide.Run("open_external_editor @spr_tiles");
        // A warning is shown before the editor starts, and ok lets it run.
        Assert.Contains("ExternalEditor_Bitmap_Warning", ide.Run(":windows"));
        ide.Run(":answer ok");
        WaitFor(() => File.Exists(editor + ".log"));
        // The editor was given the frame's PNG path.
        Assert.Equal(FrameImage, File.ReadAllText(editor + ".log").Trim());
        // The IDE picks up the edited frame and rebuilds the tileset, whose second slot turns
        // yellow.
        WaitFor(() => Pixel(TilesetTexture, 22, 10) == 0xFFFFFF00u);
        // The preference is cleared so that later tests in the shared IDE run with no external
        // editor.
        PreferencesManager.Set("machine.General Settings.Paths.External Editors.Bitmap_Editor", "");
        CloseAll();
    }
}
