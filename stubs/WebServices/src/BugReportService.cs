// Stands in for the maker's bug-report service (${gm_io_api}/api/github/issues), which the bug reporter (059) posts
// to: a report (JSON: title, body, labels) becomes issue N, kept as bugreports/N.json in the content folder; the answer
// gives the issue and the address its zip is PUT to (/uploads/N), kept as bugreports/N.zip (both are then served under
// /content/bugreports/).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebServices;

public static class BugReportService
{
    private static readonly object ms_lock = new object();

    public static void Map(WebServer _server)
    {
        _server.Map("/api/github/issues", Post);
        _server.Map("/uploads", Upload);
    }

    private static string Folder(WebRequest _request) => Directory.CreateDirectory(Path.Combine(_request.ContentFolder, "bugreports")).FullName;

    private static WebResponse Post(WebRequest _request)
    {
        if (_request.Method != "POST" || _request.Path != "")
            return WebResponse.NotFound(_request.Path);
        JsonNode report;
        try
        {
            report = JsonNode.Parse(_request.Body);
        }
        catch (JsonException)
        {
            report = null;
        }
        if (report?["title"] is null || report["body"] is null)
            return Error(422, "unprocessable_entity", "CreateIssueError", "a report needs a title and a body");

        int number;
        lock (ms_lock)
        {
            string folder = Folder(_request);
            number = Directory.GetFiles(folder, "*.json").Length + 1;
            File.WriteAllText(Path.Combine(folder, $"{number}.json"), report.ToJsonString());
        }
        return WebResponse.Json(new
        {
            upload_url = $"{_request.Root}/uploads/{number}",
            download_url = _request.ContentUrl($"bugreports/{number}.zip"),
            github = new { issue = new { number = number.ToString(), url = _request.ContentUrl($"bugreports/{number}.json"), type = "issue", user = "anonymous" } },
        });
    }

    /// <summary>PUT /uploads/N: the zip of issue N.</summary>
    private static WebResponse Upload(WebRequest _request)
    {
        string folder = Folder(_request);
        if (_request.Method != "PUT" || !int.TryParse(_request.Path, out int number) || !File.Exists(Path.Combine(folder, $"{number}.json")))
            return WebResponse.NotFound("upload " + _request.Path);
        File.WriteAllBytes(Path.Combine(folder, $"{number}.zip"), _request.Body);
        return WebResponse.Json(new { size = _request.Body.Length });
    }

    private static WebResponse Error(int _status, string _code, string _message, string _details) =>
        new(_status, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { github = new { error = new { code = _code, message = _message, details = _details } } }));
}
