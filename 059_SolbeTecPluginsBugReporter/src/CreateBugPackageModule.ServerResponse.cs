/*
 * Holds the JSON reply to the upload-link request: the upload, download and github_url addresses,
 * filled by field name.
 */
namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugPackageModule
    {
        private class ServerResponse
        {
            public string upload_url { get; set; }
            public string download_url { get; set; }
            public string github_url { get; set; }
        }
    }
}
