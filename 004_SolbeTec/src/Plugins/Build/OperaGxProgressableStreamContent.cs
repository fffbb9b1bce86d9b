using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Upload content that reports how much of it has been sent (no file declares the class; written from its
    /// callers): the inner content is copied to the request in blocks, the progress callback gets the bytes sent so far
    /// and the total; OnContentReadingInterrupted runs when the copy stops before the end.
    /// </summary>
    public sealed class OperaGxProgressableStreamContent : HttpContent
    {
        private const int BlockSize = 64 * 1024;

        private readonly HttpContent m_content;
        private readonly Action<long, long> m_progress;

        public Action OnContentReadingInterrupted { get; set; }

        public OperaGxProgressableStreamContent(HttpContent _content, Action<long, long> _progress)
        {
            m_content = _content;
            m_progress = _progress;
            foreach (var header in _content.Headers)
                Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        protected override async Task SerializeToStreamAsync(Stream _stream, TransportContext _context)
        {
            Stream source = await m_content.ReadAsStreamAsync();
            long total = source.CanSeek ? source.Length : -1;
            long sent = 0;
            var buffer = new byte[BlockSize];
            try
            {
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await _stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    m_progress?.Invoke(sent, total);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is HttpRequestException)
            {
                OnContentReadingInterrupted?.Invoke();
                throw;
            }
        }

        protected override bool TryComputeLength(out long _length)
        {
            _length = m_content.Headers.ContentLength ?? -1;
            return _length >= 0;
        }

        protected override void Dispose(bool _disposing)
        {
            if (_disposing)
                m_content.Dispose();
            base.Dispose(_disposing);
        }
    }
}
