/*
 * Uploads a finished bug-report zip with an HTTP PUT to the upload URL the issue server returned,
 * reports its progress, and offers a retry when it fails. DoUploadBugReport is the entry point. It
 * fires UploadStartedCB and awaits UploadBugReport, which streams the zip through one shared
 * HttpClient while progressTracker polls the file position on a separate task. It then moves to
 * the UI thread to fire UploadCompleteCB and, on failure, shows ShowUploadFailDialog. A retry from
 * that dialog may switch to the fallback zip and runs DoUploadBugReport again, with the same token
 * and the same deadline.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.BugReporter
{
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
        private class BugReportUploader
        {
            private int s_testUploadFail = 0;
            /// <summary>
            /// The owner assigns these callbacks after construction and may reset them to null;
            /// every call uses ?.Invoke, so a detached owner is skipped. UploadProgressCB is called
            /// on the progress task, not on the UI thread.
            /// </summary>
            public Action UploadStartedCB;
            public Action<bool> UploadCompleteCB;
            public Action<int> UploadProgressCB;
            private string uploadURL;
            private string zipFile;
            private string strIssue;
            private string issueLink;
            private int desktopID = -1;
            private DateTime maxTime;
            private string crashDumpFile;
            /// <summary>
            /// The zip without the project, used on retry. When it is null or empty, a retry sends
            /// the same zip again.
            /// </summary>
            private string fallbackZipFile;

            public BugReportUploader(string _uploadURL, string _zipPath, string _strIssue, string _linkUrl, int _desktopId, string _dumpFile, string _fallbackZipPath)
            {
                // Set once here, so every retry shares one 15-minute window counted from when the
                // success dialog created this uploader.
                maxTime = DateTime.Now + TimeSpan.FromMinutes(15);

                uploadURL = _uploadURL;
                zipFile = _zipPath;
                strIssue = _strIssue;
                issueLink = _linkUrl;
                desktopID = _desktopId;
                crashDumpFile = _dumpFile;
                fallbackZipFile = _fallbackZipPath;
            }

            /// <summary>
            /// One client shared by all uploaders. Its 20-minute timeout limits a single PUT and is
            /// separate from the 15-minute retry deadline.
            /// </summary>
            static private readonly HttpClient httpClient = HttpUtil.CreateHttpClient(includeCookieContainer: true, timeout: new TimeSpan(hours: 0, minutes: 20, seconds: 0));

            /// <summary>
            /// The method is async void, so callers can't await it and results come back only
            /// through the callbacks. The first await covers the whole PUT; everything after it is
            /// queued onto the UI thread.
            /// </summary>
            public async void DoUploadBugReport(CancellationToken _cancelToken)
            {
                UploadStartedCB?.Invoke();
                bool success = await UploadBugReport(_cancelToken);

                // A cancelled PUT throws inside UploadBugReport and comes back as a failure.
                // Checking the token here keeps the completion callback and the retry dialog from
                // appearing after a cancel.
                if (_cancelToken.IsCancellationRequested)
                {
                    // already destroyed
                    return;
                }

                WindowManager.OnPostInput.DoOnce(() =>
                {
                    UploadCompleteCB?.Invoke(success);
                    if (ms_currentWindow != null)
                    {
                        IDE.WindowManager.SetFocus(ms_currentWindow);
                    }
                    if (!success)
                    {
                        // Past maxTime the dialog gets a null retry callback, which selects the
                        // no-retry layout.
                        if (DateTime.Now > maxTime)
                        {
                            // give up after some time
                            ShowUploadFailDialog(null);
                        }
                        else
                        {
                            ShowUploadFailDialog(() =>
                            {
                                if (!string.IsNullOrEmpty(fallbackZipFile))
                                {
                                    Log.WriteLine(eLog.Error, "BugReporter: Attempting fallback zip: " + fallbackZipFile);
                                    // The switch is permanent for this uploader, so later retries
                                    // and the dialog's file link also use the fallback zip.
                                    zipFile = fallbackZipFile;
                                }

                                // Starts again from the top, firing UploadStartedCB again. The
                                // same token means a later cancel still stops it.
                                DoUploadBugReport(_cancelToken);
                            });
                        }
                    }
                    else if (!string.IsNullOrEmpty(crashDumpFile))
                    {
                        // delete this temp file (the zip has our copy)
                        FileSystem.DeleteFile(crashDumpFile);
                    }
                });
            }

            /// <summary>
            /// Returns true only when the server answers the PUT with a success status. Any
            /// exception, including cancellation, gives false. The console message is queued for
            /// the UI thread and may print after the caller already has the result.
            /// </summary>
            private async Task<bool> UploadBugReport(CancellationToken _cancelToken)
            {
                string outMsg = string.Empty;
                string errorMsg = null;

                bool success = false;

                var startInfo = Language.GetString("BugReport_Uploading");
                UploadProgressCB?.Invoke(0);
                StudioConsole.WriteLine(startInfo);

                bool keepTracking = true;

                FileStream fs = null;
                try
                {
                    var resp = string.Empty;

                    // StreamContent reads this stream directly, so its Position is what
                    // progressTracker watches. The stream is closed in finally.
                    fs = System.IO.File.OpenRead(zipFile);
                    var streamContent = new StreamContent(fs);
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/zip");

                    // keepTracking is a local captured by this lambda, so the ref parameter points
                    // at the captured variable. The assignment in finally is what ends the tracker
                    // loop.
                    var progressTask = new Task(() => { progressTracker(fs, ref keepTracking); });
                    progressTask.Start();

                    var response = await httpClient.PutAsync(uploadURL, streamContent, _cancelToken);
                    // A failure status is not an exception, so the body is read in both cases and
                    // kept as the error text.
                    success = response.IsSuccessStatusCode;

                    resp = await response.Content.ReadAsStringAsync();

                    if (!success)
                    {
                        errorMsg = resp;
                    }
                }
                catch (WebException e)
                {
                    errorMsg = e.Message;
                    Log.WriteLine(eLog.Error, "BugReport: upload failed for {0} : {1}", strIssue, errorMsg);
                    if (e.Response != null)
                    {
                        using (Stream data = e.Response.GetResponseStream())
                        {
                            using (StreamReader sdr = new StreamReader(data))
                            {
                                errorMsg = sdr.ReadToEnd();
                                Log.WriteLine(eLog.Error, errorMsg);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                    Log.WriteLine(eLog.Error, "Bug report upload failed. Exception: " + e?.ToString());
                }
                finally
                {
                    // Runs on every path: it stops the tracker on its next check and closes the
                    // zip so a retry can open it again.
                    keepTracking = false;
                    fs?.Dispose();
                }

                // update message on main thread
                WindowManager.OnPostInput.DoOnce(() =>
                {
                    Command.execute("open_output_panel");
                    string statusStr = success ? "BugReport_UploadSuccess" : "BugReport_UploadFail";
                    outMsg = Language.GetString(statusStr, strIssue);
                    StudioConsole.WriteLine(outMsg);
                    if (errorMsg != null)
                    {
                        StudioConsole.WriteLine(errorMsg);
                    }
                });

                return success;
            }

            /// <summary>
            /// Polls every 100 ms until keepTracking turns false and reports only when the rounded
            /// percentage changes. Example: Position 5,242,880 of Length 20,971,520 gives
            /// Math.Round(25.0) = 25, and nothing more is reported until that value differs.
            /// </summary>
            private void progressTracker(FileStream streamToTrack, ref bool keepTracking)
            {
                int lastProgress = -1;
                while (keepTracking)
                {
                    int progressPC = (int)Math.Round(100.0d * ((double)streamToTrack.Position / streamToTrack.Length));
                    if (progressPC != lastProgress)
                    {
                        UploadProgressCB?.Invoke(progressPC);
                    }
                    lastProgress = progressPC;
                    // I/O thread sleep
                    Thread.Sleep(100);
                }
            }

            /// <summary>
            /// A non-null _retryCallback selects the layout with a retry button. Returns the
            /// window, or null if building it threw, in which case any partly built window is
            /// destroyed.
            /// </summary>
            private Window ShowUploadFailDialog(Action _retryCallback)
            {
                Window win = null;
                var retryAvailable = _retryCallback != null;
                try
                {
                    var retLayout = LayoutManager.CreateLayout(retryAvailable ? "BugReport_UploadError2" : "BugReport_UploadError_NoRetry2");
                    win = retLayout[0] as Window;
                    var cancelButton = win.FindGadget<Button>("btn_cancel");
                    var retryButton = win.FindGadget<Button>("btn_retry");

                    var errMessage = win.FindGadget<Label>("label_error");
                    var linkMessage = win.FindGadget<EmbeddedLinkLabel>("file_link_label");
                    var attachLink = win.FindGadget<EmbeddedLinkLabel>("attach_retry_label");

                    cancelButton.OnButtonClick.DoEveryTime(() =>
                    {
                        win.Destroy();
                    });

                    if (retryButton != null)
                    {
                        retryButton.OnButtonClick.DoEveryTime(() =>
                        {
                            _retryCallback?.Invoke();
                            win.Destroy();
                        });
                    }

                    var fileName = FileAPIPath.GetFileName(zipFile);
                    errMessage.LocalisationArguments = new string[] { strIssue };
                    linkMessage.LocalisationArguments = new string[] { fileName };
                    // Without an issue link, the retry case uses the retry caption and the
                    // no-retry case hides the label. With a link, the no-retry case uses the
                    // attach caption, the retry case keeps the layout caption, and the link is
                    // passed as the argument.
                    if (string.IsNullOrEmpty(issueLink))
                    {
                        if (retryAvailable)
                        {
                            attachLink.LocalisationCaption = "BugReport_UploadFailRetry";
                        }
                        else
                        {
                            attachLink.RequestDisabled = true;
                        }
                    }
                    else
                    {
                        if (!retryAvailable)
                        {
                            attachLink.LocalisationCaption = "BugReport_UploadFail_Attach";
                        }
                        attachLink.LocalisationArguments = new string[] { issueLink };
                    }
                    // Opens the location of whichever zip is current, which after a fallback retry
                    // is the fallback zip.
                    linkMessage.OnLinkClick = (_linkIndex) =>
                    {
                        FileAPI.FileSystem.OpenLocation(zipFile);
                    };

                    IDE.WindowManager.AddWindow(win, false, false, desktopID);
                    IDE.WindowManager.SetFocus(win);
                }
                catch (Exception exc)
                {
                    Log.WriteLine(eLog.Error, "BugReport:ShowUploadFailDialog exception :{0}", exc.Message);
                    win?.Destroy();
                    win = null;
                }
                return win;
            }
        }
    }
}
