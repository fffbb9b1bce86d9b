// Stands in for the maker's project-template service (${gm_io_api}/api/gamemaker/project-templates), which the start
// page's new-project panel (069) lists and downloads templates from. Each folder of the content folder's templates/
// is a template:
//   templates/NAME/template.json   { "title", "description", "project_type" (game, live_wallpaper, game_strip), "position" }
//   templates/NAME/code/           its project in code (GML), served as the package NAME.yymps
//   templates/NAME/visual/         its project in visual scripting, served as NAME_visual.yymps (optional)
//   templates/NAME/thumbnail.png, image.png   its pictures (optional)
// A package is the project's folder zipped when it is asked for (.../download?package_id=NAME.yymps).
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace WebServices;

public static class ProjectTemplatesService
{
    private const string Route = "/api/gamemaker/project-templates";

    public static void Map(WebServer _server) => _server.Map(Route, Answer);

    private static WebResponse Answer(WebRequest _request) => _request.Path switch
    {
        "" => WebResponse.Json(new JsonObject { ["data"] = new JsonArray(Templates(_request).ToArray()) }),
        "download" => Download(_request),
        _ => WebResponse.NotFound(_request.Path),
    };

    /// <summary>The templates, each { id, type, attributes: { ... the fields the panel reads ... } }.</summary>
    private static IEnumerable<JsonNode> Templates(WebRequest _request)
    {
        string folder = Path.Combine(_request.ContentFolder, "templates");
        if (!Directory.Exists(folder))
            yield break;
        foreach (var template in Directory.GetDirectories(folder).Order(StringComparer.Ordinal))
        {
            string name = Path.GetFileName(template);
            string infoFile = Path.Combine(template, "template.json");
            var info = File.Exists(infoFile) ? JsonNode.Parse(File.ReadAllText(infoFile)) as JsonObject ?? new JsonObject() : new JsonObject();
            string Picture(string _file) => File.Exists(Path.Combine(template, _file)) ? _request.ContentUrl($"templates/{name}/{_file}") : null;
            string Package(string _form, string _id) => Directory.Exists(Path.Combine(template, _form)) ? $"{_request.Root}{Route}/download?package_id={Uri.EscapeDataString(_id)}" : null;
            yield return new JsonObject
            {
                ["id"] = name,
                ["type"] = "project_template",
                ["attributes"] = new JsonObject
                {
                    ["thumbnail_title"] = (string)info["title"] ?? name,
                    ["info_title"] = (string)info["title"] ?? name,
                    ["info_description"] = (string)info["description"] ?? "",
                    ["thumbnail_image_url"] = Picture("thumbnail.png"),
                    ["info_image_url"] = Picture("image.png"),
                    ["position"] = (int?)info["position"] ?? 0,
                    ["project_type"] = (string)info["project_type"] ?? "game",
                    ["gml_code_download_url"] = Package("code", name + ".yymps"),
                    ["gml_visual_download_url"] = Package("visual", name + "_visual.yymps"),
                },
            };
        }
    }

    /// <summary>The package of the id (NAME.yymps or NAME_visual.yymps): its project's folder, zipped.</summary>
    private static WebResponse Download(WebRequest _request)
    {
        string id = _request.Query.GetValueOrDefault("package_id") ?? "";
        string name = Path.GetFileNameWithoutExtension(id);
        bool visual = name.EndsWith("_visual");
        if (visual)
            name = name[..^"_visual".Length];
        string project = Path.Combine(_request.ContentFolder, "templates", name, visual ? "visual" : "code");
        if (name.Length == 0 || name.Contains("..") || !Directory.Exists(project))
            return WebResponse.NotFound("package " + id);

        using var data = new MemoryStream();
        using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
        {
            foreach (var file in Directory.GetFiles(project, "*", SearchOption.AllDirectories))
                zip.CreateEntryFromFile(file, Path.GetRelativePath(project, file).Replace('\\', '/'));
        }
        return WebResponse.Bytes(data.ToArray());
    }
}
