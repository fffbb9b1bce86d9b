/*
 * JSON-bound records for a package's icon, held as a MIME type and a data string, and for a tool
 * given by a path.
 */
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public record IconData
{
    /// <summary>
    /// This is a substring test, so any MIME type containing "png", such as "image/png", counts.
    /// </summary>
    public bool IsPng => Mime.Contains("png");

    [JsonPropertyName("mime")]
    public string Mime { get; }

    [JsonPropertyName("data")]
    public string Data { get; }

    [JsonConstructor]
    public IconData(string mime, string data)
    {
        Mime = mime;
        Data = data;
    }
}

public record Tool
{
    [JsonPropertyName("path")]
    public string Path { get; init; }

    [JsonConstructor]
    public Tool(string path)
    {
        Path = path;
    }

    /// <summary>
    /// Leaves Path null unless it is set through an init assignment.
    /// </summary>
    public Tool() {}
}
