/*
 * Each test makes a fresh user home from the registry fixture, writes a game whose one object
 * inherits from obj_rex in a prefab library the home lacks, and starts its own IDE on that home.
 * Opening the game brings up the missing-prefabs dialog. Answering yes either installs the library
 * from the registry, or, when the registry has no such package, leads to a second prompt whose yes
 * removes the links. Both paths end with the project opened a second time, counted from the IDE's
 * output.
 */
using Newtonsoft.Json.Linq;

namespace IdeHost.Tests;

/// <summary>
/// A project that links a prefab library no prefab folder holds, opened in the IDE: the missing-prefab handler
/// offers to reinstall it from the package registry (the package whose files hold the library's prefab file), and
/// when the registry has none, the links into it are removed.
/// </summary>
[Collection("package registry")]
public class MissingPrefabTests(PackageRegistry registry)
{
    /// <summary>A game whose object's parent is obj_rex of the prefab library.</summary>
    private string Game(string home, string library)
    {
        // PROJECT NEW writes the project; obj_player is then added to its resources by editing the
        // JSON.
        var yyp = Path.Combine(home, "Game", "Game.yyp");
        registry.ProjectTool("PROJECT", "NEW", "NAME=Game", "DESTINATION=" + yyp);
        var project = JObject.Parse(File.ReadAllText(yyp));
        ((JArray)project["resources"]!).Add(new JObject { ["id"] = new JObject { ["name"] = "obj_player", ["path"] = "objects/obj_player/obj_player.yy" } });
        File.WriteAllText(yyp, project.ToString());
        Directory.CreateDirectory(Path.GetDirectoryName(PlayerYy(yyp))!);
        // The object's parentObjectId path starts with @ and the library's name, which is what
        // links it into the prefab library.
        File.WriteAllText(PlayerYy(yyp), new JObject
        {
            ["$GMObject"] = "", ["%Name"] = "obj_player", ["name"] = "obj_player", ["eventList"] = new JArray(),
            ["parent"] = new JObject { ["name"] = "Game", ["path"] = "Game.yyp" },
            ["parentObjectId"] = new JObject { ["name"] = "obj_rex", ["path"] = $"@{library}/objects/obj_rex/obj_rex.yy" },
            ["spriteId"] = null, ["resourceType"] = "GMObject", ["resourceVersion"] = "2.0",
        }.ToString());
        return yyp;
    }

    private static string PlayerYy(string _yyp) => Path.Combine(Path.GetDirectoryName(_yyp)!, "objects", "obj_player", "obj_player.yy");

    /// <summary>
    /// Counts the open message by splitting on it: n occurrences give n + 1 pieces, so one open
    /// returns 1.
    /// </summary>
    private static int Opened(IdeProcess ide, string yyp) => ide.Output.Split($"Opened project '{yyp}'").Length - 1;

    private IdeProcess StartIde(string home) => registry.StartIde(home);

    [Fact]
    public void AMissingPrefabLibraryIsReinstalledFromTheRegistry()
    {
        var home = registry.NewUser();
        var game = Game(home, "com.dinos-1.0.0");
        using var ide = StartIde(home);
        ide.Run($":open \"{game}\"");
        var dialog = ide.Run(":windows");
        Assert.Contains("ConfirmDialog MissingPrefabsDialog", dialog);
        Assert.Contains("MultiLineTextBox textbox: com.dinos-1.0.0", dialog);

        ide.Run(":answer yes");
        var library = Path.Combine(home, ".local", "share", "SolbeTec", "Prefabs", "com.dinos-1.0.0", "com.dinos-1.0.0.yyp");
        // Waits until the library's project exists under the home's prefab folder and the game has
        // been opened twice, the second open following the install.
        ide.WaitFor(":wait 0.5", _ => File.Exists(library) && Opened(ide, game) == 2);
        Assert.DoesNotContain("MissingPrefabsDialog", ide.Run(":windows"));
        // After the install the link is kept as it was written.
        Assert.Equal("@com.dinos-1.0.0/objects/obj_rex/obj_rex.yy", (string)JObject.Parse(File.ReadAllText(PlayerYy(game)))["parentObjectId"]!["path"]!);
        ide.Quit();
    }

    [Fact]
    public void LinksIntoALibraryTheRegistryLacksAreRemoved()
    {
        var home = registry.NewUser();
        var game = Game(home, "com.gone-1.0.0");
        using var ide = StartIde(home);
        ide.Run($":open \"{game}\"");
        ide.Run(":answer yes");
        // The registry has no package for this library, so a second prompt asks about removing the
        // links.
        ide.WaitFor(":windows", shown => shown.Contains("Label message: ProjectMissingPrefabs_RemoveLinks"));
        ide.Run(":answer yes");
        ide.WaitFor(":wait 0.5", _ => Opened(ide, game) == 2);
        // Removing the link writes a JSON null in place of the parent reference.
        Assert.Equal(JTokenType.Null, JObject.Parse(File.ReadAllText(PlayerYy(game)))["parentObjectId"]!.Type);
        Assert.DoesNotContain("MissingPrefabsDialog", ide.Run(":windows"));
        ide.Quit();
    }
}
