/*
 * Builds HTTP content from a stream and bytes, with a callback for interrupted reading.
 */
using System;
using System.IO;
using System.Net.Http;

namespace SolbeTec.Plugins.Build
{
    public interface IOperaGxContentFactory
    {
        HttpContent CreateContent(MemoryStream ms, byte[] contentBytes, Action onContentReadingInterrupted);
    }
}
