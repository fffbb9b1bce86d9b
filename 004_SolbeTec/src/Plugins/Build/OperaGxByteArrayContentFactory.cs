/*
 * Wraps the raw bytes in ByteArrayContent; the stream and the interruption callback are ignored,
 * so no progress is ever reported.
 */
using System.IO;
using System.Net.Http;

namespace SolbeTec.Plugins.Build
{
    public sealed class OperaGxByteArrayContentFactory : IOperaGxContentFactory
    {
        public HttpContent CreateContent(MemoryStream ms, byte[] contentBytes, System.Action onContentReadingInterrupted)
        {
            return new ByteArrayContent(contentBytes);
        }
    }
}
