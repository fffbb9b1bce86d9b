// Stands in for the maker's package registry config service, which the package manager (001 PackageMan) reads
// from its "machine.PackageMan.RegistryConfigUrl" preference: GET /packages/config.json answers a registry config
// naming one registry, the npm registry given with --registry (e.g. a local Verdaccio), and one package source on
// it, "Packages": released, no scope filter, installed under "packages" in the package manager's folder.
using System.Text.Json.Nodes;

namespace WebServices;

public static class PackageRegistryConfig
{
    public static void Map(WebServer _server, string _registry) => _server.Map("/packages/config.json", _ => WebResponse.Json(new JsonObject
    {
        ["lastUpdated"] = DateTime.UtcNow.ToString("o"),
        ["version"] = "1.0.0",
        ["registries"] = new JsonObject
        {
            ["local"] = new JsonObject { ["url"] = _registry ?? "http://127.0.0.1:4873/", ["searchPath"] = "-/verdaccio/data/packages" },
        },
        ["sources"] = new JsonArray
        {
            new JsonObject
            {
                ["name"] = "Packages",
                ["registryKey"] = "local",
                ["releaseStage"] = "Release",
                ["installSubdirectory"] = "packages",
            },
        },
    }));
}
