/*
 * Drives the npm and node command-line tools and a registry's HTTP API to install, uninstall,
 * publish, unpublish and query packages. Install optionally logs in, runs npm install in the
 * package file's directory, then moves each scoped module out of node_modules into the install
 * path. Each moved module is recorded in a "<scope>-<name>-<version>.manifest" file and gets a
 * renamed "<scope>.<name>.package.json"; uninstall and the installed-package queries later find
 * packages through these two names. When GM credentials are given, npm is pointed at a local
 * GMHeaderProxy that forwards each request and adds those headers. Registry queries use HttpClient
 * with a bearer token read back from npm's user config.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;


using Newtonsoft.Json;
using gmutils;
using SysUtil = gmutils.SysUtil;
using System.Net.Http.Headers;
using System.Net.Http;

using Mono.Options;

namespace gmpm.PackageClients
{
    /// <summary>
    /// A gmp package client that handles node compatible registries and modules using npm. NPM must be installed and available in PATH.
    /// </summary>
	class NPMClient : PackageClient
    {
        /// <summary>
        /// When publishing a json formatted list of packages, this is the template for the package.json file for a project.
        /// </summary>
        public const string TemplatePackageFileText =
			"""
			{{
			    "name": "{0}",
			    "version": "1.0.0",
			    "dependencies" : {{
			        {1}
			    }}
			}}
			""";

        /// <summary>
        /// Set the path to the npm executable. Default command is "npm".
        /// </summary>
        internal static string NPMPath { get; set; } = "npm";
        /// <summary>
        /// Backing field for NodePath. Assign through the property, because the setter also runs
        /// the permission step on an existing file.
        /// </summary>
        private static string nodePath = "node";

        /// <summary>
        /// Set the path to the node executable. If file exists, it is permitted.
        /// </summary>
        internal static string NodePath
        {
            get => nodePath;
            set
            {
                nodePath = value;
                // Only a path to an existing file gets permissions set; a bare command name such
                // as the default "node" skips this step.
                if(File.Exists(nodePath))
                {
                    int r = SysUtil.SetTargetPermissions(nodePath, true,  true, true, true);
                    // A nonzero result ends the whole process with that code, so a bad --node-path
                    // value stops the program during option parsing.
                    if(r != 0) 
                        Environment.Exit(r);
                }
            }
        }

        /// <summary>
        /// Options parser for npm specific options
        /// </summary>
        internal static OptionSet options = new OptionSet()
                .Add("npm-path=","path to npm backend", (p => NPMPath = p))
                .Add("node-path=","path to node backend", (p => NodePath = p));

        /// <summary>
        /// Mono.Options runs the --npm-path and --node-path actions while parsing, so NodePath's
        /// setter and its possible exit run here. The arguments it did not recognise are returned
        /// for the caller to handle.
        /// </summary>
        internal override List<string> ParseCommandLineOptions(string[] args)
        {
            return options.Parse(args);
        }

        private void ParseScopedName(string scopedName, out string scope, out string name)
        {
            name = "";
            scope = "";
            var split = scopedName.Trim().Split('/');
            if(split.Length > 1)
            {
                scope = split[0];
                name = split[1];
            }
            else
                name = split[0];
        }
                
        /// <summary>
        /// Logs in by PUTting a JSON name/password body, along with a Basic Authorization header of
        /// "user:password", to "-/user/org.couchdb.user:&lt;username&gt;" relative to the registry
        /// URL. It returns true only when the reply has a success status, the body holds a token,
        /// and storing that token through NPMSetAuth exits with 0. Every other outcome prints the
        /// reason and returns false.
        /// </summary>
        private async Task<bool> VerdaccioRegistryLogin(string registryUrl, string username, string password)
        {
            bool loggedIn = false;
            using (HttpClient httpClient = new HttpClient())
            {
                var authBytes = System.Text.Encoding.UTF8.GetBytes($"{username}:{password}");
                var authHeader = Convert.ToBase64String(authBytes);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeader);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var loginData = new
                {
                    name = username,
                    password = password
                };
                var content = new StringContent(JsonConvert.SerializeObject(loginData),
                                                System.Text.Encoding.UTF8,
                                                "application/json");

                // This is standard Uri resolution, so a registry URL with a path and no trailing
                // slash loses its last path segment. "<base>/npm" resolves to "<base>/-/user/...",
                // while "<base>/npm/" keeps the "npm" segment.
                var userUrl = new Uri(new Uri(registryUrl), $"-/user/org.couchdb.user:{username}");
                HttpResponseMessage response = await httpClient.PutAsync(userUrl, content);

                string responseBody = await response.Content.ReadAsStringAsync();

                // Extract the token from the response body
                if (response.IsSuccessStatusCode)
                {
                    // The lookbehind matches the text right after `"token":`, optional whitespace
                    // and the opening quote, and the match runs up to the next quote. A body of
                    // {"ok":true,"token":"abc"} yields abc, and only the first occurrence is used.
                    Match match = Regex.Match(responseBody, @"(?<=""token"":\s*"")[^""]*");

                    if (match.Success)
                    {
                        string npmAuthToken = match.Value;
                        Console.WriteLine($"Login Request succeeded.");

                        // Store the token in the npm user config for this registry
                        loggedIn = NPMSetAuth(registryUrl, npmAuthToken).code == 0;
                    }
                    else
                    {
                        Console.WriteLine($"Login Request failed: AuthToken not found in response. {responseBody}");
                    }
                }
                else
                {
                    Console.WriteLine($"Login Request failed: {response.StatusCode}: {responseBody}");
                }
            }
            return loggedIn;
        }

        /// <summary>
        /// The headers go on DefaultRequestHeaders, so every request later sent by that client
        /// carries them. A null or empty value leaves its header out instead of sending an empty
        /// one.
        /// </summary>
        private static void AddGMHeaders(HttpClient client, string gmToken, string deviceId, string email)
        {
            // Only the credential headers that were passed in are added.
            if (!string.IsNullOrEmpty(gmToken))
                client.DefaultRequestHeaders.Add("X-GameMaker-Token", gmToken);
            if (!string.IsNullOrEmpty(deviceId))
                client.DefaultRequestHeaders.Add("X-GameMaker-Device-ID", deviceId);
            if (!string.IsNullOrEmpty(email))
                client.DefaultRequestHeaders.Add("X-GameMaker-Email", email);

        }

        /// <summary>
        /// Calls the provided auth endpoint (optionally with a bearer session token) and reads
        /// the GM token, device id and e-mail from its json response. Returns nulls if the
        /// request fails.
        /// </summary>
        internal static async Task<(string gmToken, string deviceId, string email)> FetchGMCredentials(string endpoint, string sessionToken)
        {
            // Any exception in this block gives three nulls, so callers cannot tell a failed
            // request from a response with no credential fields. Examples are a network failure, a
            // body that is not a JSON object, and a field that cannot be read as a string.
            try
            {
                using var http = new HttpClient();
                using var req = new HttpRequestMessage(HttpMethod.Get, endpoint);
                if (!string.IsNullOrEmpty(sessionToken))
                    req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + sessionToken);

                using var resp = await http.SendAsync(req);
                // A non-success status is logged and treated the same as having no credentials. It
                // does not throw.
                if (!resp.IsSuccessStatusCode)
                {
                    Log.WriteLine($"GM auth endpoint returned HTTP {(int)resp.StatusCode}; proceeding without GM credentials");
                    return (null, null, null);
                }

                var body = await resp.Content.ReadAsStringAsync();
                var json = Newtonsoft.Json.Linq.JObject.Parse(body);

                // Each value takes the first field present among its alternative names. For
                // example, a body with only "token" still gives gmToken, and a field missing under
                // every name leaves just that element null.
                string gmToken = (string)(json["access_token"] ?? json["gm_token"] ?? json["token"]);
                string deviceId = (string)(json["device_id"] ?? json["deviceId"]);
                string email = (string)(json["user_email"] ?? json["userEmail"] ?? json["email"]);
                return (gmToken, deviceId, email);
            }
            catch (Exception ex)
            {
                Log.WriteLine($"Failed to capture GM credentials from auth endpoint '{endpoint}': {ex.Message}");
                return (null, null, null);
            }
        }

        /// <summary>
        /// Local reverse proxy that forwards every request of the npm subprocess to the
        /// target registry, adding the X-GameMaker-Token / -Device-ID / -Email headers
        /// (and a registry bearer token if available), since npm cannot send them itself.
        /// </summary>
        private sealed class GMHeaderProxy : IDisposable
        {
            /// <summary>
            /// Accepts npm's HTTP requests on the loopback prefix. Each request is handed to
            /// HandleAsync.
            /// </summary>
            private readonly HttpListener _listener;
            /// <summary>
            /// Cancelled in Dispose. The accept loop only checks it between requests.
            /// </summary>
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();
            /// <summary>
            /// A single client is shared by all concurrent forwarded requests and is disposed
            /// together with the proxy.
            /// </summary>
            private readonly HttpClient _client;
            /// <summary>
            /// The registry base has no trailing slash, so adding a RawUrl that starts with '/'
            /// gives exactly one slash. The same string is searched for when rewriting JSON bodies.
            /// </summary>
            private readonly string _targetBase;
            private readonly string _gmToken;
            private readonly string _deviceId;
            private readonly string _email;
            /// <summary>
            /// The registry bearer token. It is sent upstream only when npm's own request has no
            /// Authorization header.
            /// </summary>
            private readonly string _registryAuthToken;
            /// <summary>
            /// The port is fixed in the constructor, before Start, so NPMInstall can put it into
            /// npm's --registry argument.
            /// </summary>
            public int Port { get; }

            public GMHeaderProxy(string targetRegistry, string gmToken, string deviceId, string email, string registryAuthToken = null)
            {
                // For example, "<registry>/" becomes "<registry>", and a request for "/@s%2ffoo"
                // is forwarded to "<registry>/@s%2ffoo".
                _targetBase = targetRegistry.TrimEnd('/');
                _gmToken = gmToken;
                _deviceId = deviceId;
                _email = email;
                _registryAuthToken = registryAuthToken;

                // Bind an ephemeral loopback port. We have to close this
                // TcpListener before starting HttpListener because HttpListener
                // will throw on claiming a port that is held at the socket level.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                // Binding port 0 lets the operating system pick a free loopback port. Port reads
                // that number before the socket is released.
                tcp.Start();
                Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();

                _listener = new HttpListener();
                // The prefix uses "localhost", the same host form given to npm and written into
                // rewritten JSON bodies, so npm's follow-up requests match this listener.
                _listener.Prefixes.Add($"http://localhost:{Port}/");

                // AllowAutoRedirect disabled so redirect responses from the
                // registry flow back to npm unchanged and npm follows them itself.
                _client = new HttpClient(new HttpClientHandler
                {
                    AllowAutoRedirect = false,
                    AutomaticDecompression = System.Net.DecompressionMethods.All
                });
            }

            /// <summary>
            /// Call this after construction and before npm runs. It starts listening and then runs
            /// the accept loop in the background without awaiting it.
            /// </summary>
            public void Start()
            {
                _listener.Start();
                _ = Task.Run(() => AcceptLoopAsync(_cts.Token));
            }

            /// <summary>
            /// The loop ends when GetContextAsync throws, which is what stopping the listener in
            /// Dispose causes, or when cancellation is seen between requests. Each accepted request
            /// runs on its own task, so requests for several packages are served at the same time.
            /// </summary>
            private async Task AcceptLoopAsync(CancellationToken ct)
            {
                while (!ct.IsCancellationRequested)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); }
                    catch { break; }
                    _ = Task.Run(() => HandleAsync(ctx));
                }
            }

            /// <summary>
            /// Rebuilds npm's request against the registry, adds the credential headers, sends it,
            /// and copies the status, headers and body back to npm. JSON bodies have registry URLs
            /// rewritten on the way. Any exception becomes a 502 reply, and the finally block
            /// closes every response.
            /// </summary>
            private async Task HandleAsync(HttpListenerContext ctx)
            {
                var req = ctx.Request;
                var resp = ctx.Response;
                try
                {
                    // RawUrl keeps both the path and the query string, so "/foo?write=true" is
                    // forwarded as "<registry>/foo?write=true".
                    var targetUrl = _targetBase + req.RawUrl;
                    using var fwd = new HttpRequestMessage(new HttpMethod(req.HttpMethod), targetUrl);

                    // Copy request headers, skipping ones HttpClient sets for us.
                    foreach (string key in req.Headers.AllKeys)
                    {
                        // Host is left to HttpClient so the target registry receives its own host
                        // name. Content-Length and Transfer-Encoding are left out because
                        // HttpClient frames the streamed body itself.
                        if (key == null) continue;
                        if (key.Equals("Host", StringComparison.OrdinalIgnoreCase)) continue;
                        if (key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
                        string v = req.Headers[key];
                        // TryAddWithoutValidation refuses names that belong to content headers,
                        // such as Content-Type. The body's Content-Type is set from
                        // req.ContentType when the body is attached below.
                        if (!fwd.Headers.TryAddWithoutValidation(key, v))
                        {
                            fwd.Content?.Headers.TryAddWithoutValidation(key, v);
                        }
                    }

                    // Add the GM credential headers that were provided.
                    if (!string.IsNullOrEmpty(_gmToken))
                        fwd.Headers.TryAddWithoutValidation("X-GameMaker-Token", _gmToken);
                    if (!string.IsNullOrEmpty(_deviceId))
                        fwd.Headers.TryAddWithoutValidation("X-GameMaker-Device-ID", _deviceId);
                    if (!string.IsNullOrEmpty(_email))
                        fwd.Headers.TryAddWithoutValidation("X-GameMaker-Email", _email);

                    // Bearer auth for the target registry, only when npm did not
                    // send an Authorization header of its own.
                    if (!string.IsNullOrEmpty(_registryAuthToken)
                        && string.IsNullOrEmpty(req.Headers["Authorization"]))
                        fwd.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _registryAuthToken);

                    // Re-stream the request body without buffering it.
                    if (req.HasEntityBody)
                    {
                        // StreamContent reads npm's input stream while sending, so a large publish
                        // body is never held in memory here.
                        var content = new StreamContent(req.InputStream);
                        if (!string.IsNullOrEmpty(req.ContentType))
                            content.Headers.TryAddWithoutValidation("Content-Type", req.ContentType);
                        fwd.Content = content;
                    }

                    // ResponseContentRead buffers the whole response. The body may be rewritten
                    // below, and its final length must be known before anything is written to npm.
                    var r = await _client.SendAsync(fwd, HttpCompletionOption.ResponseContentRead);

                    // The hop-level headers in the skip set are left to HttpListener.
                    // Content-Length is set later from the final byte count, because a rewrite
                    // changes the size.
                    resp.StatusCode = (int)r.StatusCode;
                    var skip = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
                        "Content-Length", "Transfer-Encoding", "Keep-Alive", "Connection"
                    };
                    // Multi-valued headers are joined with ", ". Assignments HttpListener refuses
                    // are dropped one by one, so one refused header does not fail the whole reply.
                    foreach (var h in r.Headers)
                    {
                        if (skip.Contains(h.Key)) continue;
                        try { resp.Headers[h.Key] = string.Join(", ", h.Value); } catch {}
                    }
                    foreach (var h in r.Content.Headers)
                    {
                        if (skip.Contains(h.Key)) continue;
                        try { resp.Headers[h.Key] = string.Join(", ", h.Value); } catch {}
                    }

                    // The handler decompresses automatically, so a JSON body is plain UTF-8 text
                    // here even if the registry sent it compressed.
                    var responseBody = await r.Content.ReadAsByteArrayAsync();

                    // JSON responses may contain absolute URLs of the target registry,
                    // which npm uses for its next requests. Point them at this proxy.
                    // Binary responses (gzipped tarballs) are left untouched.
                    var contentType = r.Content.Headers.ContentType?.MediaType ?? "";
                    if (contentType.Contains("json", StringComparison.OrdinalIgnoreCase))
                    {
                        var bodyText = System.Text.Encoding.UTF8.GetString(responseBody);
                        var rewritten = bodyText.Replace(_targetBase, $"http://localhost:{Port}");
                        responseBody = System.Text.Encoding.UTF8.GetBytes(rewritten);
                    }

                    // The length must be set before writing to OutputStream, and it comes from the
                    // possibly rewritten bytes rather than the registry's Content-Length.
                    resp.ContentLength64 = responseBody.Length;
                    await resp.OutputStream.WriteAsync(responseBody, 0, responseBody.Length);
                }
                catch (Exception ex)
                {
                    // A failure anywhere in forwarding, including the upstream send, reaches npm
                    // as a 502 with the exception message, which shows up in npm's verbose log.
                    resp.StatusCode = 502;
                    var body = System.Text.Encoding.UTF8.GetBytes("Proxy error: " + ex.Message);
                    resp.ContentLength64 = body.Length;
                    await resp.OutputStream.WriteAsync(body, 0, body.Length);
                }
                finally
                {
                    // Closing the response in finally completes the reply on both the success path
                    // and the error path.
                    resp.Close();
                }
            }

            /// <summary>
            /// NPMInstall's using statement calls this once npm has exited. Stopping the listener
            /// makes the pending GetContextAsync throw, which ends the accept loop, and then the
            /// shared client is released.
            /// </summary>
            public void Dispose()
            {
                _cts.Cancel();
                try { _listener.Stop(); } catch {}
                _client.Dispose();
            }
        }

        /// <summary>
        /// Runs npm install. If GM credentials are given, npm is pointed at an embedded
        /// proxy that adds them to every upstream request, since npm cannot do this itself.
        /// </summary>
        private async Task<int> NPMInstall(string installDir, string registry, bool ignoreScripts, string gmToken = null, string deviceId = null, string email = null)
        {
            // A registry string with whitespace, quotes or shell operators is refused before any
            // command line is built. Nothing is run, and 1 is returned.
            if (!IsShellSafe(registry))
            {
                Log.WriteError("Refusing to run npm with unsafe registry '{0}'", registry);
                return 1;
            }
            string opts = ignoreScripts ? " --ignore-scripts" : string.Empty;
            // Any one of the three credentials is enough to route npm through the proxy. With none
            // of them, npm talks to the registry directly.
            if (!string.IsNullOrEmpty(gmToken) || !string.IsNullOrEmpty(deviceId) || !string.IsNullOrEmpty(email))
            {
                // npm looks up stored auth by registry URL. Once npm is aimed at the proxy's
                // localhost address, it would not send the token saved for the real registry host,
                // so the proxy adds that token instead.
                string registryAuthToken = NPMGetAuthToken(registry).authToken;
                using var proxy = new GMHeaderProxy(registry, gmToken, deviceId, email, registryAuthToken);
                proxy.Start();
                // The await stays inside the using scope, so the proxy keeps serving for npm's
                // whole run and is disposed only afterwards.
                return await SysUtil.RunShellCommandAsync(installDir, $"{NPMPath} install{opts} --no-audit --registry http://localhost:{proxy.Port}/ --loglevel verbose", true);
            }
            // Without credentials, npm is aimed straight at the registry. --no-audit and verbose
            // logging are passed in both paths.
            return await SysUtil.RunShellCommandAsync(installDir, $"{NPMPath} install{opts} --no-audit --registry {registry} --loglevel verbose", true);
        }

		/// <summary>
		/// npm publish runs with packagePath as its working directory, so it publishes whatever
		/// package.json is in that directory.
		/// </summary>
		private async Task<int> NPMPublish(string packagePath, string registry)
		{
			if (!IsShellSafe(registry))
			{
				Log.WriteError("Refusing to run npm with unsafe registry '{0}'", registry);
				return 1;
			}
			return await SysUtil.RunShellCommandAsync(packagePath, NPMPath + " publish --registry " + registry, true);
		}

		/// <summary>
		/// All three values are checked before being placed into a command line of the form
		/// "&lt;npm&gt; unpublish &lt;name&gt;@&lt;versionOrTag&gt; --registry &lt;registry&gt;".
		/// "--force" is appended only when force is true.
		/// </summary>
		private async Task<int> NPMUnpublish(string packageName, string registry, string versionOrTag, bool force)
		{
			if (!IsShellSafe(packageName) || !IsShellSafe(registry) || !IsShellSafe(versionOrTag))
			{
				Log.WriteError("Refusing to run npm unpublish with unsafe arguments for package '{0}'", packageName);
				return 1;
			}
			//Uses the shell at present because the unpublish command needs confirmation
			return await SysUtil.RunShellCommandAsync(Environment.CurrentDirectory, $"{NPMPath} unpublish {packageName}@{versionOrTag} --registry {registry} {(force?"--force":"")}", true);
		}

        /// <summary>
        /// Runs node in installDir and prints require('./package.json').&lt;attribute&gt;. For
        /// example, the attribute "gm.destination" prints that nested field. The output keeps
        /// node's trailing newline, which is why callers trim it.
        /// </summary>
        private (int code, string output) NPMGetAttribute(string installDir, string attribute)
        {
            return SysUtil.RunShellCommandGetOutput(installDir, $"{NodePath}" + " -p \"\"require('./package.json')." + attribute + "\"\"", true);
		}

        /// <summary>
        /// The npm config key uses the authority without the scheme. A registry of
        /// "&lt;scheme&gt;://host:4873/" stores "//host:4873/:_authToken", the same form
        /// NPMGetAuthToken later looks for.
        /// </summary>
        private (int code, string output) NPMSetAuth(string registry, string authToken)
        {
            // Parse uri, we only need the host and **not** the protocol specification
            var uri = new Uri(registry);
            var host = uri.Authority;

            // The token comes from the server's response, so it is checked as well, even though it
            // is passed as a separate argument.
            if (!IsShellSafe(authToken))
            {
                Log.WriteError("Refusing to store an auth token containing unsafe characters");
                return (1, string.Empty);
            }

            // The key and the server's token are passed as arguments, not as command text.
            return SysUtil.RunShellCommandGetOutput(Environment.CurrentDirectory,
                $"{NPMPath} set", false, $"//{host}/:_authToken", authToken);
        }

        /// <summary>
        /// Runs its steps in this order: optional login, clearing leftover modules, npm install,
        /// then moving modules into installPath. The first nonzero step returns its code, and
        /// node_modules and the lock file are cleared again when install or relocation fails.
        /// </summary>
        internal override async Task<int> Install(string packageFile, string installPath, string registry, string username, string password, string gmToken = null, string deviceId = null, string email = null)
        {
            int r;
            
            // Login runs only when both username and password are given. A failed login stops the
            // install before npm runs.
            if(!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                bool login = await VerdaccioRegistryLogin(registry, username, password);
                if(!login)
                {
                    Log.WriteError("Username and password were provided but login failed. If no login is required, remove them from the publish command. If the registry is not a verdaccio registry, you will need to log in to that registry manually");
                    return 1;
                }
            }
            
            // npm install reads the package.json in this directory and writes node_modules beside
            // it. ReformatModules then treats this directory as the modules root.
            string inputDir = Path.GetDirectoryName(packageFile);

			//clean modules from previous install if possible
			CleanModules(inputDir);

			//run npm install from the input directory
            //write node_modules to that same directory
            r = await NPMInstall(inputDir, registry, Program.IgnoreInstallScripts, gmToken, deviceId, email);
            // A failed npm install can leave a partial node_modules behind. Clearing it keeps the
            // next run from reusing it.
            if (r != 0)
            {
                Log.WriteLine("potential issue when fetching packages, `npm` returned non-zero exit code");
                CleanModules(inputDir);
                return r;
            }

            //now move the node_modules subdirectory to where we really want to put it.
            r = ReformatModules(inputDir, installPath);
            // On success, the module directories have already been moved out of node_modules, and
            // package-lock.json is left in place.
            if (r != 0)
            {
                Log.WriteLine("potential issue when reformatting packages, `npm` returned non-zero exit code");
                CleanModules(inputDir);
                return r;
            }
            return r;
        }

        internal override int Uninstall(string packageFile, string installPath, bool removeDependencies)
        {
            ParseScopedName(packageFile, out string packageScope, out string packageName);
            //remove package files (also will remove dependencies if need be)
            DeleteAllPackageFiles(installPath, packageScope, packageName, removeDependencies);
            return 0;
        }

		/// <summary>
		/// Optional login first, then dispatch on the extension. The match is exact and
		/// case-sensitive, so ".JSON" falls through to the error case.
		/// </summary>
		internal override async Task<int> Publish(string packageOrListFile, string registry, string username, string password)
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                bool login = await VerdaccioRegistryLogin(registry, username, password);
                if (!login)
                {
                    Log.WriteError("Username and password were provided but login failed. If no login is required, remove them from the publish command. If the registry is not a verdaccio registry, you will need to log in to that registry manually");
                    return 1;
                }
            }

            switch (Path.GetExtension(packageOrListFile))
            {
                case ".json":
					{
						//publish a single package in a package file
						return await PublishPackage(packageOrListFile, registry);
					}
				case ".txt":
					{
						//publish an entire list of packages
						return await PublishList(packageOrListFile, registry);
					}
				default:
					{
                        Log.WriteError("Invalid file type for publish action. Requires a package.json file or a gmpm-package-list.txt file");
                        return 1;
					}
			}
        }

		/// <summary>
		/// A null force is treated as false.
		/// </summary>
		internal override async Task<int> Unpublish(string packageOrListFile, string registry, string versionOrTag, string username, string password, bool? force)
		{
			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
			{
				bool login = await VerdaccioRegistryLogin(registry, username, password);
				if (!login)
				{
					Log.WriteError("Username and password were provided but login failed. If no login is required, remove them from the publish command. If the registry is not a verdaccio registry, you will need to log in to that registry manually");
					return 1;
				}
			}

			switch (Path.GetExtension(packageOrListFile))
			{
				case ".json":
                    {
						return await UnpublishPackage(packageOrListFile, registry, versionOrTag, force.GetValueOrDefault());
					}
				case ".txt":
					{
						//unpublish an entire list of packages
						return await UnpublishList(packageOrListFile, registry, versionOrTag, force.GetValueOrDefault());
					}
				default:
					{
                        Log.WriteError("Invalid file type for unpublish action. Requires a package.json file or a gmpm-package-list.txt file");
                        return 1;
					}
			}
		}

		/// <summary>
		/// Only the file's directory is passed on, so npm publishes the package.json in that
		/// directory whatever name packageFile itself has.
		/// </summary>
		internal async Task<int> PublishPackage(string packageFile, string registry)
        {
            var r = NPMPublish(Path.GetDirectoryName(packageFile), registry);
            return await r;
        }

		internal async Task<int> UnpublishPackage(string packageFile, string registry, string versionOrTag, bool force)
		{
			// The name is read through node from the directory's package.json and trimmed of
			// node's trailing newline before it is placed in the unpublish command.
			var (r, packageName) = NPMGetAttribute(Path.GetDirectoryName(packageFile), "name");
			if (r != 0)
			{
                Log.WriteLine("Unable to find name entry for package: " + packageFile + ". See npm output for more information");
                return r;
			}
            packageName = packageName.Trim();
			return await NPMUnpublish(packageName, registry, versionOrTag, force);
		}

        /// <summary>
        /// Publishes each list entry in turn and keeps going after failures. Each entry is
        /// temporarily placed as a package file, has its params written into it, is published, and
        /// then that file is removed or restored. The result is 1 if any entry failed and 0
        /// otherwise, including for an empty list.
        /// </summary>
        internal async Task<int> PublishList(string packageListFile, string registry)
        {
            bool anyFailed = false;
            var list = Program.ParsePackageList(packageListFile);

            foreach (var entry in list)
            {
                // An entry is in place when its source root is "_" or is the package file's own
                // directory. In that case the file itself is rewritten, and a backup restores it
                // afterwards. Otherwise a copy is placed as "<sourceRoot>/package.json" and
                // removed after publishing.
                bool inPlace = entry.sourceRoot == "_" || Path.GetDirectoryName(entry.packageFile) == entry.sourceRoot;
                string dest, src;
                if (inPlace)
                {
                    // The backup always uses the same temp path. It is deleted first because
                    // File.Copy without overwrite throws if the target exists.
                    src = Path.Join(Path.GetTempPath(), "package.temp.json");
                    if (File.Exists(src))
                        File.Delete(src);
                    // For an in-place entry, the backup is taken before dest, which is the
                    // original file, is deleted and recreated.
                    File.Copy(entry.packageFile, src);
                    dest = entry.packageFile;
                }
                else
                {
                    src = entry.packageFile;
                    dest = Path.Join(entry.sourceRoot, "package.json");
                }
                
                if (File.Exists(dest))
                    //if we were killed in the process of installing, this could remain and is bad for us
                    File.Delete(dest);

                //copy this entry's file to root as an expected entry point for npm
                File.Copy(src, dest);
                    
                //write the params to the file
                Program.RewritePackageFileWithParams(dest, entry.packageParams);
                
                //2 - run npm publish 
                int r = await NPMPublish(Path.GetDirectoryName(dest), registry);
                // The published file is removed whatever npm returned. For an in-place entry this
                // is the rewritten original, which is restored from the backup just below.
                File.Delete(dest);

                if(inPlace)
                {
                    File.Copy(src, entry.packageFile);
                    File.Delete(src);
                }
                
                if (r != 0)
                {
                    anyFailed = true;
                    Log.WriteLine("Failed to upload package entry for: " + entry.packageFile + ". See npm output for more information");
                }
            }
            // The result only says whether any entry failed. Which entries failed appears only in
            // the log lines.
            return anyFailed ? 1 : 0;
        }

		/// <summary>
		/// Stages each entry exactly as PublishList does. It then reads the package name from the
		/// staged file, unpublishes "&lt;name&gt;@&lt;versionOrTag&gt;", and restores or removes
		/// the staged file on both the success and failure paths.
		/// </summary>
		internal async Task<int> UnpublishList(string packageListFile, string registry, string versionOrTag, bool force)
		{
			bool anyFailed = false;
			var list = Program.ParsePackageList(packageListFile);

			foreach (var entry in list)
			{
				//unpublish is slightly more complicated
				//we need to first get the "name" attribute from the entry, then unpublish that package name, at that version, then rewrite the package to get rid of that in-document name, just in case

				bool inPlace = entry.sourceRoot == "_" || Path.GetDirectoryName(entry.packageFile) == entry.sourceRoot;
				// Same staging as PublishList: an in-place entry is backed up to the shared temp
				// file, and any other entry is copied to "<sourceRoot>/package.json".
				string dest, src;
				if (inPlace)
				{
					// The backup always uses the same temp path, so it is deleted before the copy.
					src = Path.Join(Path.GetTempPath(), "package.temp.json");
					if (File.Exists(src))
						File.Delete(src);
					File.Copy(entry.packageFile, src);
					dest = entry.packageFile;
				}
				else
				{
					src = entry.packageFile;
					dest = Path.Join(entry.sourceRoot, "package.json");
				}

				if (File.Exists(dest))
					//if we were killed in the process of installing, this could remain and is bad for us
					File.Delete(dest);

				//copy this entry's file to installDir as an expected entry point for npm
				File.Copy(src, dest);

                //write the params to the file
                Program.RewritePackageFileWithParams(dest, entry.packageParams);

                //NPM install uses the package file as "package_name-version" so we need to explicitly call attribute+version when unpublishing
                var (r, packageName) = NPMGetAttribute(Path.GetDirectoryName(dest), "name");
                // When the name cannot be read, the staged file is still cleaned up and restored,
                // the entry counts as failed, and the loop moves on.
                if(r != 0)
                {
                    anyFailed = true;
                    Log.WriteLine("Unable to find name entry for package: " + entry.packageFile + ". See npm output for more information");
                    File.Delete(dest);
                    if (inPlace)
                    {
                        File.Copy(src, entry.packageFile);
                        File.Delete(src);
                    }
                }
                else
                {
                    // node's output ends with a newline, which would otherwise end up inside the
                    // unpublish command line.
                    packageName = packageName.Trim();

                    //2 - run npm unpublish 
                    r = await NPMUnpublish(packageName, registry, versionOrTag, force);
                    // The staged file is removed whatever the unpublish result, so the source tree
                    // is left as it was before the loop.
                    File.Delete(dest);

                    if (inPlace)
                    {
                        File.Copy(src, entry.packageFile);
                        File.Delete(src);
                    }

                    if (r != 0)
                    {
                        anyFailed = true;
                        Log.WriteLine("Failed to unpublish package entry for: " + entry.packageFile + ". See npm output for more information");
                    }
                }
			}
           
            return anyFailed ? 1 : 0;
        }

        /// <summary>
        /// Where one module from node_modules will be moved to, plus the version, scope and name
        /// used for its manifest and its renamed package file. The scope keeps its '@'.
        /// </summary>
        struct ModuleData
        {
            public string Destination;
            public string Version;
            public string Scope;
            public string Name;
        }

        /// <summary>
        /// Collects only scoped packages, laid out as node_modules/@&lt;scope&gt;/&lt;pkg&gt;;
        /// unscoped top-level packages are not listed. Each package's source directory maps to its
        /// destination, version, scope and name. A missing node_modules gives an empty map and 0. A
        /// failed node call, or a destination outside installPath, returns at once.
        /// </summary>
        private int GetAllNodeModules(string modulesRoot, string installPath, out Dictionary<string, ModuleData> modules)
        {
            modules = new Dictionary<string,ModuleData>();
            int r = 0;

            string modulesPath = Path.Combine(modulesRoot, "node_modules");
            if (!Directory.Exists(modulesPath))
                return r;

            //apparently npm works on a namespace style basis instead of directories, defo confusing.
            foreach (var potentialNamespace in Directory.GetDirectories(modulesPath, "@*"))
            {
                if (Directory.Exists(potentialNamespace))
                {
                    foreach (var moduleDir in Directory.GetDirectories(potentialNamespace))
                    {
                        //get the module name and determine where it should be moved to in installPath
                        (r, string json) = NPMGetAttribute(moduleDir, "name");
                        if (r != 0)
                            return r;
                        string packageScope, packageName;
                        ParseScopedName(json, out packageScope, out packageName);

                        (r, json) = NPMGetAttribute(moduleDir, "version");
                        if (r != 0)
                            return r;
                        var moduleVersionString = json.Trim();

                        (r, json) = NPMGetAttribute(moduleDir, "gm.destination");
                        // A failed or empty gm.destination falls back to the module's own relative
                        // layout. With modulesRoot "proj", module "proj/node_modules/@s/foo" and
                        // installPath "out", the destination is "out/node_modules/@s/foo".
                        if (r != 0 || string.IsNullOrEmpty(json))
                        {
                            //default to the module's relative path under the install path
                            var dest = Path.Combine(installPath, Path.GetRelativePath(modulesRoot, moduleDir));
                            modules.Add(moduleDir, new ModuleData
                            {
                                Destination = dest,
                                Version = moduleVersionString,
                                Name = packageName,
                                Scope = packageScope
                            });
                        }
                        else
                        {
                            json = json.Trim();
                            // gm.destination is relative to installPath, so "scripts/foo" gives
                            // "out/scripts/foo". A rooted value replaces installPath in
                            // Path.Combine, and a value with ".." can climb out of it; both cases
                            // reach the check below.
                            var dest = Path.Combine(installPath, json.Trim());
                            if (!IsWithinDirectory(installPath, dest))
                            {
                                Log.WriteError("destination '{0}' of module '{1}' is outside of the install path '{2}'", json, moduleDir, installPath);
                                // Returning here aborts the whole relocation. Nothing has been
                                // deleted or moved yet, because ReformatModules only acts after
                                // collection succeeds.
                                return 1;
                            }
                            modules.Add(moduleDir, new ModuleData
                            {
                                Destination = dest,
                                Version = moduleVersionString,
                                Name = packageName,
                                Scope = packageScope
                            });
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Resolves both paths to full form and examines the relative path between them. "." means
        /// the same directory and counts as inside. A result of "..", a leading "../", or a rooted
        /// result, which happens for another drive on Windows, counts as outside. For example, base
        /// "/a" and "/a/b/../../c" give "../c", which is outside. An empty argument is treated as
        /// ".".
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            var relative = Path.GetRelativePath(root, full);
            if (relative == ".")
                return true;
            return !(relative == ".."
                || relative.StartsWith(".." + Path.DirectorySeparatorChar)
                || relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
                || Path.IsPathRooted(relative));
        }

        /// <summary>
        /// Relocation runs in two passes. The first pass deletes all previously installed files of
        /// every collected module, together with their dependencies. The second pass moves each
        /// module's package file and remaining files to the destination, writes a new manifest and
        /// removes the source directory. Deleting everything first keeps files of an older version
        /// from surviving beside the new ones.
        /// </summary>
        private int ReformatModules(string modulesRoot, string installPath)
        {
            int r;

            r = GetAllNodeModules(modulesRoot, installPath, out Dictionary<string, ModuleData> modules);
            if (r != 0)
                return r;

            //first delete any/all module package manifest files associated with modules, and all files in those package manifests
            //we'll generate a new manifest in a second.
            foreach (var m in modules.Values)
            {
                // With deleteDependencies true, dependencies of the old version are removed too.
                // Any that are still needed are present in node_modules and are moved back in the
                // second pass.
                DeleteAllPackageFiles(installPath, m.Scope, m.Name, deleteDependencies: true);
            }

            foreach (var module in modules)
            {
                var moduleNode = module.Key;

                // Each module has its own file list, so its manifest holds only that module's
                // files, as paths relative to installPath.
                var moduleData = module.Value;
                // The destination is created before anything is moved, because MovePackageFile and
                // MoveAllFiles move into it directly.
                Directory.CreateDirectory(moduleData.Destination);

                var moduleFileList = new List<string>(); //used to generate a manifest

                //move the package file to its destination directory.
                MovePackageFile(installPath, moduleNode, moduleData.Destination,
                    moduleData.Scope, moduleData.Name, ref moduleFileList);

                //move all entries in the module path to the destination directory.
                MoveAllFiles(installPath, moduleNode, moduleData.Destination, ref moduleFileList);

                //create manifest file of list of files moved
                CreateManifestFile(installPath, moduleData.Scope, moduleData.Name, moduleData.Version, moduleFileList);

                //delete the old directory
                if (Directory.Exists(moduleNode))
                    Directory.Delete(moduleNode, true);
            }

            return r;
        }

        private string[] GetPackageManifestFiles(string installPath, string packageScope, string packageName)
        {
            string manifestFileName = string.Format("{0}-{1}-*.manifest", packageScope, packageName);
            if(Directory.Exists(installPath))
                return Directory.GetFiles(installPath, manifestFileName, SearchOption.TopDirectoryOnly);
            return null;
        }

        /// <summary>
        /// A fallback search of the whole tree for "&lt;scope&gt;.&lt;name&gt;.package.json". It
        /// returns the first hit in enumeration order, or null.
        /// </summary>
        private string FindPackageJsonFile(string installPath, string packageScope, string packageName)
        {
            string packageFileName = packageScope + "." + packageName + ".package.json";
            if (Directory.Exists(installPath))
            {
                var files = Directory.GetFiles(installPath, packageFileName, SearchOption.AllDirectories);
                if(files.Length != 0)
                    return files[0];
            }
            return null;
        }

        /// <summary>
        /// For every matching manifest, this deletes each listed file and prunes the directories it
        /// leaves empty. Before deleting a renamed package file, it reads that file's dependencies.
        /// It then deletes the manifest and recurses into scoped dependencies. Because the manifest
        /// is deleted before the recursion, a package reached again through a dependency cycle
        /// finds no manifest, and the recursion ends.
        /// </summary>
        private void DeleteAllPackageFiles(string installPath, string packageScope, string packageName, bool deleteDependencies)
        {
            var manifests = GetPackageManifestFiles(installPath, packageScope, packageName);
            if (manifests != null)
            {
                List<KeyValuePair<string[],string>> dependencies = new List<KeyValuePair<string[], string>>();

                foreach (var manifest in manifests)
                {
                    // Dependencies are gathered per manifest, so each version's own dependency
                    // list drives the recursion for that version.
                    dependencies.Clear();

                    //these only hold a list of relative paths of files within them
                    var lines = File.ReadAllLines(manifest);
                    foreach (var line in lines)
                    {
                        //make full path
                        var filename = Path.Combine(installPath, line);
                        if (File.Exists(filename))
                        {
                            // Only the renamed package file ends in ".package.json". Its
                            // dependencies must be read before the delete on the next line removes
                            // it.
                            if (deleteDependencies && filename.EndsWith(".package.json"))
                            {
                                //scan to get the dependencies list out of the package.json file before we kill it
                                GetPackageDependencies(filename, ref dependencies);
                            }

                            File.Delete(filename);
                        }

                        //delete directory if empty
                        DeleteAllPackageDirectories(Path.GetDirectoryName(filename), installPath);
                    }
                    File.Delete(manifest);

                    //uninstall all dependencies too if requested
                    if (deleteDependencies)
                    {
                        foreach (var pair in dependencies)
                        {
                            var scopeAndName = pair.Key;
                            // Only "@scope/name" dependencies split into two parts, so unscoped
                            // dependencies are not followed.
                            if (scopeAndName.Length > 1)
                                DeleteAllPackageFiles(installPath, scopeAndName[0], scopeAndName[1], deleteDependencies: true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks upward, deleting each directory that has no files or subdirectories, and stops at
        /// the first non-empty one or at installPath itself. The comparison is on full paths and
        /// ignores case. For example, after out/scripts/foo/a.gml is deleted, foo and then scripts
        /// are removed if empty, and out is kept.
        /// </summary>
        private void DeleteAllPackageDirectories(string dir, string installPath)
        {
            if (string.Equals(Path.GetFullPath(dir), Path.GetFullPath(installPath), StringComparison.OrdinalIgnoreCase))
                return;

            if (Directory.Exists(dir) && Directory.GetDirectories(dir).Length == 0 && Directory.GetFiles(dir).Length == 0)
            {
                Directory.Delete(dir);
                var parent = Path.GetFullPath(Path.Combine(dir, ".."));
                DeleteAllPackageDirectories(parent, installPath);
            }
        }

        private void GetPackageDependencies(string packageFilename, ref List<KeyValuePair<string[], string>> dependencies)
        {
            var jsonText = File.ReadAllText(packageFilename);
            dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonText);

            var deps = jsonData?.dependencies;
            if (deps != null)
            {
                foreach (dynamic dep in deps)
                {
                    var split = ((string)dep.Name).Split("/");
                    dependencies.Add(new KeyValuePair<string[],string>( split, (string)dep.Value ));
                }
            }
        }

        /// <summary>
        /// Looks up the auth token for a registry without asking NPM for it directly.
        /// NPM is only asked for its config to find the user config file, which is then
        /// parsed manually for an _authToken entry matching the registry host.
        /// </summary>
        /// <param name="registry"></param>
        /// <returns></returns>
        private (bool success, string authToken) NPMGetAuthToken(string registry)
        {
            // Both forms are matched against the config lines. Host leaves out the port, while
            // Authority includes it when the URL has one.
            var uri = new Uri(registry);
            //name can include port(:)
            var name = uri.Host;
            var authority = uri.Authority;

            string authToken = string.Empty;

            //find the location of the user config file from npm's config
            var (exitCode, json) = SysUtil.RunShellCommandGetOutput(Environment.CurrentDirectory, NPMPath + " config ls -l --json", false);
            if (exitCode == 0)
            {
                dynamic npmConfig = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
                if(npmConfig == null)
                {
                    return (success: false, authToken);
                }

                string userconfigLocation = npmConfig["userconfig"];
                // A missing or unset user config means no token. That is reported as failure with
                // an empty string.
                if(!string.IsNullOrEmpty(userconfigLocation) && File.Exists(userconfigLocation))
                {
                    var allLines = File.ReadAllLines(userconfigLocation);
                    foreach (var line in allLines)
                    {
                        // A line matches only in the exact form //<host>/:_authToken=<token>, with
                        // optional quotes around the token. The host part cannot contain '/', so a
                        // token stored for a registry path such as "//host/npm/:_authToken" is not
                        // matched. The token may contain only letters, digits, '=', '_', '.' and
                        // '-'.
                        var reg = new Regex("^\\/\\/([a-zA-Z0-9-.:]*)\\/\\:_authToken=\\\"?([a-zA-Z0-9=_.\\-]*)\\\"?$");
                        var matches = reg.Matches(line);
                        if (matches.Count == 1)
                        {
                            if ((matches[0].Groups.Count == 3))
                            {
                                var rName = matches[0].Groups[1].Value;
                                var token = matches[0].Groups[2].Value;
                                // The first line whose host part equals the registry host or
                                // authority wins, and later lines are not read.
                                if ((rName == name || rName == authority))
                                {
                                    authToken = token;
                                    return (success: true, authToken);
                                }
                            }
                        }
                    }
                }
            }

            return (success: false, string.Empty);
        }

        /// <summary>
        /// With both username and password, the login writes a fresh token into npm's user config,
        /// and that token is then read back. A failed login returns (false, ""). Without
        /// credentials, whatever token is already stored is returned.
        /// </summary>
        internal async Task<(bool success, string authToken)> GetAuthToken(string registry, string username, string password)
        {
			bool success = false;
			string authToken = string.Empty;

			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
			{
				bool login = await VerdaccioRegistryLogin(registry, username, password);
				if (login) {
					(success, authToken) = NPMGetAuthToken(registry);
				}
				else
				{
					Log.WriteError("Username and password were provided but login failed. If no login is required, remove them from the publish command. If the registry is not a verdaccio registry, you will need to log in to that registry manually");
				}
			}
			else
			{
				(success, authToken) = NPMGetAuthToken(registry);
			}

            return (success, authToken);
		}

        /// <summary>
        /// Removing node_modules and package-lock.json makes npm resolve from scratch, and ensures
        /// relocation sees only modules from this run.
        /// </summary>
        private void CleanModules(string installDir)
        {
			string moduleDir = Path.Combine(installDir, "node_modules");
            string lockFile = Path.Combine(installDir, "package-lock.json");
			if (Directory.Exists(moduleDir))
				Directory.Delete(moduleDir, true);
            if (File.Exists(lockFile))
                File.Delete(lockFile);
		}

        /// <summary>
        /// Fetches registryPackagesUrlPath relative to the registry, with a bearer token when one
        /// is stored and with any GM headers. It then accepts three response shapes: a JSON array
        /// of package objects keyed by "name", a search result whose "objects" entries each hold a
        /// "package", or a single package document. A failed HTTP status throws from
        /// GetStringAsync.
        /// </summary>
        internal override async Task<Dictionary<string,string>> GetAllAvailablePackages(string registryUrl, string registryPackagesUrlPath, string username, string password, string gmToken = null, string deviceId = null, string email = null)
        {
            // The success flag is ignored. A token is sent only if one was found, so an anonymous
            // registry still works.
            var (_, authToken) = await GetAuthToken(registryUrl, username, password);

			var packages = new Dictionary<string, string>();
            
            // This is standard Uri resolution: a path starting with '/' replaces any path in the
            // registry URL, and a relative path is resolved against its last '/'.
            var uri = new Uri(new Uri(registryUrl), registryPackagesUrlPath);
            HttpClient httpClient = new HttpClient();
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }
            AddGMHeaders(httpClient, gmToken, deviceId, email);
            var responseText = await httpClient.GetStringAsync(uri);
            
            dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(responseText);
            
            //first try the response as an array of package objects
            try
            {
                // ToObject to a list throws when the top level is an object rather than an array.
                // The catch then tries the other response shapes.
                foreach (dynamic pkg in (List<object>)jsonData.ToObject<List<object>>())
                {
                    string name = pkg.name;
                    packages.Add(name, pkg.ToString());
                }
            }
            catch
            {
                //the response may instead be a search result with an "objects" list, each holding a "package" object
                if (jsonData.objects != null)
                {
                    foreach (dynamic obj in (List<object>)jsonData.objects.ToObject<List<object>>())
                    {
                        string name = obj.package.name;
                        packages.Add(name, obj.package.ToString());
                    }
                }
                //or a single package document, in which case the last listed version is used
                else if (jsonData.versions != null)
                {
                    // Last() takes the final entry of the "versions" object in document order, and
                    // returns it under the fixed key "package.json".
                    var versions = (Dictionary<string, object>)jsonData.versions.ToObject<Dictionary<string, object>>();
                    var lastVersion = versions.Last();
                    packages.Add("package.json", lastVersion.Value.ToString());
                }
                else
                {
                    // Any other object is returned unchanged under "package.json".
                    packages.Add("package.json", responseText);
                }
            }
            
            return packages;
        }

        internal override async Task<string> GetPackageInfo(string registryUrl, string packageName, string version, string username, string password, string gmToken = null, string deviceId = null, string email = null)
        {
			var (_, authToken) = await GetAuthToken(registryUrl, username, password);

			Uri baseUri = new Uri(registryUrl);
            //packageName is in @scope/package format here, which is annoying as hell for file urls
            string packageUrl = packageName + "/" + version;

            Uri uri = new Uri(baseUri, packageUrl);
            HttpClient httpClient = new HttpClient();
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }
            AddGMHeaders(httpClient, gmToken, deviceId, email);
            return await httpClient.GetStringAsync(uri);
        }

        /// <summary>
        /// Fetches the full registry document for the package, with every version, and returns the
        /// text unparsed.
        /// </summary>
        internal override async Task<string> GetPackageVersionsInfo(string registryUrl, string packageName, string username, string password, string gmToken = null, string deviceId = null, string email = null)
        {
            var (_, authToken) = await GetAuthToken(registryUrl, username, password);

            var uri = new Uri(new Uri(registryUrl), packageName);
            HttpClient httpClient = new HttpClient();
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }
            AddGMHeaders(httpClient, gmToken, deviceId, email);
            return await httpClient.GetStringAsync(uri);
        }

        /// <summary>
        /// Returns the keys of the document's "versions" object in document order, for example
        /// ["1.0.0", "1.1.0"].
        /// </summary>
        internal override async Task<List<string>> GetAllPackageVersions(string registryUrl, string packageName, string username, string password, string gmToken = null, string deviceId = null, string email = null)
        {
            var (_, authToken) = await GetAuthToken(registryUrl, username, password);
            
            List<string> versions = new List<string>();

            var uri = new Uri(new Uri(registryUrl), packageName);
            HttpClient httpClient = new HttpClient();
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
            }
            AddGMHeaders(httpClient, gmToken, deviceId, email);
            var responseText = await httpClient.GetStringAsync(uri);
            
            dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(responseText);
            var verdaccioPackageVersions = (Dictionary<string, object>)jsonData.versions.ToObject<Dictionary<string, object>>();

            var versionKeys = verdaccioPackageVersions.Keys;
            foreach (string key in versionKeys)
            {
                versions.Add(key);
            }
            return versions;
		}

        internal override string GetInstalledPackageJsonFile(string installRoot, string scopedPackageName)
        {
            ParseScopedName(scopedPackageName, out string packageScope, out string packageName);

            string packageFile = null;
            //because gmp represents the manifest as an array, but node uses maps and objects
            var manifestFiles = GetPackageManifestFiles(installRoot, packageScope, packageName);
            if (manifestFiles != null)
            {
                foreach (string manifestFile in manifestFiles)
                {
                    {
                        foreach (var line in File.ReadAllLines(manifestFile))
                        {
                            var trueFileName = Path.Combine(installRoot, line);

                            if (File.Exists(trueFileName) &&
                                Path.GetFileName(trueFileName) == packageScope + "." + packageName + ".package.json")
                            {
                                packageFile = trueFileName;
                                // The inner break ends the scan of one manifest, and the check
                                // after the block then stops the loop over the remaining
                                // manifests.
                                break;
                            }
                        }
                    }
                    if (packageFile != null)
                        break;
                }
            }

            if(packageFile == null)
                packageFile = FindPackageJsonFile(installRoot, packageScope, packageName);

            return packageFile ?? string.Empty;
        }

        internal object DeserializeInstalledPackageJsonFile(string packageJsonFile)
        {
            // The empty string GetInstalledPackageJsonFile returns for a missing package fails
            // this check, so "not installed" comes back as null.
            if (!Path.Exists(packageJsonFile))
                return null;

            var jsonText = File.ReadAllText(packageJsonFile);
            dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonText);
            return jsonData;
        }

        internal object GetInstalledPackageJsonFileFromManifest(string installRoot, string manifestFile)
        {
            //because gmp represents the manifest as an array, but node uses maps and objects
            string packageFile = null;
            // Takes the first listed file that exists and ends in ".package.json". MovePackageFile
            // adds that entry to the list before any other file.
            var lines = File.ReadAllLines(manifestFile);
            foreach (var line in lines)
            {
                var trueFileName = Path.Combine(installRoot, line);

                if (File.Exists(trueFileName) &&
                    trueFileName.EndsWith(".package.json"))
                {
                    packageFile = trueFileName;
                    break;
                }
            }

            if (packageFile != null)
            {
                var jsonText = File.ReadAllText(packageFile);
                dynamic jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonText);
                return jsonData;
            }
            return null;
        }

        internal override string GetInstalledPackageVersion(string installRoot, string scopedPackageName)
        {
            string packageFile = GetInstalledPackageJsonFile(installRoot, scopedPackageName);

            dynamic jsonData = DeserializeInstalledPackageJsonFile(packageFile);
            if (jsonData != null)
            {
                // Gives the "version" field of the installed package file, or null when the
                // package or that field is absent.
                return jsonData?.version;
            }
            return null;
        }

        internal override List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion)
        {
            // Each top-level call starts its own visited set, so separate queries do not affect
            // each other.
            return GetInstalledPackageDependencies(installRoot, packageVersion, new HashSet<string>());
        }

        /// <summary>
        /// Finds the installed packages that satisfy the package's dependency ranges, then recurses
        /// into each one depth-first. A dependency is left out when its range does not parse as npm
        /// syntax, when it is not installed, or when its installed version is out of range. For
        /// example, "^1.2.0" keeps an installed 1.4.0 and leaves out 2.0.0. Dependencies are read
        /// only when the package file also has a "version" field.
        /// </summary>
        private List<PackageAndVersion> GetInstalledPackageDependencies(string installRoot, PackageAndVersion packageVersion, HashSet<string> visited)
        {
            List<PackageAndVersion> packages = new List<PackageAndVersion> { };

            string packageFile = GetInstalledPackageJsonFile(installRoot, packageVersion.ScopedName);

            dynamic jsonData = DeserializeInstalledPackageJsonFile(packageFile);
            if (jsonData != null)
            {
                var deps = jsonData?.dependencies;
                Semver.SemVersionRange versionRange = default;
                if (deps != null)
                {
                    string nextVersions = jsonData.version;
                    if (nextVersions != null)
                    {
                        // The dependencies object is converted to JSON text and read back as a
                        // name-to-range map, for example {"@s/bar": "^1.2.0"}.
                        Dictionary<string, string> dependencyObjects = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(deps.ToString());
                        foreach(var pair in dependencyObjects)
                        {
                            if (Semver.SemVersionRange.TryParseNpm(pair.Value, out versionRange))
                            {
                                var localVersion = GetInstalledPackageVersion(installRoot, pair.Key);
                                if (localVersion != null)
                                {
                                    try
                                    {
                                        //semver, npm notation
                                        var installedVersion = Semver.SemVersion.Parse(localVersion);
                                        if (installedVersion.Satisfies(versionRange))
                                        {
                                            PackageAndVersion pv = new PackageAndVersion
                                            {
                                                ScopedName = pair.Key,
                                                Version = localVersion
                                            };
                                            packages.Add(pv);
                                        }
                                    }
                                    catch(FormatException ae)
                                    {
                                        Console.WriteLine($"Invalid version for package {pair.Key} {localVersion.ToString()} : {ae.Message}");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            List<PackageAndVersion> ret = new List<PackageAndVersion>();
            foreach(var entry in packages)
            {
                // ret.Contains keeps an entry from being added twice when it is reached directly
                // and also through another dependency.
                if(!ret.Contains(entry))
                    ret.Add(entry);

                // The visited key is "name@version", and it is shared across the whole traversal.
                // Each package version is expanded only once, which also ends recursion on
                // dependency cycles.
                if (!visited.Add(entry.ScopedName + "@" + entry.Version))
                    continue;

                var dependencies = GetInstalledPackageDependencies(installRoot, entry, visited);
                ret.AddRange(dependencies.Where(x=> !ret.Contains(x)));
            }

            return ret;
        }

        /// <summary>
        /// Walks every top-level manifest, reads its package's name and version, and maps that pair
        /// to its resolved installed dependencies. Manifests whose package file is missing or lacks
        /// a name or version are skipped. When two manifests give the same pair, the first one is
        /// kept.
        /// </summary>
        internal override Dictionary<PackageAndVersion, List<PackageAndVersion>> GetAllInstalledPackageDependencies(string installRoot)
        {
            Dictionary<PackageAndVersion, List<PackageAndVersion>> ret = new Dictionary<PackageAndVersion, List<PackageAndVersion>>() { };

            var files = Directory.GetFiles(installRoot, "*.manifest", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                dynamic jsonData = GetInstalledPackageJsonFileFromManifest(installRoot, file);
                if(jsonData != null)
                {
                    string name = jsonData.name;
                    string version = jsonData.version;
                    if (name != null && version != null)
                    {
                        PackageAndVersion pv = new PackageAndVersion
                        {
                            ScopedName = name,
                            Version = version
                        };

                        List<PackageAndVersion> list = GetInstalledPackageDependencies(installRoot, pv);
                        if (!ret.ContainsKey(pv))
                        {
                            ret.Add(pv, list);
                        }
                    }
                }
            }
            return ret;
        }
        
        private void CreateManifestFile(string installPath, string moduleScope, string moduleName, string versionString, List<string> list)
        {
            // Builds "<scope>-<name>-<version>.manifest", for example "@s-foo-1.2.0.manifest",
            // which is the form GetPackageManifestFiles searches for.
            string modulesManifestFunc(string installDir, string moduleScope, string moduleName, string versionText) =>
			   string.Format("{0}-{1}-{2}.manifest", moduleScope, moduleName, versionText);

			string manifestFile = modulesManifestFunc(installPath, moduleScope, moduleName, versionString);
            string manifestFilePath = Path.Combine(installPath, manifestFile);
            if (Directory.Exists(manifestFilePath))
                File.Delete(manifestFilePath);
            // Writes one path per line, relative to installPath and joined with "\n". WriteAllText
            // replaces any earlier manifest of the same name.
            File.WriteAllText(manifestFilePath, string.Join("\n", list.ToArray()));
        }

        /// <summary>
        /// Renames the module's package.json to "&lt;scope&gt;.&lt;name&gt;.package.json" in the
        /// destination, so several packages can share a folder and can later be found by name. When
        /// package.json is missing, an error is logged, nothing is recorded, and the rest of the
        /// module is still moved.
        /// </summary>
        private static void MovePackageFile(string installPath, string source, string destination, string moduleScope, string moduleName, ref List<string> list)
        {
            var packageFile = Path.Combine(source, "package.json");
            var newPackageFileName = Path.Combine(destination, moduleScope + "." + moduleName + ".package.json");
            if (!File.Exists(packageFile))
            {
                Log.WriteError("missing package file '{0}' for module '{1}'", packageFile, moduleName);
                return;
            }
            // File.Move without overwrite throws if the target exists, so an existing file is
            // deleted first.
            if (File.Exists(newPackageFileName))
            {
                Log.WriteLine("package file '{0}' for module '{1}/{2}' already exists. file will be removed", newPackageFileName, moduleScope, moduleName);
                File.Delete(newPackageFileName);
            }
            // The path is recorded before the move and comes first in the list, which
            // GetInstalledPackageJsonFileFromManifest depends on.
            list.Add(Path.GetRelativePath(installPath, newPackageFileName));
            File.Move(packageFile, newPackageFileName);
        }

        /// <summary>
        /// Moves files into the destination, overwriting existing ones, and records each one
        /// relative to installPath at most once. It then recurses into subdirectories. The source
        /// tree keeps empty directories, which ReformatModules deletes afterwards.
        /// </summary>
        private static void MoveAllFiles(string installPath, string source, string destination, ref List<string> list)
        {
            foreach (var file in Directory.GetFiles(source))
            {
                var fileName = Path.GetFileName(file);
                var newNodeName = Path.Combine(destination, fileName);

                var relative = Path.GetRelativePath(installPath, newNodeName);
                if(!list.Contains(relative))
                    list.Add(relative);

                File.Move(file, newNodeName, true);
            }

            //gmpm: node_modules -> gmpm_node_modules due to cleaning issues otherwise
            foreach (var dir in Directory.GetDirectories(source))
            {
                var dirName = Path.GetFileName(dir);
                if (dirName == "gmpm_node_modules")
                    dirName = "node_modules";

				// An existing directory is merged into rather than replaced. The error is only
				// logged, and the files are still moved into it.
				var newNodeDirName = Path.Combine(destination, dirName);
                if (!Directory.Exists(newNodeDirName))
                {
                    Directory.CreateDirectory(newNodeDirName);
                }
                else
                    Log.WriteError("merging directories '{0}' and '{1}'", dir, newNodeDirName);
                MoveAllFiles(installPath, dir, newNodeDirName, ref list);
            }
        }

        /// <summary>
        /// Each pair becomes a line of the form "name" : "version", and the lines are joined with a
        /// comma, a newline and two tabs inside the template's dependencies block. The template's
        /// doubled braces are string.Format escapes. An empty dictionary gives an empty
        /// dependencies object.
        /// </summary>
        internal override string CreateProjectPackageFile(Dictionary<string,string> packageNamesToVersion, string projectName)
        {
            var dependencyList = new List<string>();
			foreach (var p in packageNamesToVersion)
			{
				dependencyList.Add($"\"{p.Key}\" : \"{p.Value}\"");
			}
			return string.Format(TemplatePackageFileText, projectName, string.Join(",\n\t\t", dependencyList));
		}
        
        internal override int Shutdown()
        {
            // Nothing is held open between calls, since the proxy and the HTTP clients are scoped
            // to single operations, so there is nothing to release.
            return 0;
        }

        /// <summary>
        /// Matches any whitespace, a double or single quote, a backtick, or one of $ ; &amp; | &lt;
        /// &gt; ( ) ^ %.
        /// </summary>
        static readonly Regex UnsafeShellCharacters = new Regex(@"[\s""'`$;&|<>()^%]");

        static bool IsShellSafe(string value)
        {
            // A null or empty value passes. Any one character from the class makes the value fail,
            // so "a b" and "a;b" are refused and "@s/foo" passes.
            return string.IsNullOrEmpty(value) || !UnsafeShellCharacters.IsMatch(value);
        }
    }
}
