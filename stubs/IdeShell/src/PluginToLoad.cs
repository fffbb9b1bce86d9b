// Part of the IDE shell stand-in's plugin manager: a plugin the user chose to load at the start, known by
// its bundle's name, author and version (equal by value, so a bundle's entry is found again).
using System.Text.Json.Serialization;
using CorePlugins;
using Semver;

namespace SolbeTec.Plugins.Loading
{
    [method: JsonConstructor]
    public record PluginToLoad(string Name, string Author, string Version)
    {
        public PluginToLoad(string _name, string _author, SemVersion _version) : this(_name, _author, _version.ToString())
        {
        }

        public static PluginToLoad FromBundle(GmBundle _bundle) => new PluginToLoad(_bundle.Name, _bundle.Author, _bundle.Version);
    }
}
