/*
 * Uploads a packaged zip to the OperaGX server as multipart form data, picking the game or mod
 * endpoint from the package type. It then polls the post until the post finishes, is interrupted,
 * is cancelled or times out. ContentFactory must be set before Upload, because it builds the HTTP
 * content and can report interruption through OnContentReadingInterrupted. That callback sets
 * contentStreamReadingStatus, which the wait loop reads. On success the response's "data" object
 * is applied to the game or mod settings after the next layout pass. On failure the status and
 * error code are output and passed to the request handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.Settings.OperaGxSync;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.Build
{
    sealed class OperaGxUploadGameStrategy : IOperaGxUploadGameStrategy
    {
        private readonly string serverURL;
        private readonly string filename;
        private readonly IOperaPackageProgram packageProgram;
        private readonly OperaAuthorization operaAuth;
        /// <summary>
        /// Receives the status code and body of every failed upload.
        /// </summary>
        private readonly IOperaGxRequestHandlerStrategy requestHandler = new OperaGxProjectGuidTakenRequestHandler();


        /// <summary>
        /// Reset to Ok at the start of each Upload; set to Interrupted by the content callback or
        /// by any exception in the wait and response handling.
        /// </summary>
        public ContentStreamReadingStatus contentStreamReadingStatus { get; private set; }
        public IOperaGxContentFactory ContentFactory { get; set; }
        

        public OperaGxUploadGameStrategy(string serverURL, string filename, IOperaPackageProgram packageProgram, OperaAuthorization opAuth)
        {
            this.serverURL = serverURL;
            this.filename = filename;
            this.packageProgram = packageProgram;
            this.operaAuth = opAuth;
        }

        public bool Upload(Preferences.OperaGXPackageChoice _packageType)
        {
            Dictionary<string, object> game = null;
            bool gameOrModUploadSuccessfull = false;
            // Only the Game choice takes the game path; every other choice, wallpaper included,
            // goes to the mod endpoint with mod options.
            var isGameUpload = _packageType == Preferences.OperaGXPackageChoice.OperaGXPackage_Game;
            var allOptions = Common.GetPlatformOptions<GMOperaGXOptions>().adapter<GMOperaGXOptionsAdapter>();
            var options = isGameUpload ? allOptions.GameOptions : allOptions.ModOptions;
            var settingMediator = isGameUpload ? OperaGxSettingsMediator.Game : OperaGxSettingsMediator.Mod;
            // The reset happens before the content is created, so an interruption left over from a
            // previous upload cannot end this one.
            contentStreamReadingStatus = ContentStreamReadingStatus.Ok;


        
            var httpClient = HttpUtil.CreateHttpClient();

            // The client never times out; waiting is bounded instead by the loop's own counter and
            // by the cancellation checks.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", operaAuth.OAUTH2_access_token));


            var multiformDataContent = new MultipartFormDataContent();
            // The whole file is read into memory; the stream below wraps these same bytes, and the
            // byte-array factory uses the array directly.
            var contentBytes = FileIO.ReadDataFile(filename);


            using (var ms = new MemoryStream(contentBytes))
            {
                var content = ContentFactory.CreateContent(ms, contentBytes, OnContentReadingInterrupted);

                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/zip");
                multiformDataContent.Add(content, "file", Path.GetFileName(filename));

                packageProgram.Output("operagx_out_uploading");
                string version = VersionToUpload(options);
                // Both branches take options.guid; the options object itself already differs
                // between game and mod.
                string id = isGameUpload ? options.guid : options.guid;
                // The project guid is used only in the game request.
                string projectId = Common.GetPlatformOptions<GMMainOptions>().option_gameguid;

                string request;
                if (isGameUpload)
                {
                    // Paths are appended to serverURL with no separator, so the URL must end in a
                    // slash. For example, guid G, project P and version V give serverURL +
                    // "gms/v3/games/G/bundles?projectId=P&version=V".
                    request = string.Format("{0}gms/v3/games/{1}/bundles?projectId={2}&version={3}", serverURL, id, projectId, version);
                }
                else
                {
                    // A wallpaper becomes type "live-wallpaper"; any other mod choice becomes
                    // "game-strip".
                    string modType = _packageType == Preferences.OperaGXPackageChoice.OperaGXPackage_Wallpaper ? "live-wallpaper" : "game-strip";
                    request = string.Format("{0}gms/mods/{1}/bundles?type={2}&version={3}", serverURL, id, modType, version);
                }

                var postCancellation = new CancellationTokenSource();
                var postTask = httpClient.PostAsync(request, multiformDataContent, postCancellation.Token);

                Log.WriteLine(eLog.Info, "GXC_Upload: Start Wait Loop");
                // A budget in milliseconds reduced by 1000 per pass. Each pass waits up to one
                // second, so the 10,000 passes allowed come to roughly 10,000 seconds, about 2.8
                // hours.
                int timeout = 10000000;

                try
                {
                    // Wait returns true once the post completes. A faulted post throws out of Wait
                    // into the catch below.
                    while (contentStreamReadingStatus != ContentStreamReadingStatus.Interrupted && !postTask.Wait(1000))
                    {
                        Thread.Sleep(1);

                        if (contentStreamReadingStatus == ContentStreamReadingStatus.Interrupted)
                        {
                            break;
                        }

                        // Shutdown, project close and cancellation stop the waiting. A request
                        // still pending after the loop is cancelled rather than awaited.
                        if (IDE.Exiting || IDE.ProjectClosing || (packageProgram.CancelTokenOperaGx != null && packageProgram.CancelTokenOperaGx.IsCancellationRequested))
                        {
                            Log.WriteLine(eLog.Info, "GXC Upload Exiting");
                            packageProgram.Output("operagx_out_upload_exiting");
                            break;
                        }
                        // This line is reached only after a full one-second wait that did not
                        // complete, so each decrement matches about one second.
                        timeout -= 1000;
                        if (timeout <= 0)
                        {
                            Log.WriteLine(eLog.Info, "GXC Upload Timeout");
                            packageProgram.Output("operagx_out_upload_timeout");
                            break;
                        }
                    }
                    Log.WriteLine(eLog.Info, "GXC_Upload: End Wait Loop");
                    HttpResponseMessage response = null;
                    // An interrupted read returns false straight away, before the response is
                    // examined.
                    if (contentStreamReadingStatus == ContentStreamReadingStatus.Interrupted)
                    {
                        return false;
                    }

                    if (!postTask.IsCompleted)
                    {
                        postCancellation.Cancel();
                        return false;
                    }

                    // The task is known to be complete here. Result on a faulted task throws,
                    // which lands in the catch below.
                    response = postTask.Result;

                    gameOrModUploadSuccessfull = response.IsSuccessStatusCode;
                    if (gameOrModUploadSuccessfull)
                    {
                        string responsebody = response.Content.ReadAsStringAsync().Result;
                        packageProgram.Output("operagx_out_upload_success");
                        Log.WriteLine(eLog.Info, "GXC_Upload: responsebody={0}", responsebody);
                        if (!string.IsNullOrEmpty(responsebody))
                        {
                            Dictionary<string, object> responseObj = JsonHelper.DeserializeObject(responsebody);
                            if (responseObj.ContainsKey("data"))
                            {
                                // A missing key in "data" throws, and the catch below then marks
                                // the status Interrupted. The return value stays true because
                                // success was already recorded.
                                game = responseObj["data"] as Dictionary<string, object>;

                                string name;
                                string id1;
                                string lang;

                                // Game replies carry name, id and lang; mod replies carry title
                                // and modId. Both kinds must contain the three URL fields read
                                // below.
                                if (isGameUpload)
                                {
                                    name = game["name"].ToString();
                                    id1 = game["id"].ToString();
                                    lang = game["lang"].ToString();
                                }
                                else
                                {
                                    name = game["title"].ToString();
                                    id1 = game["modId"].ToString();
                                }
                                string privateurl = game["internalShareUrl"].ToString();
                                string editUrl = game["editUrl"].ToString();
                                string publicurl = game["publicShareUrl"].ToString();
                                packageProgram.EditUrlOperaGx = editUrl;
                                // The settings update runs once, after the next window layout
                                // pass, instead of inside this upload call.
                                WindowManager.OnPostLayout.DoOnce(() =>
                                {
                                    settingMediator.UpdateOptions(game);
                                });
                            }
                        }
                    }
                    else
                    {
                        packageProgram.Output("operagx_out_upload_failed");

                        var responseBody = response.Content.ReadAsStringAsync().Result;
                        var errorCode = GXErrorHelper.ExtractErrorCode(responseBody);
                        // A code X becomes "'X'"; with no code the suffix is empty.
                        var errorCodeToString = string.IsNullOrEmpty(errorCode) ? string.Empty : $"'{errorCode}'";

                        // {0:D} prints the status code's number and {0:F} its name, for example
                        // "404 - NotFound".
                        packageProgram.Output("Status code from server : {0:D} - {0:F} {1}", response.StatusCode, errorCodeToString);
                        Log.WriteLine(eLog.Info, "FAILED UPLOAD : response from Game Upload - {0}", responseBody);

                        requestHandler.TryHandle(response.StatusCode, responseBody);
                    }
                    Log.WriteLine(eLog.Info, "POST for Game Upload - {0}", response.RequestMessage.RequestUri);
                }
                catch (Exception exception)
                {
                    Log.WriteLine(eLog.Error, "Exception inside the post async task");
                    Log.WriteLine(eLog.Error, "Exception: {0}%", exception);
                    // Exceptions are logged and marked as an interruption. The method then returns
                    // whatever success value was recorded before the throw.
                    contentStreamReadingStatus = ContentStreamReadingStatus.Interrupted;
                }
            }

            return gameOrModUploadSuccessfull;
        }

        string VersionToUpload(IGXOptionAccessor _gxOptionsAccess)
        {
            return _gxOptionsAccess.next_version.ToString().Replace('.', '.');
        }

        private void OnContentReadingInterrupted()
        {
            // Passed to the content factory as its interruption callback; the wait loop checks
            // this status on each pass and stops.
            contentStreamReadingStatus = ContentStreamReadingStatus.Interrupted;
        }
    }
}
