using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The IDE's web requests' helpers (no file declares the class; written from its callers): the HTTP client the
    /// web services are called with, and the logging of requests and answers, on when ms_logging is set.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>Whether requests and answers are logged (the IDE's web logging preference).</summary>
        public static bool ms_logging = false;

        public static HttpClient CreateHttpClient(bool _includeCookies = false, bool _keepAlive = true)
        {
            var handler = new HttpClientHandler { UseCookies = _includeCookies };
            var client = new HttpClient(handler);
            if (!_keepAlive)
                client.DefaultRequestHeaders.ConnectionClose = true;
            return client;
        }

        public static void LogWebRequest(WebRequest _request, byte[] _body)
        {
            Log.WriteLine(eLog.Debug, $"HTTP {_request.Method} {_request.RequestUri}" + (_body != null ? " " + Encoding.UTF8.GetString(_body) : ""));
        }

        public static void LogHttpResponse(HttpWebResponse _response, string _body = null)
        {
            if (_response != null)
                Log.WriteLine(eLog.Debug, $"HTTP {(int)_response.StatusCode} {_response.ResponseUri}" + (_body != null ? " " + _body : ""));
        }
    }
}
