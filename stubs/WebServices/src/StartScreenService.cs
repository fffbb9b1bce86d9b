// Stands in for the maker's start-page service (${marketplaceAPIURI}/api/2/startscreen), which the start page (069)
// reads: component=top_banner (the banner's slides) and component=side_panel (the side panel's entries), from the
// content folder:
//   startscreen/banner/NAME.png      a slide, in name order; NAME.json beside it may give { "link", "title", "subscription_type" }
//   startscreen/side_panel/NAME.json an entry { "title", "link", "image", "modal_image", "position" } (images beside it)
using System.Text.Json.Nodes;

namespace WebServices;

public static class StartScreenService
{
    public static void Map(WebServer _server) => _server.Map("/api/2/startscreen", Answer);

    private static WebResponse Answer(WebRequest _request)
    {
        string component = _request.Query.GetValueOrDefault("component") ?? _request.Form.GetValueOrDefault("component");
        return component switch
        {
            "top_banner" => WebResponse.Json(Banner(_request)),
            "side_panel" => WebResponse.Json(SidePanel(_request)),
            _ => WebResponse.NotFound("component " + component),
        };
    }

    /// <summary>The slides: [{ image_url, link, subscription_type, title }].</summary>
    private static List<JsonObject> Banner(WebRequest _request)
    {
        string folder = Path.Combine(_request.ContentFolder, "startscreen", "banner");
        var slides = new List<JsonObject>();
        foreach (var image in Files(folder, "*.png"))
        {
            var details = Read(Path.ChangeExtension(image, ".json"));
            slides.Add(new JsonObject
            {
                ["image_url"] = _request.ContentUrl("startscreen/banner/" + Path.GetFileName(image)),
                ["link"] = (string)details["link"] ?? "",
                ["subscription_type"] = (string)details["subscription_type"] ?? "",
                ["title"] = (string)details["title"] ?? Path.GetFileNameWithoutExtension(image),
            });
        }
        return slides;
    }

    /// <summary>The side panel's entries by name: { NAME: { title, link, image_url, modal_image_url, position } }.</summary>
    private static JsonObject SidePanel(WebRequest _request)
    {
        string folder = Path.Combine(_request.ContentFolder, "startscreen", "side_panel");
        var entries = new JsonObject();
        int position = 0;
        foreach (var file in Files(folder, "*.json"))
        {
            var entry = Read(file);
            string image = (string)entry["image"];
            string modal = (string)entry["modal_image"] ?? image;
            entries[Path.GetFileNameWithoutExtension(file)] = new JsonObject
            {
                ["title"] = (string)entry["title"] ?? "",
                ["link"] = (string)entry["link"] ?? "",
                ["image_url"] = image == null ? null : _request.ContentUrl("startscreen/side_panel/" + image),
                ["modal_image_url"] = modal == null ? null : _request.ContentUrl("startscreen/side_panel/" + modal),
                ["position"] = (int?)entry["position"] ?? position,
            };
            position++;
        }
        return entries;
    }

    private static IEnumerable<string> Files(string _folder, string _pattern) =>
        Directory.Exists(_folder) ? Directory.GetFiles(_folder, _pattern).Order(StringComparer.Ordinal) : Enumerable.Empty<string>();

    private static JsonObject Read(string _file) => File.Exists(_file) ? JsonNode.Parse(File.ReadAllText(_file)) as JsonObject ?? new JsonObject() : new JsonObject();
}
