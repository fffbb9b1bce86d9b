/*
 * Wraps the upload stream in progress-reporting content that drives a progress bar, and passes the
 * interruption callback through to that content.
 */
using System;
using System.IO;
using System.Net.Http;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.Build
{
    public sealed class OperaGxProgressableStreamContentFactory : IOperaGxContentFactory
    {
        private readonly ProgressBar m_progressBar;


        public OperaGxProgressableStreamContentFactory(ProgressBar progressBar)
        {
            m_progressBar = progressBar;
        }

        public HttpContent CreateContent(MemoryStream ms, byte[] contentBytes, System.Action onContentReadingInterrupted)
        {
            return new OperaGxProgressableStreamContent(new StreamContent(ms), 
                (sent, total) => 
                { 
                    SendProgress(sent, total); 
                })
                { OnContentReadingInterrupted = onContentReadingInterrupted };
        }
        private void SendProgress(long sent, long total)
        {
            // For example, 512 of 2048 bytes gives 25, and the bar receives 0.25. Because the
            // division is in float, a total of zero gives a non-finite value instead of an
            // exception.
            float progress = sent * 100f / total;
            m_progressBar.ProgressValue = progress / 100f;
        }
    }
}
