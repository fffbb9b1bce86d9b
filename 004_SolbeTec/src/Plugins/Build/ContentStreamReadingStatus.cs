using System.Net.Http;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Interrupted means reading the upload content stream stopped before it finished.
    /// </summary>
    public enum ContentStreamReadingStatus
    {
        Ok,
        Interrupted
    }
}
