using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The IDE's web helpers (no file declares the class, written from its callers): HTTP clients and requests, their
    /// logging, and whether the maker's services answer. The services' addresses are the macros the callers expand.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>Whether requests and responses are written to the log.</summary>
        public static bool ms_logging = false;

        private static readonly TimeSpan ms_checkTimeout = TimeSpan.FromSeconds(3);

        /// <summary>Whether the marketplace service (${marketplaceURI}) answers.</summary>
        public static bool IsMarketplaceServerAvailable => Answers("${marketplaceURI}");

        /// <summary>Whether the IDE reaches the maker's web services (${gm_io_api}).</summary>
        public static bool CheckForInternetConnection() => Answers("${gm_io_api}");

        /// <summary>True when the address (macros expanded) gives any HTTP answer.</summary>
        private static bool Answers(string _url)
        {
            if (!Uri.TryCreate(MacroExpansion.Expand(_url), UriKind.Absolute, out var uri))
                return false;
            try
            {
                using var client = CreateHttpClient(timeout: ms_checkTimeout);
                using var response = client.GetAsync(uri).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>What a request hands back (on the GUI's thread): whether it succeeded, and the answer's text or the error.</summary>
        public delegate void HttpResult(bool _success, string _response);

        /// <summary>What a download hands back: the file's name and bytes; a cancelled one no bytes and "cancelled".</summary>
        public delegate void HttpDownloadResult(bool _success, string _response, byte[] _data);

        public delegate void HttpDownloadProgress(float _percent);

        /// <summary>GETs the address; the answer goes to _result on the GUI's thread.</summary>
        public static void Get(string _url, HttpResult _result)
        {
            Send(() => new HttpRequestMessage(HttpMethod.Get, _url), _result);
        }

        /// <summary>POSTs the form data (name=value&amp;...) to the address; the answer goes to _result on the GUI's thread.</summary>
        public static void Post(string _url, byte[] _postData, HttpResult _result)
        {
            Send(() => new HttpRequestMessage(HttpMethod.Post, _url)
            {
                Content = new ByteArrayContent(_postData) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } },
            }, _result);
        }

        private static void Send(Func<HttpRequestMessage> _request, HttpResult _result)
        {
            Task.Run(async () =>
            {
                try
                {
                    using var client = CreateHttpClient();
                    using var response = await client.SendAsync(_request());
                    string text = await response.Content.ReadAsStringAsync();
                    return (response.IsSuccessStatusCode, response.IsSuccessStatusCode ? text : $"{(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }
                catch (Exception e)
                {
                    return (false, e.Message);
                }
            }).ContinueWith(_t => GUI.WindowManager.DoLaterOnMainThread(() => _result?.Invoke(_t.Result.Item1, _t.Result.Item2)));
        }

        private static int ms_nextDownload = 1;
        private static readonly ConcurrentDictionary<int, CancellationTokenSource> ms_downloads = new ConcurrentDictionary<int, CancellationTokenSource>();

        /// <summary>
        /// Downloads the file at the address into memory; _progress gets the percentage done and _result the file's
        /// name and bytes (both on the GUI's thread). Returns the download's id for CancelHttpDownload.
        /// </summary>
        public static int HttpDownloadFile(string _url, HttpDownloadResult _result, HttpDownloadProgress _progress)
        {
            int id = Interlocked.Increment(ref ms_nextDownload);
            var cancel = new CancellationTokenSource();
            ms_downloads[id] = cancel;
            Task.Run(async () =>
            {
                try
                {
                    using var client = CreateHttpClient();
                    using var response = await client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                    if (!response.IsSuccessStatusCode)
                        return (false, $"{(int)response.StatusCode} {response.ReasonPhrase}", null);
                    long? length = response.Content.Headers.ContentLength;
                    using var body = await response.Content.ReadAsStreamAsync(cancel.Token);
                    using var data = new MemoryStream();
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await body.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        if (length > 0)
                        {
                            float percent = 100.0f * data.Length / length.Value;
                            GUI.WindowManager.DoLaterOnMainThread(() => _progress?.Invoke(percent));
                        }
                    }
                    return (true, Path.GetFileName(new Uri(_url).LocalPath), data.ToArray());
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    return (true, "cancelled", null);
                }
                catch (Exception e)
                {
                    return (false, e.Message, null);
                }
            }).ContinueWith(_t =>
            {
                ms_downloads.TryRemove(id, out _);
                GUI.WindowManager.DoLaterOnMainThread(() => _result?.Invoke(_t.Result.Item1, _t.Result.Item2, _t.Result.Item3));
            });
            return id;
        }

        /// <summary>Stops the download: it ends as cancelled.</summary>
        public static void CancelHttpDownload(int _id)
        {
            if (ms_downloads.TryGetValue(_id, out var cancel))
                cancel.Cancel();
        }

        public static HttpClient CreateHttpClient(bool includeCookieContainer = false, bool useKeepAliveIfAvailable = false, TimeSpan? timeout = null)
        {
            var handler = new HttpClientHandler();
            if (includeCookieContainer)
                handler.CookieContainer = new CookieContainer();
            var client = new HttpClient(handler);
            if (timeout.HasValue)
                client.Timeout = timeout.Value;
            if (!useKeepAliveIfAvailable)
                client.DefaultRequestHeaders.ConnectionClose = true;
            return client;
        }

#pragma warning disable SYSLIB0014 // the callers use WebRequest
        public static WebRequest CreateWebRequest(string _url)
        {
            var request = WebRequest.Create(_url);
            request.Timeout = 60000;
            return request;
        }
#pragma warning restore SYSLIB0014

        public static void LogWebRequest(WebRequest _request, byte[] _body)
        {
            Log.WriteLine(eLog.Debug, "HTTP {0} {1}{2}", _request.Method, _request.RequestUri, _body == null ? "" : "\n" + Encoding.UTF8.GetString(_body));
        }

        public static void LogHttpResponse(HttpWebResponse _response, string _body = null)
        {
            if (_response != null)
                Log.WriteLine(eLog.Debug, "HTTP {0} {1}{2}", (int)_response.StatusCode, _response.ResponseUri, _body == null ? "" : "\n" + _body);
        }
    }
}
