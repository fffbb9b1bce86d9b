/*
 * Obtains and keeps OAuth2 bearer tokens for one authorization server and scope pair, then
 * attaches them to HTTP GET and JSON POST calls. OperaAuthorization is a thin per-caller wrapper.
 * The private AuthBase holds the tokens and their expiry and is cached in a static dictionary, so
 * all wrappers created for the same expanded server and scopes share one token set and its
 * TokensChanged event. Tokens come from three sources: the editor's signed-in user when the
 * default server and scopes are used, a refresh-token grant, or a browser authorization-code flow
 * captured on a local HttpListener. Post renews tokens before sending once the expiry has passed.
 * GetNonce has to run before a browser flow so that the state value sent and checked is set.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Security.Cryptography;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.GUI;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Per-caller front end that holds the output module and error handler passed in. It forwards
    /// token and request calls to the shared AuthBase for its server and scopes, adding those two
    /// collaborators where AuthBase needs them.
    /// </summary>
    public class OperaAuthorization : IOperaGxGMHttpAuthorization
    {
        /// <summary>
        /// Receives the parsed JSON error body when a POST fails and the server sent a response.
        /// </summary>
        private readonly OperaGxErrorMessageHandler errorMessageHandler;
        
        /// <summary>
        /// Set once in the constructor. It supplies the text output, window and cancellation token
        /// used during authorization, and is handed on to other build helpers such as the groups
        /// facade.
        /// </summary>
        public IOperaAuthorizedModule outputTextProvider
        {
            get;
            private set;
        }

        private CancellationTokenSource CancelToken
        {
            get { return outputTextProvider.CancelTokenOperaGx; }
        }

        /// <summary>
        /// Holds one token set per expanded server and scope pair. It is created only through
        /// GetInstance, and its constructor subscribes it to editor user changes for the life of
        /// the process.
        /// </summary>
        private class AuthBase
        {
            /// <summary>
            /// Cache keyed by the expanded server, a dash, then the expanded scopes; entries are
            /// never removed.
            /// </summary>
            static Dictionary<string, AuthBase> ms_authServers = new Dictionary<string, AuthBase>();

            /// <summary>
            /// Two calls whose arguments expand to the same strings get the same instance even if
            /// the raw strings differ, e.g. a macro and its literal value. The instance is built
            /// from the unexpanded strings, which are expanded again at each use.
            /// </summary>
            public static AuthBase GetInstance(string authServer, string authScopes)
            {
                string authServerOut = MacroExpansion.Expand(authServer);
                string authScopesOut = MacroExpansion.Expand(authScopes);
                string uniqueHashID = authServerOut + "-" + authScopesOut;

                AuthBase auth;
                if (ms_authServers.TryGetValue(uniqueHashID, out auth))
                    return auth;

                auth = new AuthBase(authServer, authScopes);
                ms_authServers[uniqueHashID] = auth;
                return auth;
            }

            /// <summary>
            /// Raised whenever the access or refresh token value actually changes, including when
            /// OnUserChanged clears them.
            /// </summary>
            public WeakEventStruct<Action> TokensChanged = new WeakEventStruct<Action>();
            /// <summary>
            /// True only when server and scopes expand to the same values as the default constants.
            /// In that case the signed-in editor user's SSO tokens are reused and refreshed through
            /// the editor instead of a separate login.
            /// </summary>
            bool UseLoginTokens;

            string m_OAUTH2_access_token;
            public string OAUTH2_access_token
            {
                get { return m_OAUTH2_access_token; }
                // Routing through SetTokenAndThrowChange means every assignment, including those
                // from RecordOAuthTokenResponse, raises TokensChanged when the value differs.
                private set { SetTokenAndThrowChange(value, ref m_OAUTH2_access_token);}
            }

            string m_OAUTH2_refresh_token;
            public string OAUTH2_refresh_token
            {
                get { return m_OAUTH2_refresh_token; }
                private set { SetTokenAndThrowChange(value, ref m_OAUTH2_refresh_token); }
            }
            string m_OAUTH2_token_id;
            string m_OAUTH2_scope;
            string m_OAUTH2_token_type;
            string m_OAUTH2_expires_in;
            /// <summary>
            /// Local time after which Post and reauthorization renew the tokens. Its default,
            /// DateTime.MinValue, makes the first Post renew unless tokens were taken from the
            /// editor user first.
            /// </summary>
            DateTime m_expiry;
            string mAuthHost;
            string mTokenHost;
            string mScopes;
            /// <summary>
            /// Expanded at use. It is both the redirect_uri sent to the server and the prefix the
            /// local HttpListener listens on, so it has to be a prefix HttpListener accepts, ending
            /// in a slash.
            /// </summary>
            const string kRedirect = "${oauth_redirect_url}";
            const string responseType = "code";
            const string clientID = "YOUR_CLIENT_ID";
            const string clientSecret = "";
            /// <summary>
            /// The 62 letters and digits from which GetNonce draws the state value.
            /// </summary>
            const string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            /// <summary>
            /// Set only by GetNonce. The browser flow sends it as state and rejects a redirect
            /// whose state differs.
            /// </summary>
            string m_stateNonce;

            public AuthBase(string authServer, string authScopes)
            {
                // Endpoint paths are appended directly, so the server string needs a trailing
                // separator, e.g. a server of X/ gives X/authorize/ and X/token/.
                mAuthHost = authServer + "authorize/";
                mTokenHost = authServer + "token/";
                mScopes = authScopes;

                string authServerOut = MacroExpansion.Expand(kDefaultAuthServer);
                string authScopesOut = MacroExpansion.Expand(kDefaultScopes);

                string authServerIn = MacroExpansion.Expand(authServer);
                string authScopesIn = MacroExpansion.Expand(authScopes);

                // The comparison is made after expansion, so a caller that passes the default
                // values literally also gets login tokens.
                UseLoginTokens = authServerIn == authServerOut && authScopesIn == authScopesOut;

                // Each instance subscribes here; every user change drops the tokens and then tries
                // to adopt the new user's.
                IDE.OnUserChanged.DoEveryTime(OnUserChanged);
            }
            
            private void OnUserChanged()
            {
                // Clearing both tokens first raises TokensChanged even when the new user has no
                // tokens to take over. The expiry is cleared with them, so a later Post renews
                // first unless the new user's tokens are taken over.
                OAUTH2_access_token = null;
                OAUTH2_refresh_token = null;
                m_expiry = DateTime.MinValue;
                TryTakeTokensFromIDECurrentUser();
            }

            /// <summary>
            /// Raises TokensChanged only on a real change; assigning the same value, or null over
            /// null, is silent.
            /// </summary>
            private void SetTokenAndThrowChange(string value, ref string toSet)
            {
                bool activateEvent = toSet != value;
                toSet = value; 
                if(activateEvent)
                    TokensChanged.Throw();
            }

            /// <summary>
            /// Adopts the editor user's SSO tokens only when login tokens apply and the user has a
            /// non-empty access token; otherwise the current tokens and expiry are left as they
            /// are. The expiry is taken from the token's own exp claim.
            /// </summary>
            public void TryTakeTokensFromIDECurrentUser()
            {
                if (IDE.CurrentUser == null || !UseLoginTokens)
                    return;

                if (!string.IsNullOrEmpty(IDE.CurrentUser.SSOAccessToken))
                {
                    OAUTH2_access_token = IDE.CurrentUser.SSOAccessToken;
                    OAUTH2_refresh_token = IDE.CurrentUser.SSORefreshToken;
                    m_expiry = GetExpiryFromAccessToken(OAUTH2_access_token);
                }
            }

            public void GetNonce()
            {
                // Each of the 32 characters is drawn independently from allowedChars with the
                // cryptographic RandomNumberGenerator, giving a new state value on every call.
                m_stateNonce = new string(Enumerable.Repeat(allowedChars, 32).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
            }

            /// <summary>
            /// Sends a GET with the current bearer token as it stands. Unlike Post, it does not
            /// check or renew the expiry, and error statuses surface to the caller as WebException
            /// from GetResponse.
            /// </summary>
            public string Get(string serverUrl, string requestPath)
            {
                HttpWebRequest getRequest = WebRequest.Create(serverUrl + requestPath) as HttpWebRequest;
                getRequest.Method = "GET";
                getRequest.Headers.Add("Authorization", string.Format("Bearer {0}", OAUTH2_access_token));

                // Request and response are logged under the fixed games-list heading, whatever
                // path is requested.
                LogRequest(getRequest);

                HttpWebResponse getResponse = (HttpWebResponse)getRequest.GetResponse();
                string serverResponse = "";
                using (Stream getResponseStream = getResponse.GetResponseStream())
                using (var reader = new StreamReader(getResponseStream))
                {
                    serverResponse = reader.ReadToEnd();
                }

                LogResponse(getResponse);

                return serverResponse;
            }

            /// <summary>
            /// Returns true with the body when the server answers with a success status. Returns
            /// false with an empty response when renewal leaves no access token or when an
            /// exception carries no server response. Returns false with the error body when the
            /// server sent one; that body is also parsed and shown through errorHandler.
            /// </summary>
            public bool Post(string serverUrl, string api, string postBody, string userAgentOverride, string logSectionTitle, out string serverResponse, 
                IOperaAuthorizedModule outputHandler, OperaGxErrorMessageHandler errorHandler)
            {
                // An expiry that has passed or was never set triggers a blocking renewal before
                // the request. Only an empty token after renewal stops the call; a token that
                // renewal failed to replace is still used.
                if (DateTime.Now > m_expiry)
                {
                    OAUTH2_Reauthorise_Sync(outputHandler);
                    if (string.IsNullOrEmpty(OAUTH2_access_token))
                    {
                        if (HttpUtil.ms_logging)
                            Log.WriteLine(eLog.Default, "Failed to reauthorise");
                        serverResponse = string.Empty;
                        return false;
                    }
                }

                try
                {
                    HttpWebRequest postRequest = WebRequest.Create(serverUrl + api) as HttpWebRequest;
                    postRequest.Method = "POST";
                    postRequest.ContentType = "application/json";
                    postRequest.Headers.Add("Authorization", "Bearer " + OAUTH2_access_token);
                    postRequest.Accept = "*/*";
                    if (!string.IsNullOrEmpty(userAgentOverride))
                    {
                        postRequest.UserAgent = userAgentOverride;
                    }

                    // The body is written with StreamWriter's default UTF-8 encoding, matching the
                    // UTF-8 bytes passed to the logger below.
                    using (var writer = new StreamWriter(postRequest.GetRequestStream()))
                    {
                        writer.Write(postBody);
                    }

                    if (HttpUtil.ms_logging)
                    {
                        Log.WriteLine(eLog.Default, $"############################ ({logSectionTitle} {api}) ###############################");
                        HttpUtil.LogWebRequest(postRequest, Encoding.UTF8.GetBytes(postBody));
                    }

                    string responseText;
                    // GetResponse throws WebException for error statuses, which sends those cases
                    // to the catch below with the server's response attached.
                    HttpWebResponse postResponse = (HttpWebResponse)postRequest.GetResponse();
                    using (Stream responseStream = postResponse.GetResponseStream())
                    {
                        using (var responseReader = new StreamReader(responseStream))
                        {
                            responseText = responseReader.ReadToEnd();
                        }                        
                    }

                    if (HttpUtil.ms_logging)
                    {
                        Log.WriteLine(eLog.Default, $"############################ ({logSectionTitle} {api}) ###############################");
                        HttpUtil.LogHttpResponse(postResponse);
                    }
                    
                    serverResponse = responseText;
                    return true;
    
                }
                catch (WebException ex)
                {
                    Log.WriteLine(eLog.Default, "Exception {1} : {0}", ex, $"({logSectionTitle} {api})");
                    // A WebException without a response, e.g. a name lookup or connection failure,
                    // gets a generic message instead of a parsed error.
                    if (ex.Response != null)
                    {
                        using (Stream responseStream = ex.Response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream))
                        {
                            serverResponse = reader.ReadToEnd();
                            // The error body is expected to be a JSON object. Any other body, such as
                            // a gateway's HTML page, is shown as an unknown server error.
                            Dictionary<string, object> responseData = new Dictionary<string, object>();
                            try
                            {
                                responseData = JsonHelper.DeserializeObject(serverResponse);
                            }
                            catch (Newtonsoft.Json.JsonReaderException)
                            {
                            }
                            // A body that could not be parsed reaches the handler as an empty
                            // dictionary.
                            errorHandler.ShowErrorMessageFromResponseData(responseData);
                            
                            return false;
                        }
                    }
                    else
                    {
                        outputHandler.Output("Create Error {0}", "Unknown Error - see log for details");
                        serverResponse = string.Empty;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as building the request or writing the body, reports
                    // a fixed create-error message and returns false.
                    outputHandler.Output("operagx_out_game_create_error");
                    Log.WriteLine(eLog.Default, "Exception {1} : {0}", ex, $"({logSectionTitle} {api})");
                    serverResponse = string.Empty;
                    return false;
                }
            }


            /// <summary>
            /// Runs renewal on a worker task and calls onTokenReceived only when an access token is
            /// present afterwards. The callback's return value becomes the task result, and false
            /// is returned when no token is available. If cancellation is requested before the task
            /// starts, awaiting this call throws instead of returning.
            /// </summary>
            public async Task<bool> OAUTH2_Reauthorise_Act(Func<bool> onTokenReceived, IOperaAuthorizedModule output)
            {
                return await Task.Factory.StartNew(() =>
                {
                    bool cancelled = false;
                    OAUTH2_Reauthorise_Sync(output);
                    if (!string.IsNullOrEmpty(OAUTH2_access_token))
                    {
                        cancelled = onTokenReceived();
                    }

                    return cancelled;

                }, output.CancelTokenOperaGx.Token);
            }

            /// <summary>
            /// Does nothing while the expiry still lies ahead. Otherwise it tries a refresh first
            /// and, if that fails, falls back to the browser flow. The exception is when login
            /// tokens apply and the editor user still has an SSO token; then it only reports that
            /// the user should sign in again.
            /// </summary>
            private void OAUTH2_Reauthorise_Sync(IOperaAuthorizedModule outputHandler)
            {
                if (DateTime.Now > m_expiry)
                {
                    outputHandler.Output("operagx_out_refreshing_token");

                    if (!OAUTH2_RefreshToken(MacroExpansion.Expand(mTokenHost), clientID, clientSecret, outputHandler))
                    {
                        // With UseLoginTokens true, an editor with no account counts as one with no
                        // access token, so the browser flow is used.
                        if (!UseLoginTokens || IDE.CurrentUser == null || string.IsNullOrEmpty(IDE.CurrentUser.SSOAccessToken))
                        {
                            OAUTH2_GetToken(MacroExpansion.Expand(mAuthHost), MacroExpansion.Expand(mTokenHost), MacroExpansion.Expand(kRedirect), responseType, clientID, clientSecret,
                                MacroExpansion.Expand(mScopes), m_stateNonce, outputHandler);
                        }
                        else
                        {
                            outputHandler.Output("operagx_failed_to_refresh_token");
                            Log.WriteLine(eLog.Default, "failed to refresh token... logout of GameMaker and login again");
                        }
                    }
                }
            }

            /// <summary>
            /// Captures the expanded endpoints and the current nonce on the calling thread, then
            /// runs the browser flow on a worker task. onTokenReceived runs whenever
            /// OAUTH2_GetToken returns false, that is, whenever the flow was not abandoned through
            /// exit, cancellation or timeout. Its return value becomes the task result.
            /// </summary>
            public async Task<bool> OAUTH2_GetToken_ASync_Act(Func<bool> onTokenReceived, IOperaAuthorizedModule output)
            {
                string authHost = MacroExpansion.Expand(mAuthHost);
                string tokenHost = MacroExpansion.Expand(mTokenHost);
                string redirect = MacroExpansion.Expand(kRedirect);
                string exscope = MacroExpansion.Expand(mScopes);
                // Read once here, so a GetNonce call during the flow does not change the state
                // being checked.
                string stateNonce = m_stateNonce;

                return await Task.Factory.StartNew(() =>
                {
                    bool cancelled = false;
                    if (!OAUTH2_GetToken(authHost, tokenHost, redirect, responseType, clientID, clientSecret, exscope, stateNonce, output))
                    {
                        cancelled = onTokenReceived();
                    }

                    return cancelled;

                }, output.CancelTokenOperaGx.Token);
            }

            /// <summary>
            /// Reads the exp claim from the second dot-separated part of a JWT. Any failure, such
            /// as a token without two dots, non-base64 text or JSON without exp, returns the
            /// current time, which makes the next Post renew at once.
            /// </summary>
            public static DateTime GetExpiryFromAccessToken(string _accessToken)
            {
                DateTime exp = DateTime.Now;
                try
                {
                    int periodA = _accessToken.IndexOf('.');
                    int periodB = _accessToken.IndexOf('.', periodA + 1);

                    string base64Encoded = _accessToken.Substring(periodA + 1, periodB -1 - periodA);
                    // Restores the padding base64 needs; e.g. a 22-character segment gets two '='
                    // to reach 24.
                    while (base64Encoded.Length % 4 != 0)
                    {
                        base64Encoded = base64Encoded + "=";
                    }
                    byte[] base64EncodedBytes = Convert.FromBase64String(base64Encoded);
                    string json = Encoding.UTF8.GetString(base64EncodedBytes);
                    var tokenResponse = JsonHelper.DeserializeObject(json);
                    if (tokenResponse.ContainsKey("exp"))
                    {
                        // exp is seconds since the Unix epoch in UTC; converting it to local time
                        // keeps it comparable with DateTime.Now in Post.
                        double expiryValue = Convert.ToDouble( tokenResponse["exp"].ToString());
                        DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        exp = epochTime.AddSeconds(expiryValue).ToLocalTime();
                    }
                }
                catch (Exception)
                {
                }

                return exp;
            }
            private static void LogRequest(HttpWebRequest listRequest)
            {
                if (HttpUtil.ms_logging)
                {
                    Log.WriteLine(eLog.Default, "############################ GXC List games (gms/games) ###############################");
                    HttpUtil.LogWebRequest(listRequest, null);
                }
            }

            private static void LogResponse(HttpWebResponse listTokenRequest)
            {
                if (HttpUtil.ms_logging)
                {
                    Log.WriteLine(eLog.Default, "############################ GXC List games (gms/games) ###############################");
                    HttpUtil.LogHttpResponse(listTokenRequest);
                }
            }

            /// <summary>
            /// True when the editor user has both SSO tokens and login tokens apply, or when this
            /// instance already holds both tokens; expiry is not considered.
            /// </summary>
            public bool UserIsLogged()
            {
                bool UserCredentials = IDE.CurrentUser != null && !string.IsNullOrEmpty(IDE.CurrentUser.SSOAccessToken) && !string.IsNullOrEmpty(IDE.CurrentUser.SSORefreshToken);
                bool AuthCredentials = !string.IsNullOrEmpty(OAUTH2_access_token) && !string.IsNullOrEmpty(OAUTH2_refresh_token);

                return (UserCredentials && UseLoginTokens) || AuthCredentials ;
            }

            /// <summary>
            /// Runs the authorization-code flow and blocks the calling thread until it ends.
            /// Returns true only when the wait was abandoned by editor exit, project close,
            /// cancellation or timeout. Returns false otherwise, including when the listener cannot
            /// start or no code was received. Tokens are stored only if a code arrives and the
            /// exchange succeeds.
            /// </summary>
            private bool OAUTH2_GetToken(string authHost, string tokenHost, string redirect, string responseType, string clientID, string clientSecret, string scope, string stateNonce, IOperaAuthorizedModule outputHandler)
            {
                // ask the user to authorise access for the above client
                string uri = string.Format("{0}?response_type={1}&client_id={2}&redirect_uri={3}&state={4}&scope={5}",
                    authHost, responseType, clientID, redirect, stateNonce, scope);

                // capture the response in a local dummy web server, running through a local HTTP listener
                string code = string.Empty;
                // Signalled by the listener callback once it has finished handling the redirect
                // and set code.
                AutoResetEvent handle = new AutoResetEvent(false);
                // Set before the listener is stopped on exit or timeout, so a callback that still
                // runs afterwards skips its body.
                bool fExitingEarly = false;

                HttpListener listener = new HttpListener();

                try
                {
                    // Fails, e.g., when the redirect is not a valid prefix or the address is
                    // already taken; the flow then ends without opening the browser.
                    listener.Prefixes.Add(redirect);
                    listener.Start();
                }
                catch (Exception ex)
                {
                    return false;
                }

                // Only the first request to the redirect address is handled, since BeginGetContext
                // is not called again.
                var asyncResult = listener.BeginGetContext((result) =>
                {
                    if (!fExitingEarly)
                    {
                        // pull the authentication code from the response
                        HttpListenerContext context;
                        context = ((HttpListener)result.AsyncState).EndGetContext(result);
                        HttpListenerRequest request = context.Request;
                        HttpListenerResponse response = context.Response;


                        // Each pair is split on '='. The key is the text before the first '=' and
                        // the value the text after the last, with no URL decoding, e.g. code=abc
                        // gives key code and value abc.
                        var pairs = request.Url.Query.Replace("?", "").Split('&');
                        Dictionary<string, string> responseStrings = pairs.ToDictionary(pair => pair.Split('=').First(), pair => pair.Split('=').Last());
                        // A code parameter is accepted only with a matching state, compared
                        // ordinally, with a null state or nonce treated as empty.
                        if (responseStrings.ContainsKey(responseType))
                        {
                            string returnedState;
                            responseStrings.TryGetValue("state", out returnedState);
                            if (string.Equals(returnedState ?? string.Empty, stateNonce ?? string.Empty, StringComparison.Ordinal))
                            {
                                code = responseStrings[responseType];

                                // success
                                outputHandler.Output("operagx_out_auth_received");

                                // return response page
                                string responseStr = "Ok. OAuth2 received... please close.";
                                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseStr);
                                response.ContentLength64 = buffer.Length;
                                response.OutputStream.Write(buffer, 0, buffer.Length);
                                response.OutputStream.Close();
                            }
                            else
                            {
                                Log.WriteLine(eLog.Default, "OAuth2 state does not match the request");
                                outputHandler.Output("operagx_out_auth_error");
                            }
                        }
                        else if (responseStrings.ContainsKey("error") && responseStrings.ContainsKey("error_description"))
                        {
                            outputHandler.Output("Error received {0} - {1}", responseStrings["error"], responseStrings["error_description"]);
                        }
                        else
                        {
                            // Any other query is echoed back to the user as key : value pairs for
                            // diagnosis.
                            StringBuilder sb = new StringBuilder();
                            sb.Append("{ ");
                            foreach(var kvp in responseStrings)
                            {
                                sb.AppendFormat("{0} : {1}, ", kvp.Key, kvp.Value);
                            }
                            sb.Append(" }");
                            outputHandler.Output("Unknown Error received {0}", sb.ToString());
                        }

                        // Set on every handled redirect, whether or not a code was taken, so the
                        // waiting thread resumes.
                        handle.Set();

                        // bring the IDE window to the front
                        Log.WriteLine(eLog.Default, "About to BringDesktopToFrontForGadget");
                        IDE.BringDesktopToFrontForGadget(outputHandler.WindowOperaGx);
                        Log.WriteLine(eLog.Default, "Finished BringDesktopToFrontForGadget");
                    }
                }, listener);

                // make the request
                IDE.OpenOperaGXBrowser(uri);

                // Pump while here, waiting for a response for some length of time
                Log.WriteLine(eLog.Default, "Begin HttpListener loop");
                bool fExit = false;
                // Budget reduced by 1000 on each one-second pass, so 10000000 allows about 10000
                // passes, close to 2.8 hours, before timing out.
                int iTimeFromStartMs = 10000000;
                // The async result's handle is signalled once the redirect request arrives. Each
                // pass waits up to one second, then checks for editor exit, project close or
                // cancellation.
                while (!asyncResult.AsyncWaitHandle.WaitOne(1000))
                {
                    Thread.Sleep(1);
                    if(IDE.Exiting || IDE.ProjectClosing 
                        || (outputHandler.CancelTokenOperaGx != null && outputHandler.CancelTokenOperaGx.IsCancellationRequested))
                    {
                        Log.WriteLine(eLog.Default, "OAuth2 Exiting");
                        outputHandler.Output("operagx_out_auth_exiting");
                        fExit = true;
                        break;
                    }
                    iTimeFromStartMs -= 1000;
                    if (iTimeFromStartMs <= 0)
                    {
                        Log.WriteLine(eLog.Default, "OAuth2 Timeout");
                        outputHandler.Output("operagx_out_auth_timeout");
                        break;
                    }
                }
                Log.WriteLine(eLog.Default, "End HttpListener loop");

                // Only the loop's exit and timeout paths make this true, so a received request
                // always goes on to the exchange.
                bool exitedEarly = fExit || iTimeFromStartMs <= 0;
                if (exitedEarly)
                {
                    fExitingEarly = true;
                    listener.Stop();
                    listener.Close();

                    return exitedEarly;
                }

                // request the token
                Log.WriteLine(eLog.Default, "Start GetToken WaitOne");
                // The request arriving may complete asyncResult before the callback has set code,
                // so this waits for the callback to finish.
                handle.WaitOne();
                Log.WriteLine(eLog.Default, "End GetToken WaitOne");
                listener.Stop();
                listener.Close();
                // An empty code means the redirect carried an error, an unknown reply or a wrong
                // state; no exchange happens and the tokens stay unchanged.
                if (!string.IsNullOrEmpty(code))
                {
                    OAUTH2_Authorisation(tokenHost, redirect, clientID, clientSecret, scope, code, outputHandler);
                }

                return exitedEarly;
            }

            /// <summary>
            /// Posts a refresh-token grant as a form body to the token endpoint. A reply the server
            /// accepts is stored through RecordOAuthTokenResponse even if it lacks fields, which
            /// then become empty.
            /// </summary>
            private bool OAUTH2_Old_RefreshToken(string tokenHost, string clientID, string clientSecret, IOperaAuthorizedModule outputHandler)
            {
                string serverResponse;
                bool success = false;
                // request for access
                string api = string.Format("grant_type=refresh_token&refresh_token={0}&client_id={1}&client_secret{2}", OAUTH2_refresh_token, clientID, clientSecret);
                HttpWebRequest request = WebRequest.Create(tokenHost) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(api);
                }

                if (HttpUtil.ms_logging)
                {
                    Log.WriteLine(eLog.Default, "############################ OAuth2 request token ###############################");
                    HttpUtil.LogWebRequest(request, null);
                }

                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    using (Stream responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        serverResponse = reader.ReadToEnd();
                    }

                    if (HttpUtil.ms_logging)
                    {
                        Log.WriteLine(eLog.Default, "############################ OAuth2 request token ###############################");
                        HttpUtil.LogHttpResponse(response);
                    }

                    RecordOAuthTokenResponse(serverResponse, outputHandler);
                    success = true;
                }
                catch (Exception ex)
                {
                    outputHandler.Output("operagx_out_auth_error");
                    Log.WriteLine(eLog.Default, "Exception (OAUth Token) : {0}", ex);
                }

                return success;
            }

            /// <summary>
            /// When login tokens apply and the editor user has an SSO access token, renewal goes
            /// through the editor, blocking on its result. A zero result counts as success only if
            /// the editor's access token actually changed. Every other case uses the refresh-token
            /// grant.
            /// </summary>
            private bool OAUTH2_RefreshToken(string tokenHost, string clientID, string clientSecret, IOperaAuthorizedModule outputHandler)
            {
                bool success = false;
                if (!UseLoginTokens || IDE.CurrentUser == null || string.IsNullOrEmpty(IDE.CurrentUser.SSOAccessToken))
                {
                    return OAUTH2_Old_RefreshToken(tokenHost, clientID, clientSecret, outputHandler);
                }

                try
                {
                    var oldAccessToken = OAUTH2_access_token;
                    success = (IDE.RefreshSSOAccessToken().Result == 0);
                    if (success)
                    {
                        OAUTH2_access_token = IDE.CurrentUser.SSOAccessToken;
                        OAUTH2_refresh_token = IDE.CurrentUser.SSORefreshToken;
                        if (oldAccessToken == OAUTH2_access_token)
                            success = false;
                    }
                }
                catch (Exception ex)
                {
                    outputHandler.Output("operagx_out_auth_error");
                    Log.WriteLine(eLog.Default, "Exception (OAUth Token) : {0}", ex);
                }

                return success;
            }

            /// <summary>
            /// Exchanges the received code at the token endpoint, sending the same redirect and
            /// scope used in the authorize request; the response is stored the same way as a
            /// refresh.
            /// </summary>
            private bool OAUTH2_Authorisation(string tokenHost, string redirect, string clientID, string clientSecret, string scope, string code, IOperaAuthorizedModule outputHandler)
            {
                string serverResponse;
                bool success = false;

                // request for access
                string api = string.Format("grant_type=authorization_code&code={0}&redirect_uri={1}&scope={2}&client_id={3}&client_secret{4}",
                    code, redirect, scope, clientID, clientSecret);
                HttpWebRequest request = WebRequest.Create(tokenHost) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(api);
                }

                if (HttpUtil.ms_logging)
                {
                    Log.WriteLine(eLog.Default, "############################ OAuth2 request token ###############################");
                    HttpUtil.LogWebRequest(request, null);
                }

                // parse the response token into the key data we need
                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    using (Stream responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        serverResponse = reader.ReadToEnd();
                    }

                    if (HttpUtil.ms_logging)
                    {
                        Log.WriteLine(eLog.Default, "############################ OAuth2 request token ###############################");
                        HttpUtil.LogHttpResponse(response);
                    }

                    RecordOAuthTokenResponse(serverResponse, outputHandler);
                    success = true;
                }
                catch (Exception ex)
                {
                    outputHandler.Output("operagx_out_auth_retrieve_error");
                    Log.WriteLine(eLog.Default, "Exception (OAUth Token) : {0}", ex);
                }
                return success;
            }

            /// <summary>
            /// Fields absent from the response become empty strings, so a response without
            /// access_token clears the token and raises TokensChanged.
            /// </summary>
            private void RecordOAuthTokenResponse(string serverResponse, IOperaAuthorizedModule outputHandler)
            {
                var tokenResponse = JsonHelper.DeserializeObject(serverResponse);
                OAUTH2_access_token = tokenResponse.ContainsKey("access_token") ? tokenResponse["access_token"] as string : string.Empty;
                m_OAUTH2_token_id = tokenResponse.ContainsKey("token_id") ? tokenResponse["token_id"] as string : string.Empty;
                OAUTH2_refresh_token = tokenResponse.ContainsKey("refresh_token") ? tokenResponse["refresh_token"] as string : string.Empty;
                m_OAUTH2_scope = tokenResponse.ContainsKey("scope") ? tokenResponse["scope"] as string : string.Empty;
                m_OAUTH2_token_type = tokenResponse.ContainsKey("token_type") ? tokenResponse["token_type"] as string : string.Empty;
                m_OAUTH2_expires_in = tokenResponse.ContainsKey("expires_in") ? tokenResponse["expires_in"].ToString() : string.Empty;

                // Only whether a token arrived is printed, never its value.
                if (IDE.IsFeatureEnabled("authlogs", false))
                {
                    StudioConsole.WriteLine(eOutputStream.Information, "OAUTH2_access_token  = {0}", string.IsNullOrEmpty(OAUTH2_access_token) ? "<none>" : "<received>");
                    StudioConsole.WriteLine(eOutputStream.Information, "OAUTH2_expires_in    = {0}", m_OAUTH2_expires_in);
                }

                outputHandler.Output("operagx_out_auth_token_success");

                // expiry time of access token expressed in seconds after it was created
                int iExpiresInSecNum = -1;
                // E.g. expires_in 3600 sets the expiry one hour from now; a missing or non-integer
                // value leaves the previous expiry in place.
                if (int.TryParse(m_OAUTH2_expires_in, out iExpiresInSecNum))
                {
                    m_expiry = DateTime.Now + new TimeSpan(0, 0, iExpiresInSecNum);
                }
            }

        }

        public void Output(string stringPattern, params object[] args)
        {
            outputTextProvider.Output(stringPattern, args);
        }

        /// <summary>
        /// Macro names that MacroExpansion expands at use. kDefaultAuthServer and kDefaultScopes
        /// are also the values AuthBase compares against to decide whether login tokens apply.
        /// </summary>
        public const string kGXCServerURL = "${gxc_server}";
        public const string kDefaultScopes = "${gxc_scopes}";
        public const string kDefaultAuthServer = "${oauth_opera_server}";
        public const string kGXCAuthServer = "${gxc_oauth_server}";
        public const String kGXCEnvScopes = "${gxc_env_scopes}";

        /// <summary>
        /// Shared with every other wrapper built for the same expanded server and scopes, so tokens
        /// obtained through one are seen by all.
        /// </summary>
        AuthBase auth;

        /// <summary>
        /// Re-raised from the shared AuthBase, so subscribers here hear of token changes made
        /// through any wrapper.
        /// </summary>
        public WeakEventStruct<Action> TokensChanged = new WeakEventStruct<Action>();

        public OperaAuthorization(IOperaAuthorizedModule _outputTextProvider, 
            OperaGxErrorMessageHandler _errorMessageHandler,
            string _authServer = kDefaultAuthServer, 
            string _authScopes = kDefaultScopes)
        {
            outputTextProvider = _outputTextProvider;
            errorMessageHandler = _errorMessageHandler;

            // GetInstance reuses a cached AuthBase when one exists, and each new wrapper adds
            // another forwarding handler to it.
            auth = AuthBase.GetInstance(_authServer, _authScopes);
            auth.TokensChanged.DoEveryTime(() =>
            {
                TokensChanged.Throw();
            });
        }

        public string Get(string serverUrl, string requestPath)
        {
            return auth.Get(serverUrl, requestPath);
        }

        public bool Post(string serverUrl, string api, string postBody, string userAgentOverride, string logSectionTitle, out string serverResponse)
        {
            // Uses this wrapper's output module and error handler for messages during renewal and
            // on failure.
            return auth.Post(serverUrl, api, postBody, userAgentOverride, logSectionTitle, out serverResponse, outputTextProvider, errorMessageHandler);
        }

        public async Task<bool> OAUTH2_GetToken_ASync_Act(Func<bool> onTokenReceived)
        {
            return await auth.OAUTH2_GetToken_ASync_Act(onTokenReceived, outputTextProvider);
        }

        public async Task<bool> OAUTH2_Reauthorise_Act(Func<bool> onTokenReceived)
        {
            return await auth.OAUTH2_Reauthorise_Act(onTokenReceived, outputTextProvider);
        }

        /// <summary>
        /// Only checks that an access token is present; an expired token still counts.
        /// </summary>
        public bool AlreadyAuthorized { get { return !string.IsNullOrEmpty(auth.OAUTH2_access_token); } }

        public void TryTakeTokensFromIDECurrentUser()
        {
            auth.TryTakeTokensFromIDECurrentUser();
        }

        public void GetNonce()
        {
            // Call this before OAUTH2_GetToken_ASync_Act or a renewal that may fall back to the
            // browser, so a new state value is sent.
            auth.GetNonce();
        }

        public bool UserIsLogged() { return auth.UserIsLogged(); }

        public string OAUTH2_access_token
        {
            get { return auth.OAUTH2_access_token; }
        }
    }
}
