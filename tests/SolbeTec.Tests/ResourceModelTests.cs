/*
 * Builds a small project in process through the resource model, saves it with FullSave and reloads
 * it with ProjectInfo.LoadProject. Both calls report through callbacks, so the helpers spin until
 * a callback sets a flag, for up to 60 seconds. The constructor installs the default file and
 * message functions, finds all resource types and sets the licence modules before any project is
 * made. Every loaded project goes into m_loaded, so Dispose closes each one before deleting the
 * folder. Tests check the JSON on disk, the load error lists, renames and links, undo, configs,
 * and saves made to fail by swapping FileIO.onWriteTextFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolbeTec.Tests;

/// <summary>
/// The resource model's jobs, through its own code: a project made, filled, saved as .yyp/.yy JSON
/// by the model's serialisers and loaded back; load errors; name rules, links and undo.
/// </summary>
public class ResourceModelTests : IDisposable
{
    /// <summary>
    /// Only a path here; the constructor creates the folder.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "solbetec_" + Guid.NewGuid().ToString("N"));
    private readonly System.Collections.Generic.List<GMProject> m_loaded = new();
    private string Yyp => Path.Combine(m_dir, "Demo.yyp");

    public ResourceModelTests()
    {
        FileIO.SetDefaultFileFunctions();
        MessageIO.SetDefaultMessageFunctions();
        ResourceInfo.FindAllResources();
        GMProject.LicenseModules = new AllOptionsList();
        Directory.CreateDirectory(m_dir);
    }

    public void Dispose()
    {
        foreach (var p in m_loaded) ProjectInfo.CloseProject(p);
        Directory.Delete(m_dir, true);
    }

    /// <summary>A new project with a folder holding a script, a sprite, an object using it and a room, saved.</summary>
    private void CreateAndSaveProject()
    {
        var proj = new GMProject { name = "Demo" };
        ProjectInfo.AddProject(proj);
        ProjectInfo.AddProjectPath(proj, Yyp);
        var folder = new GMFolder { name = "Scripts" };
        // Each resource is placed under its parent with AddResource and registered with the
        // project through AddResourceToStorage, and both calls must return true.
        Assert.True(proj.AddResource(folder) && proj.AddResourceToStorage(folder));
        var script = new GMScript { name = "scr_hello" };
        Assert.True(folder.AddResource(script) && proj.AddResourceToStorage(script));
        var sprite = new GMSprite { name = "spr_player", width = 32, height = 48 };
        Assert.True(proj.AddResource(sprite) && proj.AddResourceToStorage(sprite));
        var obj = new GMObject { name = "obj_player", spriteId = sprite, solid = true, visible = false };
        Assert.True(proj.AddResource(obj) && proj.AddResourceToStorage(obj));
        var room = new GMRoom { name = "rm_start" };
        room.roomSettings.Width = 640;
        Assert.True(proj.AddResource(room) && proj.AddResourceToStorage(room));
        // The project is closed after saving, so each test loads a fresh copy from disk.
        Save(proj);
        ProjectInfo.CloseProject(proj);
    }

    private static void Save(GMProject _proj)
    {
        bool? ok = null;
        // The first callback marks success and the third marks failure. If neither arrives within
        // 60 seconds, ok stays null and Assert.True fails.
        _proj.FullSave(_ => ok = true, (_, _) => { }, _ => ok = false);
        SpinWait.SpinUntil(() => ok.HasValue, 60000);
        Assert.True(ok);
    }

    /// <summary>
    /// Loads the project and, as the IDE host does when the load asks for a project save, saves it,
    /// which makes its resources active (renames and undo apply to active resources only).
    /// </summary>
    private GMProject Load(bool _activate = true)
    {
        GMProject loaded = null;
        bool done = false;
        // LoadProject returns true when it starts. Its failure callback sets done without setting
        // loaded, so a failed load ends in the NotNull check.
        Assert.True(ProjectInfo.LoadProject(Yyp, false, r => { loaded = r as GMProject; done = true; }, (_, _) => { }, _ => done = true));
        SpinWait.SpinUntil(() => done, 60000);
        Assert.NotNull(loaded);
        m_loaded.Add(loaded);
        // Load(false) skips this save so the project can be inspected exactly as it was loaded.
        if (_activate) Save(loaded);
        return loaded;
    }

    /// <summary>
    /// Returns null when no resource of that name and type exists.
    /// </summary>
    private static T Find<T>(GMProject _proj, string _name) where T : ResourceBase => _proj.FindResourceByName(_name, typeof(T)) as T;

    [Fact]
    public void NewProject_SavedAndLoadedBack_HasTheSameResourcesAndValues()
    {
        CreateAndSaveProject();

        // The files are the model's JSON: the .yyp lists every resource, each .yy names its type.
        JObject yyp = JObject.Parse(File.ReadAllText(Yyp));
        Assert.Equal("GMProject", (string)yyp["resourceType"]);
        // Four resources are listed: script, sprite, object and room. The folder appears under
        // "Folders" instead.
        Assert.Equal(4, ((JArray)yyp["resources"]).Count);
        Assert.Equal("Scripts", (string)yyp["Folders"][0]["name"]);
        JObject objYy = JObject.Parse(File.ReadAllText(Path.Combine(m_dir, "objects/obj_player/obj_player.yy")));
        Assert.Equal("GMObject", (string)objYy["resourceType"]);
        Assert.Equal("sprites/spr_player/spr_player.yy", (string)objYy["spriteId"]["path"]);

        GMProject loaded = Load();
        var script = Find<GMScript>(loaded, "scr_hello");
        var sprite = Find<GMSprite>(loaded, "spr_player");
        var obj = Find<GMObject>(loaded, "obj_player");
        var room = Find<GMRoom>(loaded, "rm_start");
        Assert.Equal("Scripts", script.parent.name);
        Assert.IsType<GMFolder>(script.parent);
        Assert.Equal((32, 48), (sprite.width, sprite.height));
        // The loaded object links to the same sprite instance the project holds, not a separate
        // copy.
        Assert.Same(sprite, obj.spriteId);
        Assert.True(obj.solid);
        Assert.False(obj.visible);
        Assert.Equal(640, room.roomSettings.Width);
    }

    /// <summary>
    /// A deleted room file is listed in MissingResources, and a broken one in ErroredResources,
    /// each under its project-relative path. The rest of the project still loads.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Load_WithAResourceFileMissingOrMalformed_ReportsThatFile(bool _malformed)
    {
        CreateAndSaveProject();
        string roomFile = Path.Combine(m_dir, "rooms/rm_start/rm_start.yy");
        if (_malformed) File.WriteAllText(roomFile, "{ \"resourceType\": \"GMRoom\", broken");
        else File.Delete(roomFile);

        // Not activated, so no save rewrites or removes the broken room file.
        GMProject loaded = Load(false);

        Assert.Null(Find<GMRoom>(loaded, "rm_start"));
        Assert.NotNull(Find<GMObject>(loaded, "obj_player"));
        Assert.Equal(new[] { "rooms/rm_start/rm_start.yy" }, _malformed ? loaded.ErroredResources : loaded.MissingResources);
        Assert.Empty(_malformed ? loaded.MissingResources : loaded.ErroredResources);
    }

    /// <summary>
    /// From the cases: letters, digits and underscores are accepted, but a leading digit, a space,
    /// a hyphen or another resource's name is rejected. A rejected name leaves the old one in
    /// place. An accepted one renames the sprite's folder on disk at once, before any save.
    /// </summary>
    [Theory]
    [InlineData("spr_hero", true)]
    [InlineData("_hero2", true)]
    [InlineData("2hero", false)]
    [InlineData("spr hero", false)]
    [InlineData("spr-hero", false)]
    [InlineData("obj_player", false)]
    public void Rename_FollowsTheNameRules(string _newName, bool _accepted)
    {
        CreateAndSaveProject();
        var sprite = Find<GMSprite>(Load(), "spr_player");

        sprite.name = _newName;

        Assert.Equal(_accepted ? _newName : "spr_player", sprite.name);
        Assert.Equal(_accepted, Directory.Exists(Path.Combine(m_dir, "sprites", _newName)));
    }

    /// <summary>
    /// After the sprite is renamed and saved, the object's .yy link carries the new name and path.
    /// On reload both the object's link and ResolveResourceLink reach the same sprite instance.
    /// </summary>
    [Fact]
    public void RenamedResource_IsFollowedByTheLinksToIt()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        Find<GMSprite>(loaded, "spr_player").name = "spr_hero";
        Save(loaded);
        ProjectInfo.CloseProject(loaded);

        JObject objYy = JObject.Parse(File.ReadAllText(Path.Combine(m_dir, "objects/obj_player/obj_player.yy")));
        Assert.Equal("spr_hero", (string)objYy["spriteId"]["name"]);
        Assert.Equal("sprites/spr_hero/spr_hero.yy", (string)objYy["spriteId"]["path"]);
        GMProject reloaded = Load();
        Assert.Same(Find<GMSprite>(reloaded, "spr_hero"), Find<GMObject>(reloaded, "obj_player").spriteId);
        Assert.Same(Find<GMSprite>(reloaded, "spr_hero"), reloaded.ResolveResourceLink(new ResourceLinkTarget { name = "spr_hero", path = "sprites/spr_hero/spr_hero.yy" }));
    }

    [Fact]
    public void PropertyChange_IsUndoneAndRedone()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        // Undo starts inactive here, so changes are only recorded after IsActive is set.
        loaded.ProjectUndo.IsActive = true;
        var obj = Find<GMObject>(loaded, "obj_player");

        obj.solid = false;
        Assert.True(loaded.ProjectUndo.CanUndo(obj));
        loaded.ProjectUndo.Undo(obj);
        Assert.True(obj.solid);
        loaded.ProjectUndo.Redo(obj);
        Assert.False(obj.solid);
    }

    /// <summary>
    /// The configs form the chain Default, Release, Beta. Deleting Release must also drop the
    /// object's values stored under Beta.
    /// </summary>
    [Fact]
    public void DeletedConfig_TakesTheValuesOfItsChildConfigsAlong()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        Assert.True(loaded.CreateConfig("Release", "Default") && loaded.CreateConfig("Beta", "Release"));
        var obj = Find<GMObject>(loaded, "obj_player");
        obj.ConfigValues = new() { ["Beta"] = new() { ["solid"] = "False" } };

        Assert.True(loaded.DeleteConfig("Release"));

        Assert.False(obj.ConfigValues.ContainsKey("Beta"));
    }

    /// <summary>
    /// The value is set under Release and then under Beta. A value that ends in a quote character
    /// must read back unchanged under Beta.
    /// </summary>
    [Fact]
    public void ExtensionOptionValueEndingInAQuote_IsReadBackUnderAChildConfig()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        var ext = new GMExtension { name = "ext_demo" };
        Assert.True(loaded.AddResource(ext) && loaded.AddResourceToStorage(ext));
        var option = ext.CreateOption();
        Assert.True(loaded.CreateConfig("Release", "Default") && loaded.CreateConfig("Beta", "Release"));

        Assert.True(loaded.SetConfig("Release"));
        option.value = "plain";
        Assert.True(loaded.SetConfig("Beta"));
        option.value = "say \"hi\"";

        Assert.Equal("say \"hi\"", option.value);
    }

    /// <summary>
    /// Beta has an entry without this option's value, and Release has none. The read falls through
    /// to the value set under the root Default config.
    /// </summary>
    [Fact]
    public void ExtensionOptionValueOfTheRootConfig_IsReadUnderAChildConfigWhoseEntryLacksIt()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        var ext = new GMExtension { name = "ext_demo" };
        Assert.True(loaded.AddResource(ext) && loaded.AddResourceToStorage(ext));
        var option = ext.CreateOption();
        Assert.True(loaded.CreateConfig("Release", "Default") && loaded.CreateConfig("Beta", "Release"));

        Assert.True(loaded.SetConfig("Default"));
        option.value = "root";
        option.ExternalConfigValues["Beta"] = new();
        Assert.True(loaded.SetConfig("Beta"));

        Assert.Equal("root", option.value);
    }

    /// <summary>
    /// A FullSave started from inside LoadProject's success callback must still complete and report
    /// success.
    /// </summary>
    [Fact]
    public void ASaveBegunByTheLoadsSuccessCallback_Runs()
    {
        CreateAndSaveProject();
        bool? saved = null;
        Assert.True(ProjectInfo.LoadProject(Yyp, false, r =>
        {
            var loaded = (GMProject)r;
            m_loaded.Add(loaded);
            loaded.FullSave(_ => saved = true, (_, _) => { }, _ => saved = false);
        }, (_, _) => { }, _ => saved = false));
        SpinWait.SpinUntil(() => saved.HasValue, 60000);
        Assert.True(saved);
    }

    /// <summary>
    /// An options file whose resourceType is not known is skipped. The project loads, and no Linux
    /// options object exists.
    /// </summary>
    [Fact]
    public void Load_WithAnOptionsFileOfAnUnknownType_StillLoadsTheProject()
    {
        CreateAndSaveProject();
        Directory.CreateDirectory(Path.Combine(m_dir, "options/linux"));
        File.WriteAllText(Path.Combine(m_dir, "options/linux/options_linux.yy"), "{ \"resourceType\": \"GMRetiredOptions\", \"resourceVersion\": \"1.0\", \"name\": \"Linux\" }");

        GMProject loaded = Load();

        Assert.NotNull(Find<GMObject>(loaded, "obj_player"));
        Assert.Null(loaded.GetOptions<GMLinuxOptions>());
    }

    /// <summary>
    /// The stored PS5 version string must survive a load and a save unchanged.
    /// </summary>
    [Fact]
    public void StoredPS5Version_IsLoadedAndSavedBack()
    {
        CreateAndSaveProject();
        string file = Path.Combine(m_dir, "options/ps5/options_ps5.yy");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "{ \"resourceType\": \"GMPS5Options\", \"resourceVersion\": \"1.0\", \"name\": \"PS5\", \"option_ps5_version\": \"2.1.0.0\" }");

        GMProject loaded = Load();
        Assert.Equal("2.1.0.0", loaded.GetOptions<GMPS5Options>().option_ps5_version);
        Save(loaded);

        Assert.Equal("2.1.0.0", (string)JObject.Parse(File.ReadAllText(file))["option_ps5_version"]);
    }

    /// <summary>
    /// The swapped writer fails only for obj_player.yy, either by throwing or by returning false.
    /// SetDirtyOnEverything makes sure that file is written. ??= keeps whichever result arrives
    /// first. Waiting for isSaving to clear lets the dirty flag settle before the original writer
    /// is put back and the asserts run.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the file writer's own failure: it reports false and throws nothing
    public void FailedSave_KeepsTheProjectDirty(bool writerThrows)
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        Find<GMObject>(loaded, "obj_player").solid = false;
        loaded.SetDirtyOnEverything();
        var write = FileIO.onWriteTextFile;
        FileIO.onWriteTextFile = (_path, _data) => _path.EndsWith("obj_player.yy") ? (writerThrows ? throw new IOException("disk full") : false) : write(_path, _data);

        bool? ok = null;
        loaded.FullSave(_ => ok ??= true, (_, _) => { }, _ => ok ??= false);
        SpinWait.SpinUntil(() => ok.HasValue && !loaded.isSaving, 60000);
        FileIO.onWriteTextFile = write;

        Assert.False(ok);
        Assert.True(loaded.isDirty);
    }

    /// <summary>
    /// The chat's content file fails to write during the first save, so it is absent afterwards. A
    /// second save with the normal writer must write it, even though nothing changed in between.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the file writer's own failure: it reports false and throws nothing
    public void FailedChatContentWrite_IsWrittenOnTheNextSave(bool writerThrows)
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        var chat = GMAIChat.CreateNew("chat_help", "Help", "me", DateTime.Now);
        Assert.True(loaded.AddResource(chat) && loaded.AddResourceToStorage(chat));
        chat.AddChatEntry("How?", "Like this.", "me", DateTime.Now, "helper", false);
        string contentFile = Path.Combine(m_dir, "aichat/chat_help/me.yy");
        var write = FileIO.onWriteTextFile;
        FileIO.onWriteTextFile = (_path, _data) => _path.EndsWith("me.yy") ? (writerThrows ? throw new IOException("disk full") : false) : write(_path, _data);
        Save(loaded);
        FileIO.onWriteTextFile = write;
        Assert.False(File.Exists(contentFile));

        Save(loaded);

        Assert.Contains("Like this.", File.ReadAllText(contentFile));
    }

    /// <summary>
    /// After MoveResource, the track's parent is the new sequence, it is that sequence's only
    /// track, and the old sequence's track list is empty.
    /// </summary>
    [Fact]
    public void TrackMovedToAnotherSequence_LeavesTheSequenceItWasIn()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        var from = new GMSequence { name = "seq_from" };
        var to = new GMSequence { name = "seq_to" };
        Assert.True(loaded.AddResource(from) && loaded.AddResourceToStorage(from));
        Assert.True(loaded.AddResource(to) && loaded.AddResourceToStorage(to));
        var track = new GMRealTrack { name = "x" };
        Assert.True(from.AddResource(track));

        ProjectManager.MoveResource(track, to);

        Assert.Same(to, track.parent);
        Assert.Equal(new GMBaseTrack[] { track }, to.tracks);
        Assert.Empty(from.tracks);
    }

    /// <summary>
    /// A layer folder holding one image layer is saved and reloaded. Removing the inner layer from
    /// the project must also take it out of the loaded folder's list.
    /// </summary>
    [Fact]
    public void LayerInALoadedLayerFolder_IsRemovedFromThatFolder()
    {
        CreateAndSaveProject();
        GMProject loaded = Load();
        var folder = new GMImageFolderLayer { displayName = "Folder" };
        folder.layers.Add(new GMImageLayer { displayName = "Inner" });
        Find<GMSprite>(loaded, "spr_player").layers = new ResourceList<GMImageLayer> { folder };
        Save(loaded);
        ProjectInfo.CloseProject(loaded);

        var loadedFolder = (GMImageFolderLayer)Find<GMSprite>(Load(), "spr_player").layers.Single();
        GMImageLayer inner = loadedFolder.layers.Single();
        inner.RemoveResourceFromProject();

        Assert.Empty(loadedFolder.layers);
    }

    /// <summary>
    /// Downgrade is a static flag, so it is reset in finally. The second check shows that TypeTag
    /// comes back once it is off.
    /// </summary>
    [Fact]
    public void LockedModifier_InDowngradeMode_WritesNoTypeTag()
    {
        JSONSerialiseInfo.Downgrade = true;
        try { Assert.DoesNotContain("TypeTag", new LockedModifier().Serialise()); }
        finally { JSONSerialiseInfo.Downgrade = false; }
        Assert.Contains("TypeTag", new LockedModifier().Serialise());
    }

    /// <summary>
    /// Deserialise of the store's own text returns a new store of the same type holding the one
    /// keyframe with key 3.
    /// </summary>
    [Fact]
    public void KeyframeStore_ReadBackFromItsText_KeepsItsKeyframes()
    {
        var store = new KeyframeStore<BoolKeyframe>();
        store.Keyframes.Add(new Keyframe<BoolKeyframe> { Key = 3 });

        var copy = Assert.IsType<KeyframeStore<BoolKeyframe>>(store.Deserialise(store.Serialise()));
        Assert.Equal(3, copy.Keyframes.Single().Key);
    }

    /// <summary>
    /// A tile index of 5 and a colour index of 1 set on the same cell are read back separately,
    /// each unchanged.
    /// </summary>
    [Fact]
    public void TileWithAColourIndex_KeepsItsTileIndex()
    {
        var map = new TileMap(1, 1);
        map.SetTileIndex(0, 0, 5);
        map.SetColourIndex(0, 0, 1);

        Assert.Equal((5u, 1u), (map.GetTileIndex(0, 0), map.GetColourIndex(0, 0)));
    }
}
