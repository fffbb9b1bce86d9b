using System.Net.Http;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// NotStarted until an upload reads the content stream; Interrupted means reading it stopped before it finished.
    /// </summary>
    public enum ContentStreamReadingStatus
    {
        NotStarted,
        Ok,
        Interrupted
    }
}
