/*
 * Runs the bug-package flow. A single module instance shows either a sign-in dialog or a form
 * where the user picks whether to include the open project and attaches files. On submit it
 * gathers logs, settings, output text and attachments into a temp directory, can zip the project
 * with selected prefabs, and compresses everything into one archive. It then asks a server for an
 * upload URL and PUTs the archive there while a progress window reports each stage. Background
 * work hands results back through WindowManager.OnPostInput, and one CancellationTokenSource
 * shared by every stage lets the progress window's cancel button stop them.
 */
using CorePlugins.Attributes;
using Core.CoreOS;
using Core.CoreOS.FileAPI;
using Core.CoreOS.System;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using global::SolbeTec.FileAPI;
using global::SolbeTec.GUI;
using global::SolbeTec.GUI.Gadgets;
using global::SolbeTec.GUI.Styles;
using global::SolbeTec.KeyboardShortcuts;
using global::SolbeTec.Resources;
using global::SolbeTec.Utils;

using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.BugReporter
{
    [Module("Create Bug Package Module", "Create a Bug Package")]
    public partial class CreateBugPackageModule : IProvideIDE, IDisposable, IShortcutContext
    {
        protected ModulePackage m_ide;
        /// <summary>
        /// Only ever set by Dispose(bool); no resources are released through it.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// The live module, if any. Initialise uses it to refuse a second activation, and Shutdown
        /// clears it so the module can be opened again.
        /// </summary>
        private static CreateBugPackageModule ms_instance;

        /// <summary>
        /// The sign-in dialog or the create form, whichever is shown; null once the create form is
        /// destroyed or Shutdown runs.
        /// </summary>
        private Window m_window;
        private Grid mGridAttach;
        private ComboBox mIncludeProjectCombo;
        private Label mIncludeProjectLabel;
        private GUIBase mIncludeProjectHelpIcon;
        private GUIBase mAttachPanel;
        private StackPanel mFileItemStack;
        private GUIBase mFileItemPanel;
        private Button mBtnSubmit;
        private Label mWarningLabel;

        /// <summary>
        /// Staging folder that collects every file going into the package. PackageReport deletes it
        /// and nulls it once compression finishes.
        /// </summary>
        private string mTempDir;
        /// <summary>
        /// Both prefab lists are refreshed by UpdateAfterProjectChange each time a project opens or
        /// closes, so they match the project current at submit time.
        /// </summary>
        private List<string> mListOfPrefabsUsed;
        private List<string> mPrefabsToCopy;

        private Window mProgressWindow;
        private Label mInfoLabel;
        private Label mProgressLabel;
        private GUIBase mErrorIcon;
        private Button mCopyClipButton;
        private ProgressBar mProgressBar;
        private Button mCreateCancelButton;
        private Button mRetryButton;

        /// <summary>
        /// Captured at submit from the combo; a "Yes" choice means the layout files and the project
        /// archive are added.
        /// </summary>
        private bool mIncludeProject;
        /// <summary>
        /// Snapshot of the attachment paths taken at submit, because the gadgets holding them
        /// belong to the create form, which is destroyed straight afterwards.
        /// </summary>
        private List<string> mAttachedFiles;
        /// <summary>
        /// Created anew on each submit and shared by zipping, link fetching and upload; the
        /// progress window's cancel button cancels it.
        /// </summary>
        private CancellationTokenSource mCTS;
        /// <summary>
        /// Path of the final archive, kept so DoUpload can send it again on retry.
        /// </summary>
        private string mZipDestPath;
        private AWSUploader mUploader;
        /// <summary>
        /// Reply from GetUploadLink; its upload_url feeds DoUpload and its github_url feeds the
        /// copy button and the success message.
        /// </summary>
        private ServerResponse mServerResponse;

        public ModulePackage Package
        {
            get
            {
                return m_ide;
            }
        }

        public global::SolbeTec.IWindowInterface IWin
        {
            get { return m_ide.WindowManager; }
        }
                
        /// <summary>
        /// Colour applied to the attach panel while an OS drag hovers over it, set through the
        /// "drag_colour" style entry.
        /// </summary>
        [CSS("drag_colour", "colour for file attach panel when files dragged over", eCSSMode.Colour)]
        public Colour DragColour
        {
            get; set;
        }

        #region Initialise

        /// <summary>
        /// Prefers the sign-in dialog or create form, and falls back to the progress window once
        /// the form is gone, so a repeated activation can focus whichever is open.
        /// </summary>
        private Window CurrentWindow
        {
            get { return m_window ?? mProgressWindow; }
        }

        /// <summary>
        /// Entry point. It enforces a single live instance and then chooses the first screen from
        /// the user's login state.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;

            // A second activation focuses the existing module's window and deactivates this new
            // instance without showing anything.
            if (ms_instance != null)
            {
                if (ms_instance.CurrentWindow != null)
                {
                    IWin.SetFocus(ms_instance.CurrentWindow, true, false, false);
                }

                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            ms_instance = this;

            StyleManager.Set(this, "bugreport_style");

            if (!IDE.CurrentUser.IsLoggedIn)
            {
                ShowSignInDialog();
            }
            else
            {
                ShowCreatePackageWindow();
            }
        }

        private void ShowSignInDialog()
        {
            // The layout's first gadget is taken to be the dialog window; the buttons are then
            // found by name inside it.
            List<IGadget> layoutDialogContents = IWin.CreateLayout("BugPackageSignIn");
            Window win = layoutDialogContents[0] as Window;
            m_window = win;

            Button cancel = win.FindGadget<Button>("btn_cancel");
            Button signin = win.FindGadget<Button>("btn_signin");
            LinkLabel legacyLink = win.FindGadget<LinkLabel>("legacy_sign_in_label");

            StackPanel legacyPanel = win.FindGadget<StackPanel>("legacy_panel");
            // The legacy sign-in link is hidden when the "gm-auth-login" feature is on.
            legacyPanel.RequestDisabled = IDE.IsFeatureEnabled("gm-auth-login", false);

            cancel.OnButtonClick.DoEveryTime((() =>
            {
                win.Close(eWindowCloseReason.SystemRequest);
            }));

            // Both sign-in routes start a login and close the dialog. Closing destroys m_window,
            // which runs Shutdown, so the module does not wait for the login to finish.
            signin.OnButtonClick.DoEveryTime(() =>
            {
                IWin.LoginUser(false);
                win.Close(eWindowCloseReason.SystemRequest);
            });

            legacyLink.OnClick = () =>
            {
                IWin.LoginUser(true);
                win.Close(eWindowCloseReason.SystemRequest);
            };

            IWin.AddWindow(win, isModal: false, isPersistent: false, closeButtonId: -1);
            IWin.SetFocus(win, isModal: true, applySceneFocus: false, disableOnLoseFocus: false);

            m_window = win;

            // The window check means only destruction of the current dialog ends the module.
            win.OnDestroyed.DoEveryTime(g =>
            {
                if (g == m_window)
                {
                    Shutdown();
                }
            });
        }

        #endregion

        #region UI

        /// <summary>
        /// Builds the create form, wires its events and shows it. The submit button stays
        /// deactivated until UpdateEnableSubmit finds an answer for the project question.
        /// </summary>
        private void ShowCreatePackageWindow()
        {
            var layoutDialogContents = IWin.CreateLayout("BugPackageWindow");
            Window win = layoutDialogContents[0] as Window;
            m_window = win;

            mIncludeProjectCombo = win.FindGadget<ComboBox>("attach_project_combo");
            mIncludeProjectLabel = win.FindGadget<Label>("attach_project_label");
            mIncludeProjectHelpIcon = win.FindGadget("attach_project_helpicon");

            // The combo offers the eBugRepYesNo values and starts with no selection, showing the
            // "please select" caption.
            mIncludeProjectCombo.SelectionListBox.AddEnumList(typeof(eBugRepYesNo));
            mIncludeProjectCombo.DefaultCaption = "BugReport_PleaseSelect";

            mGridAttach = win.FindGadget<Grid>("grid_attach");

            Button btnBrowseItem = win.FindGadget<Button>("btn_attach_files");

            mAttachPanel = win.FindGadget("attach_panel");

            mFileItemPanel = win.FindGadget("file_panel");
            mFileItemStack = win.FindGadget<StackPanel>("file_stack");
            // The file list starts hidden and is shown only once at least one attachment exists.
            mFileItemPanel.RequestDisabled = true;

            btnBrowseItem.OnButtonClick.DoEveryTime(BrowseForAttachedFiles);

            mAttachPanel.OnOSDnd.DoEveryTime(OnOsDndDrag);

            mWarningLabel = win.FindGadget<Label>("desc_warning");
            mBtnSubmit = win.FindGadget<Button>("btn_submit");

            Button btnCancel = win.FindGadget<Button>("btn_cancel");
            btnCancel.OnButtonClick.DoEveryTime((() =>
            {
                m_window.Destroy();
            }));

            // These project events keep the project row enabled state and the prefab lists current
            // while the form is open; Shutdown removes them.
            IDE.OnProjectLoaded.DoEveryTime(OnProjectLoaded);
            IDE.OnProjectClosed.DoEveryTime(UpdateAfterProjectChange);

            // Runs once now so the form reflects whichever project is already open before it is
            // shown.
            UpdateAfterProjectChange();
            UpdateEnableSubmit();

            IWin.AddWindow(win, false, false, -1);
            IWin.SetFocus(win, true, false, false);

            mBtnSubmit.OnButtonClick.DoEveryTime(SubmitReportClick);

            // SubmitReportClick creates the progress window before destroying this form, so
            // mProgressWindow is already set here and the module stays alive for the upload.
            // Destroying the form any other way finds it null and shuts the module down.
            m_window.OnDestroyed.DoEveryTime(g =>
            {
                if (g == m_window)
                {
                    m_window = null;
                    if (mProgressWindow == null)
                    {
                        Shutdown();
                    }
                }
            });

            // Each new combo choice rechecks whether submit can be enabled.
            mIncludeProjectCombo.OnSelectionChange.DoEveryTime((GUIBase _g) =>
            {
                UpdateEnableSubmit();
            });
        }

        private void OnProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage)
        {
            UpdateAfterProjectChange();
        }

        /// <summary>
        /// Enables the project row only when a project is open, then recomputes the prefab lists.
        /// It returns early once the form is gone because its gadgets would no longer be in use.
        /// </summary>
        private void UpdateAfterProjectChange()
        {
            if (m_window == null )
            {
                return;
            }

            bool shouldBeActive = ProjectInfo.Current != null;
            mIncludeProjectCombo.Deactivated = mIncludeProjectLabel.Deactivated = mIncludeProjectHelpIcon.Deactivated = !shouldBeActive;

            BugPkgHelper.CheckPrefabsForCurrentProject(out mListOfPrefabsUsed, out mPrefabsToCopy);
        }

        /// <summary>
        /// Builds the progress window with the bar, copy button, retry button and error icon
        /// hidden. Later steps reveal them as the package moves through zipping, uploading, success
        /// or error.
        /// </summary>
        private void ShowProgressWindow()
        {
            var layoutDialogContents = IWin.CreateLayout("BugPackageProgress");
            Window win = layoutDialogContents[0] as Window;

            mErrorIcon = win.FindGadget("error_icon");
            mInfoLabel = win.FindGadget<Label>("info_label");
            mProgressLabel = win.FindGadget<Label>("progress_label");
            mCopyClipButton = win.FindGadget<Button>("copy_button");
            mProgressBar = win.FindGadget<ProgressBar>("progress_bar");
            mCreateCancelButton = win.FindGadget<Button>("btn_cancel");
            mRetryButton = win.FindGadget<Button>("btn_retry");

            mProgressBar.RequestDisabled = true;
            mCopyClipButton.RequestDisabled = true;
            mRetryButton.RequestDisabled = true;          
            mErrorIcon.RequestDisabled = true;

            IWin.AddWindow(win, false, false, -1);
            IWin.SetFocus(win, true, false, false);

            mProgressWindow = win;

            // Copies the github_url only after a reply holding one has arrived; before that,
            // clicking does nothing.
            mCopyClipButton.OnButtonClick.DoEveryTime(() =>
            {
                if (!string.IsNullOrEmpty(mServerResponse?.github_url))
                {
                    SystemClipboard.SetText(mServerResponse.github_url);
                    StudioConsole.WriteLine(Language.GetString("ParticleEd_CopyClipboardMsg"));
                }
            });

            // Retry reruns only the upload, reusing the archive already built and the URL already
            // fetched.
            mRetryButton.OnButtonClick.DoEveryTime(() =>
            {
                DoUpload();
            });

            // Cancel (later relabelled Close) signals every running stage through the token, then
            // closes the window and ends the module. Pending callbacks check the token before
            // touching the UI.
            mCreateCancelButton.OnButtonClick.DoEveryTime(() => 
            {
                mCTS?.Cancel();
                mProgressWindow.Destroy();
                Shutdown();
            });
        }

        /// <summary>
        /// Submit is allowed when the project combo is deactivated because no project is open, or
        /// when the user has picked an option in it. The warning label is hidden exactly when
        /// submit is allowed.
        /// </summary>
        private void UpdateEnableSubmit()
        {
            bool hasProject = mIncludeProjectCombo.Deactivated ||
                               mIncludeProjectCombo.SelectionListBox.GadgetSelections.Any();

            bool active = hasProject;

            mWarningLabel.RequestDisabled = active;
            mBtnSubmit.Deactivated = !active;

            // The label colour is only changed while the question is on offer: red styling for an
            // unanswered question, normal styling once answered.
            if (!mIncludeProjectCombo.Deactivated)
            {
                mIncludeProjectLabel.StyleName = !hasProject ? "label_error" : "label_reactivated";
            }
        }

        #endregion

        #region Submission

        /// <summary>
        /// Copies every attachment into an AttachedFiles subfolder of the staging directory, then
        /// calls _onComplete exactly once. Files are flattened by name, so two attachments with the
        /// same file name map to the same destination path.
        /// </summary>
        private void CopyAttachedFiles(Action _onComplete)
        {
            // Copy any files the bug submitter has requested attached
            // to a 'AttachedFiles' directory in temp
            string filesTempDir = FileAPIPath.Combine(mTempDir, "AttachedFiles");
            FileIO.CreateFolder(filesTempDir);

            List<KeyValuePair<string, string>> filesToCopy = new List<KeyValuePair<string, string>>();
            foreach (string attachFile in mAttachedFiles)
            {
                string sourceName = FileAPIPath.GetFileName(attachFile);
                string destPath = FileAPIPath.Combine(filesTempDir, sourceName);
                filesToCopy.Add(new KeyValuePair<string, string>(attachFile, destPath));
            }

            // Copy files
            int fileCount = filesToCopy.Count;
            // With no attachments the continuation runs at once, because no copy callback would
            // ever fire to trigger it.
            if (fileCount == 0)
            {
                _onComplete();
                return;
            }
            foreach (var sourceDest in filesToCopy)
            {
                string sourceFile = sourceDest.Key;
                string destFile = sourceDest.Value;
                // Success and error callbacks both count down the shared fileCount. For three
                // files the third callback to arrive brings it to 0 and starts the next step, so a
                // failed copy does not block packaging.
                FileSystem.CopyFile(sourceFile, destFile, (_r, _ud) => { if (--fileCount <= 0) _onComplete(); }, (_r, _message, _ud) => { if (--fileCount <= 0) _onComplete(); });
            }
        }

        /// <summary>
        /// Starts packaging. The steps run in order: attachments, progress window, form teardown,
        /// token, staging folder, saved diagnostics, attachment copy, optional project zip, then
        /// PackageReport.
        /// </summary>
        private void SubmitReportClick()
        {
            // Attached files
            mAttachedFiles = AttachedFilePaths;

            // Show Create Progress Window
            ShowProgressWindow();

            // Destroy Create window
            m_window?.Destroy();

            // Create Cancel Token
            mCTS = new CancellationTokenSource();

            // create temp directory
            mTempDir = BugPkgHelper.MakeTempDir();


            // Compares the combo's text to the enum name, so any answer other than Yes, including
            // no answer on a deactivated combo, leaves the project out.
            mIncludeProject = mIncludeProjectCombo.ValueToString() == eBugRepYesNo.Yes.ToString();

            // save logs in temp directory
            CrashReporter.SaveLogFiles(mTempDir);

            // save meta json files in temp directory
            CrashReporter.SaveMetaJson(mTempDir);
            CrashReporter.SaveUMJson(mTempDir);

            // save plist in temp directory
            CrashReporter.SavePlist(mTempDir);

            // save local settings in temp directory
            CrashReporter.SaveLocalSettings(mTempDir);

            // save project layout details
            if (mIncludeProject)
            {
                BugPkgHelper.SaveProjectLayoutFiles(mTempDir);
            }

            // save output panel text
            BugPkgHelper.SaveOutputPanelText(mTempDir);            

            // The project step waits for the attachment copies so that everything reaches the
            // staging folder before it is compressed.
            CopyAttachedFiles(() =>
            {
                // Also rechecks that a project is still open, since one may have closed between
                // the choice and this callback.
                if (mIncludeProject && ProjectInfo.Current != null) // Copy project + prefabs
                {
                    // The prefab list is written as prefabs.txt only when it has entries.
                    if (mListOfPrefabsUsed?.Any() == true)
                    {
                        FileIO.WriteAllLines(FileAPIPath.Combine(mTempDir, "prefabs.txt"), mListOfPrefabsUsed);
                    }

                    // Passes false as the last argument, so the branch taken is the one that saves
                    // a copy of the project and copies prefabs, not the slimmed export. Progress
                    // messages are queued through OnPostInput before they reach the label.
                    BugPkgHelper.ZipProjectWithPrefabs(ProjectInfo.Current, mPrefabsToCopy, mTempDir, mCTS.Token, (bool _success, string _error) =>
                    {
                        if (_success)
                        {
                            PackageReport();
                        }
                        else
                        {
                            ShowError("BugPackage_CreateFailed", _error, false);
                        }
                    }, (string _progressMsg) =>
                    {
                        WindowManager.OnPostInput.DoOnce(() => { mProgressLabel.LocalisationCaption = _progressMsg; });
                    }, false);
                }
                else // Only copy the logs 
                {
                    PackageReport();
                }
            });
        }

        /// <summary>
        /// Turns the progress window into an error state: it shows the icon and caption, hides the
        /// bar, relabels cancel as Close, and shows Retry only when asked. A non-empty message also
        /// opens the output panel and logs the localised caption with the message.
        /// </summary>
        void ShowError(string _errorCaption, string _errorMsg ,bool showRetry = false)
        {
            mErrorIcon.RequestDisabled = false;
            mInfoLabel.LocalisationCaption = _errorCaption;
            mProgressLabel.Caption = _errorMsg;
            mProgressBar.RequestDisabled = true;
            mCreateCancelButton.LocalisedLabel = "Window_Close";
            mRetryButton.RequestDisabled = !showRetry;
            if (showRetry)
            {
                // Retry is reactivated here because DoUpload deactivates it at the start of each
                // attempt.
                mRetryButton.Deactivated = false;
            }

            if (!string.IsNullOrEmpty(_errorMsg))
            {
                Command.execute("open_output_panel");
                StudioConsole.WriteLine(Language.GetString(_errorCaption) + " : " + _errorMsg);
            }

            // Brings the progress window to the front so the error is seen even if focus had moved
            // elsewhere.
            if (mProgressWindow != null)
            {
                IWin.SetFocus(mProgressWindow, true, false, false);
            }
        }

        /// <summary>
        /// Compresses the staging folder into bugPackage.zip, then requests an upload link and
        /// starts the upload. Progress and errors go to the progress window.
        /// </summary>
        private void PackageReport()
        {
            // The archive goes into a second, fresh temp folder, which keeps it outside the
            // directory being compressed.
            string zipDestPath = FileAPIPath.Combine(BugPkgHelper.MakeTempDir(), "bugPackage.zip");
            mZipDestPath = zipDestPath;

            mProgressLabel.LocalisationCaption = "BugPackage_Progress_ZippingPackage";
            BugPkgHelper.CompressDirectory(zipDestPath, mTempDir, mCTS.Token, (string _error) =>
            {
                // The staging folder is deleted whatever the outcome, even on cancel or error,
                // before any other check.
                FileSystem.DeleteDirectory(mTempDir, null, null, 0);
                mTempDir = null;

                // After a cancel the progress window is already closed, so the callback stops
                // without updating it.
                if (mCTS.Token.IsCancellationRequested)
                {
                    return;
                }

                if (_error == null)
                {
                    StudioConsole.WriteLine(Language.GetString("BugPackage_ZipCreatedAt", mZipDestPath));
                    mProgressLabel.LocalisationCaption = "BugPackage_Progress_Uploading";

                    mProgressBar.RequestDisabled = false;
                    mProgressBar.ProgressValue = 0;

                    GetUploadLink((ServerResponse _response, string _uploadError) =>
                    {
                        // The link request is not itself cancellable, so a cancel made while it
                        // was pending is honoured here.
                        if (mCTS.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        mServerResponse = _response;
                        // A missing upload_url counts as failure. This includes a null response
                        // from an empty or unparsable body, and an HTTP error, in which case
                        // _uploadError carries the message.
                        if (!string.IsNullOrEmpty(_response?.upload_url))
                        {
                            // Upload file to S3!
                            BeginUpload();
                        }
                        else
                        {
                            ShowError("BugPackage_UploadFailed", _uploadError, false);
                        }
                    });
                }
                else
                {
                    ShowError("BugPackage_CreateFailed", _error, false);
                }
            });
        }

        /// <summary>
        /// Creates the uploader and wires its progress callback, then starts the first attempt. The
        /// progress percentage (0 to 100) is scaled into the bar's 0 to 1 range; for example 45
        /// becomes 0.45.
        /// </summary>
        private void BeginUpload()
        {
            mUploader = new AWSUploader();
            mUploader.UploadProgressCB = (int _progressPC) =>
            {
                WindowManager.OnPostInput.DoOnce(() => 
                { 
                    // The null check covers progress reports that may still be queued.
                    if (mProgressBar != null)
                    {
                        mProgressBar.ProgressValue = 0.01f * _progressPC;
                    }
                });
            };

            DoUpload();
        }

        /// <summary>
        /// Runs one upload attempt and is shared by the first try and by Retry. It resets the bar,
        /// label and buttons to the uploading state, awaits the PUT, then queues the outcome
        /// through OnPostInput. On failure Retry is offered; on success the copy-link button
        /// appears and the link is logged.
        /// </summary>
        private async void DoUpload()
        {
            mProgressBar.RequestDisabled = false;
            mProgressBar.ProgressValue = 0;
            mRetryButton.Deactivated = true;
            mProgressLabel.LocalisationCaption = "BugPackage_Progress_Uploading";
            mCreateCancelButton.LocalisedLabel = "Button_Cancel";

            (bool success, string errorMsg) = await mUploader.AWSUpload(mZipDestPath, mServerResponse.upload_url, mCTS.Token);
            WindowManager.OnPostInput.DoOnce(() =>
            {
                mProgressBar.RequestDisabled = true;

                if (!success)
                {
                    ShowError("BugPackage_UploadFailed", errorMsg, true);
                }
                else
                {
                    mErrorIcon.RequestDisabled = true;
                    mInfoLabel.LocalisationCaption = "BugPackage_UploadSuccess";
                    mProgressLabel.Caption = string.Empty;
                    mCopyClipButton.RequestDisabled = false;
                    mRetryButton.RequestDisabled = true;
                    mCreateCancelButton.LocalisedLabel = "Window_Close";

                    StudioConsole.WriteLine(Language.GetString("BugPackage_UploadLink", mServerResponse.github_url));
                }
            });
        }

        /// <summary>
        /// Requests an upload link on a background task by POSTing to the issues packages endpoint
        /// with the user's bearer token. It always delivers exactly one (response, error) pair
        /// through OnPostInput, and either part may be null.
        /// </summary>
        private void GetUploadLink(Action<ServerResponse, string> _result)
        {
            Task.Run(() =>
            {
                string responseText = null;
                string errorMessage = null;
                ServerResponse responseObj = null;
                try
                {
                    string url = MacroExpansion.Expand("${gm_io_api}/api/github/issues/packages");
                    // A failed token refresh is only logged; the request is still sent with
                    // whatever token the user currently holds.
                    if (!IDE.CurrentUser.RefreshAccessToken())
                    {
                        Log.WriteLine(eLog.Error, "GetUploadLink RefreshAccessToken failed");
                    }

                    HttpWebRequest webRequest = HttpUtil.CreateWebRequest(
                                                        MacroExpansion.Expand(url)) as HttpWebRequest;
                    webRequest.Method = "POST";

                    var headerAccessToken = IDE.CurrentUser.AccessToken;
                    webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + headerAccessToken;
                    webRequest.ContentType = "application/json";

                    if (HttpUtil.ms_logging)
                        HttpUtil.LogWebRequest(webRequest, null);

                    // GetResponse throws WebException for HTTP error statuses, so this block sees
                    // only successful replies, whose body is parsed into responseObj.
                    using (WebResponse webResponse = webRequest.GetResponse())
                    {
                        if (webResponse != null)
                        {
                            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                responseText = streamReader.ReadToEnd();
                                responseObj = ParseResponse(responseText);

                                if (HttpUtil.ms_logging)
                                    HttpUtil.LogHttpResponse((HttpWebResponse)webResponse, responseText);
                            }
                        }
                    }
                }
                catch (WebException wex)
                {
                    Log.WriteLine(eLog.Error, "GetUploadLink WebException: {0}", wex.ToString());
                    errorMessage = wex.Message;
                    if (wex.Response != null)
                    {
                        string payloadResponse = null;
                        using (Stream fs = wex.Response.GetResponseStream())
                        using (StreamReader r = new StreamReader(fs))
                        {
                            payloadResponse = r.ReadToEnd();
                        }
                        HttpUtil.LogHttpResponse((HttpWebResponse)wex.Response, payloadResponse);
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteLine(eLog.Error, "GetUploadLink WebException: {0}", ex.ToString());
                    errorMessage = ex.Message;
                }

                WindowManager.OnPostInput.DoOnce(() =>
                {
                    _result(responseObj, errorMessage);
                });
            });
        }

        /// <summary>
        /// Returns null for an empty body or JSON that fails to parse, logging the parse error
        /// together with the body. Unknown JSON properties are ignored, and missing ones stay null.
        /// </summary>
        private ServerResponse ParseResponse(string _json)
        {
            if(string.IsNullOrEmpty(_json))
            {
                return null;
            }

            ServerResponse response = null;

            try
            {
                response = JsonConvert.DeserializeObject<ServerResponse>(_json);
            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Error, "BugReport:Error parsing response:'{0}' :{1}", _json, ex.Message);
            }

            return response;
        }

        #endregion

        #region File Attachments


        /// <summary>
        /// Rebuilds the attachment list from the gadgets now in the file stack, so removing a
        /// gadget removes its file from the package.
        /// </summary>
        private List<string> AttachedFilePaths
        {
            get
            {
                return mFileItemStack.StackedGadgets
                                     .Where((GUIBase _g) => _g is FileItemGadget)
                                     .Select((GUIBase _g) => (_g as FileItemGadget).FilePath)
                                     .ToList();
            }
        }

        #region OS Drag and Drop Callbacks

        /// <summary>
        /// Handles OS drag-and-drop over the attach panel: highlight on enter, clear the highlight
        /// on leave, and clear it then add the files on drop. Events with a null file list are
        /// ignored entirely.
        /// </summary>
        private void OnOsDndDrag(eOSDndEventType _type, float _mousex, float _mousey, IReadOnlyList<string> _fileNames)
        {
            if (_fileNames == null)
            {
                return;
            }

            switch (_type)
            {
                case eOSDndEventType.Enter:
                    {
                        HighlightAttachPanel(true);
                        break;
                    }
                case eOSDndEventType.FilesDropped:
                    {
                        HighlightAttachPanel(false);

                        AddAttachedFiles(_fileNames);
                        break;
                    }
                case eOSDndEventType.Leave:
                    {
                        HighlightAttachPanel(false);

                        break;
                    }
            }
        }

        /// <summary>
        /// Switches between DragColour and white and asks for a redraw so the change shows at once.
        /// </summary>
        private void HighlightAttachPanel(bool _hilight)
        {
            if (mAttachPanel != null)
            {
                mAttachPanel.ContentColour = _hilight ? DragColour : Colour.White;
                mAttachPanel.RequireRender = true;
            }
        }

        /// <summary>
        /// Creates a row for each path, with a delete button that removes the row and hides the
        /// list when it becomes empty. If a row for the same path already exists, that row is
        /// passed to AddChildGadget instead of the new one. Afterwards the list is shown if any
        /// rows exist.
        /// </summary>
        private void AddAttachedFiles(IEnumerable<string> _fileNames)
        {
            foreach (var file in _fileNames)
            {
                FileItemGadget fig = new FileItemGadget(file);
                fig.mDeleteButton.OnButtonClick.DoEveryTime(() =>
                {
                    fig.RemoveFromParent();
                    mFileItemPanel.RequestDisabled = mFileItemStack.StackedGadgets.Count() <= 0;
                });

                FileItemGadget existingFIG = mFileItemStack.StackedGadgets
                                                    .Where((GUIBase _g) => _g is FileItemGadget)
                                                    .Select((GUIBase _g) => (_g as FileItemGadget))
                                                    .FirstOrDefault((FileItemGadget _g) => _g.FilePath == file);
                if (existingFIG != null)
                {
                    fig = existingFIG;
                }

                mFileItemStack.AddChildGadget(fig);                                
            }

            mFileItemPanel.RequestDisabled = mFileItemStack.StackedGadgets.Count() <= 0;
        }

        #endregion

        /// <summary>
        /// Opens a multi-select file dialog and adds the chosen files. An empty selection, a result
        /// that is not a string list, and dialog errors all add nothing.
        /// </summary>
        private void BrowseForAttachedFiles()
        {
            IOpenFileDialog dlg = FileSystem.OpenFileDialog();
            dlg.MultiSelect = true;
            dlg.ShowDialog((_result, _data) =>
            {
                List<string> files = _result as List<string>;

                if (files == null || !files.Any())
                {
                    return;
                }

                AddAttachedFiles(files);
            }, (_error, _message, _userData) => { });
        }

        #endregion

        /// <summary>
        /// Ends the module: it unsubscribes from project events, clears the singleton and window
        /// references, detaches the uploader's progress callback and deactivates the module. A
        /// later activation then starts fresh.
        /// </summary>
        private void Shutdown()
        {
            // UnSubscribe Events
            IDE.OnProjectLoaded.Remove(OnProjectLoaded);
            IDE.OnProjectClosed.Remove(UpdateAfterProjectChange);
            ms_instance = null;
            m_window = null;
            mProgressWindow = null;

            // Detaching the callback stops a still-running progress tracker from posting updates
            // to a closed window.
            if (mUploader != null)
            {
                mUploader.UploadProgressCB = null;
            }

            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; there are no fields here for it to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~CreateBugPackageModule()
        {
            Dispose(false);
        }

        #region BugPkgHelpers

        internal static class BugPkgHelper
        {
            /// <summary>
            /// Picks random numeric folder names under the temp directory until DirectoryExists
            /// reports one as not found, then creates it synchronously and returns its path.
            /// </summary>
            public static string MakeTempDir()
            {
                Random r = new Random();
                string tempDir = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", r.Next().ToString())));
                while (FileSystem.DirectoryExists(tempDir).wait() != FileError.DirectoryNotFound)
                {
                    tempDir = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", r.Next().ToString())));
                }

                FileSystem.CreateDirectory(tempDir).wait();

                return tempDir;
            }

            /// <summary>
            /// Loads the names of prefabs the project uses. For each one it looks first in the
            /// project's prefabs folder and then in the shared packages folder, reads prefab.json,
            /// and lists for copying those whose Author differs from one fixed value. The list of
            /// used prefabs can come back null from the command. The returned flag is true only
            /// when such a prefab exists and the "prefab-library" feature is on.
            /// </summary>
            public static bool CheckPrefabsForCurrentProject(out List<string> _listOfPrefabsUsed, out List<string> _prefabsToCopy)
            {
                var doShowPrefabWarning = false;
                _listOfPrefabsUsed = new List<string>();
                _prefabsToCopy = new List<string>();

                _listOfPrefabsUsed = (List<string>)Command.execute("GetIDEPrefabsUsed", false);

                if (_listOfPrefabsUsed != null && _listOfPrefabsUsed.Any())
                {
                    bool foundNonGameMakerAuthor = false;
                    foreach (var prefab in _listOfPrefabsUsed)
                    {
                        var prefabLocalPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.UserProject.pathToYYP), "prefabs", prefab);
                        if (!FileIO.CheckFolderExists(prefabLocalPath))
                        {
                            prefabLocalPath = FileIO.PathCombine(ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, prefab);
                        }

                        var prefabFilePath = FileIO.PathCombine(prefabLocalPath, "prefab.json");
                        if (FileIO.CheckFileExists(prefabFilePath))
                        {
                            Dictionary<string, object> prefabProperties = JsonConvert.DeserializeObject<Dictionary<string, object>>(FileIO.ReadTextFile(prefabFilePath));
                            object value = null;
                            // Prefabs without a prefab.json or without an Author entry are never
                            // added to the copy list.
                            if (prefabProperties.TryGetValue("Author", out value))
                            {
                                if ((string)value != "GameMaker")
                                {
                                    foundNonGameMakerAuthor = true;
                                    _prefabsToCopy.Add(prefab);
                                }
                            }
                        }
                    }
                    
                    if (foundNonGameMakerAuthor && IDE.IsFeatureEnabled("prefab-library", false))
                    {
                        doShowPrefabWarning = true;
                    }
                }

                return doShowPrefabWarning;
            }

            /// <summary>
            /// Produces a .yyz archive of the project in _destDir, named after the project. It
            /// reports progress keys through _progressMsg and ends with one _onComplete(success,
            /// error), which receives (false, null) on an early cancel. The full path copies the
            /// project and prefabs; with _slimPackage true the project is slimmed into a temp
            /// folder instead.
            /// </summary>
            public static void ZipProjectWithPrefabs(GMProject projToZip, List<string> prefabsToCopy, string _destDir, CancellationToken _ct, Action<bool, string> _onComplete, Action<string> _progressMsg = null, bool _slimPackage = false)
            {                
                if (!_slimPackage)
                {
                    OldZipProjectWithPrefabs(prefabsToCopy, _destDir, _ct, _onComplete, _progressMsg);
                }
                else
                {
                    string tempDir = MakeTempDir();
                    string tempProjectPath = FileAPIPath.Combine(tempDir, FileAPIPath.GetFileNameWithoutExtension(projToZip.name) + ".yyp");
                    string currentPath = projToZip.pathToYYP;
                    string destinationYYZ = FileAPIPath.Combine(_destDir, FileAPIPath.GetFileNameWithoutExtension(tempProjectPath) + ".yyz");

                    // Exporting stays true while the incremental save runs and is cleared once it
                    // reports back.
                    ProjectInfo.Exporting = true;

                    IDE.SaveProjectIncremental((_success, _serialiseException) =>
                    {
                        if (_ct.IsCancellationRequested)
                        {
                            ProjectInfo.Exporting = false;
                            FileSystem.DeleteDirectory(tempDir, null, null, 999);
                            _onComplete(false, null);
                            return;
                        }

                        ProjectInfo.Exporting = false;

                        // Slimming and zipping run off the save callback on a background task.
                        // Cancellation is checked between the steps and by throwing, so the catch
                        // turns it into a failure whose message is the exception text.
                        Task.Run(() =>
                        {
                            bool success = false;
                            string error = string.Empty;
                            try
                            {
                                // Prefabs
                                _progressMsg?.Invoke("BugPackage_Progress_CopyingPrefabs");
                                projToZip.Slim(tempDir);

                                _ct.ThrowIfCancellationRequested();

                                _progressMsg?.Invoke("BugPackage_Progress_ZippingProject");
                                OnCompressBegin();

                                success = ZipUtil.CompressDirectoryToZip(destinationYYZ, tempDir, (float _progress) =>
                                {
                                    WindowManager.OnPostInput.DoOnce(() =>
                                    {
                                        if (!_ct.IsCancellationRequested)
                                        {
                                            IDE.WindowManager.UpdateProgressBar("Archiving", _progress);
                                        }
                                        else
                                        {
                                            IDE.WindowManager.CompleteProgressBar("Archiving");
                                        }
                                    });
                                }, ref error);

                                OnCompressEnd();

                                _ct.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(eLog.Error, "ZipProjectWithPrefabs (slimming) failed with exception:\n", ex.Message);
                                success = false;
                                error = ex.Message;
                            }

                            // The temp folder is removed on every path before the result is
                            // delivered.
                            FileSystem.DeleteDirectory(tempDir, null, null, 999);


                            WindowManager.OnPostInput.DoOnce(() =>
                            {
                                _onComplete(success, error);
                            });
                        });
                    });
                }
            }

            /// <summary>
            /// Saves the project incrementally, then saves a copy to a temp .yyp through the
            /// "save_project" command. When that save reports back it copies each listed prefab
            /// beside the copy and zips the temp folder into &lt;name&gt;.yyz on a background task.
            /// </summary>
            private static void OldZipProjectWithPrefabs(List<string> prefabsToCopy, string _destDir, CancellationToken _ct, Action<bool, string> _onComplete, Action<string> _progressMsg = null)
            {
                // Set up temp paths
                string tempDir = MakeTempDir();
                string tempProjectPath = FileAPIPath.Combine(tempDir, FileAPIPath.GetFileNameWithoutExtension(ProjectInfo.Current.name) + ".yyp");
                string currentPath = ProjectInfo.Current.pathToYYP;
                string destinationYYZ = FileAPIPath.Combine(_destDir, FileAPIPath.GetFileNameWithoutExtension(tempProjectPath) + ".yyz");

                ProjectInfo.Exporting = true;

                IDE.SaveProjectIncremental((_success, _serialiseException) =>
                {
                    // The save-finished handler is registered before "save_project" is issued
                    // below, so the copy's save event cannot be missed. It fires once and receives
                    // the remaining work.
                    IDE.OnProjectSaved.DoOnce((_saved, _saveException) =>
                    {
                        if (_ct.IsCancellationRequested)
                        {
                            ProjectInfo.Exporting = false;
                            FileSystem.DeleteDirectory(tempDir, null, null, 999);
                            _onComplete(false, null);
                            return;
                        }

                        // Iterate over Prefabs
                        var prefabCount = prefabsToCopy.Count();
                        var prefab = 0;

                        foreach (var prefabName in prefabsToCopy)
                        {
                            var prefabPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.UserProject.pathToYYP), "prefabs", prefabName);
                            if (!FileIO.CheckFolderExists(prefabPath))
                            {
                                prefabPath = FileIO.PathCombine(ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, prefabName);
                            }

                            FileIO.CopyFolder(prefabPath, FileIO.PathCombine(FileIO.FolderName(tempProjectPath), "prefabs", prefabName));
                            WindowManager.OnPostLayout.DoOnce(() => { IDE.WindowManager.UpdateProgressBar("Prefabs_Copying", (float)prefab++ / prefabCount); });
                        }

                        WindowManager.OnPostLayout.DoOnce(() => { IDE.WindowManager.UpdateProgressBar("Prefabs_Copying", -1f); IDE.WindowManager.CompleteProgressBar("Prefabs_Copying", false); });

                        ProjectInfo.Exporting = false;

                        Task.Run(() =>
                        {
                            bool success = false;
                            string error = string.Empty;

                            try
                            {
                                // Checked before zipping so a cancel made during the prefab copy
                                // skips the archive. The later check turns a cancel made during
                                // zipping into a failure.
                                _ct.ThrowIfCancellationRequested();

                                _progressMsg?.Invoke("BugPackage_Progress_ZippingProject");

                                OnCompressBegin();

                                success = ZipUtil.CompressDirectoryToZip(destinationYYZ, tempDir,
                                    (float _progress) =>
                                    {
                                        WindowManager.OnPostInput.DoOnce(() =>
                                        {
                                            if (!_ct.IsCancellationRequested)
                                            {
                                                IDE.WindowManager.UpdateProgressBar("Archiving", _progress);
                                            }
                                            else
                                            {
                                                IDE.WindowManager.CompleteProgressBar("Archiving");
                                            }
                                        });
                                    }, ref error);

                                OnCompressEnd();

                                _ct.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(eLog.Error, "ZipProjectWithPrefabs failed with exception:\n", ex.Message);
                                success = false;
                                error = ex.Message;
                            }

                            // The temp project copy is deleted whether zipping succeeded, failed
                            // or was cancelled.
                            FileSystem.DeleteDirectory(tempDir, null, null, 999);

                            WindowManager.OnPostInput.DoOnce(() =>
                            {
                                _onComplete(success, error);
                            });
                        });
                    });

                    _progressMsg?.Invoke("BugPackage_Progress_CopyingProject");

                    Command.execute("save_project", tempProjectPath, currentPath, false);
                });
            }

            /// <summary>
            /// Zips _source into _destination on a background task and calls _onComplete through
            /// OnPostInput with null on success or the error text otherwise. Cancellation only
            /// affects the progress bar; it does not stop the compression.
            /// </summary>
            public static void CompressDirectory(string _destination, string _source, CancellationToken _ct, Action<string> _onComplete)
            {
                // Start Progress
                OnCompressBegin();

                Task zipTask = new Task(() =>
                {
                    bool success = false;
                    string error = string.Empty;
                    try
                    {
                        success = ZipUtil.CompressDirectoryToZip(
                            _destination,
                            _source,
                            (float _progress) =>
                            {
                                WindowManager.OnPostInput.DoOnce(() =>
                                    {
                                        if (!_ct.IsCancellationRequested)
                                        {
                                            IDE.WindowManager.UpdateProgressBar("Archiving", _progress);
                                        }
                                        else
                                        {
                                            IDE.WindowManager.CompleteProgressBar("Archiving");
                                        }
                                    });
                            }, ref error);

                        // A false return from the zip call leaves success false and keeps the
                        // error text filled in by the call.
                        if (!success)
                        {
                            Log.WriteLine(eLog.Error, "CompressDirectory : Compression failed: " + error);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(eLog.Default, "CompressDirectory : Compression failed: " + ex.ToString());
                        error = ex.Message;
                    }

                    OnCompressEnd();

                    WindowManager.OnPostInput.DoOnce(() =>
                    {
                        if (success)
                        {
                            _onComplete(null);
                        }
                        else
                        {
                            _onComplete(error);
                        }
                    });
                });

                // Start up the task
                zipTask.Start();
            }

            /// <summary>
            /// Begin and end are both queued to OnPostInput, which keeps the "Archiving" bar's
            /// start and finish in queue order with the progress updates queued between them.
            /// </summary>
            private static void OnCompressBegin()
            {
                // Start Progress
                WindowManager.OnPostInput.DoOnce(() =>
                {
                    IDE.WindowManager.UpdateProgressBar("Archiving", 0f);
                });
            }

            private static void OnCompressEnd()
            {
                // Clear Progress
                WindowManager.OnPostInput.DoOnce(() =>
                {
                    IDE.WindowManager.CompleteProgressBar("Archiving");
                });
            }

            /// <summary>
            /// Copies the given project layout folder, if any, into a ProjectLayout folder under the save path.
            /// </summary>
            public static void CopyProjectLayoutFolder(string _pathToSave, string layoutDir)
            {
                if (!string.IsNullOrEmpty(layoutDir))
                {
                    var destLayoutDir = FileAPIPath.Combine(_pathToSave, "ProjectLayout");
                    FileIO.CopyFolder(layoutDir, destLayoutDir);
                }
            }

            /// <summary>
            /// Copies the per-user layout folder of the open project into the package. It does
            /// nothing when no project is open or the project's full filename expands to empty.
            /// </summary>
            public static void SaveProjectLayoutFiles(string _pathToSave)
            {
                var project = ProjectInfo.Current;
                var file = MacroExpansion.Expand("${project_full_filename}");

                if (project != null && !string.IsNullOrEmpty(file))
                {
                    var layoutDir = User.UserPrefs.ProjectLayout.GetLayoutDirectory(file);
                    CopyProjectLayoutFolder(_pathToSave, layoutDir);
                }
            }

            /// <summary>
            /// Saves the main output panel and the project-tool output panel as output.txt and
            /// projecttool_output.txt, skipping either one that is empty or whitespace, and waits
            /// for each write to finish.
            /// </summary>
            public static void SaveOutputPanelText(string _pathToSave)
            {
                string outputPanelText = Command.execute("get_output_panel_text") as string;
                if(!string.IsNullOrWhiteSpace(outputPanelText))
                {
                    FileSystem.WriteText(FileAPIPath.Combine(_pathToSave, "output.txt"), outputPanelText, eFileMode.Create).wait();
                }

                string projectToolOutputPanelText = Command.execute("get_projecttool_output_panel_text") as string;
                if (!string.IsNullOrWhiteSpace(projectToolOutputPanelText))
                {
                    FileSystem.WriteText(FileAPIPath.Combine(_pathToSave, "projecttool_output.txt"), projectToolOutputPanelText, eFileMode.Create).wait();
                }
            }
        }
        #endregion

        #region FileItemGadget
        /// <summary>
        /// A row for one attachment: the file name in a column that fills the row, and a 16-pixel
        /// column holding a close button that AddAttachedFiles wires to remove the row. FilePath
        /// keeps the full path used for packaging and for spotting duplicates.
        /// </summary>
        private class FileItemGadget : Grid
        {
            public Label mLabel;
            public Button mDeleteButton;

            public string FilePath;

            public FileItemGadget(string _filePath)
            {
                FilePath = _filePath;

                GridColumnLayout = new GridLayout[]
                {
                    new GridLayout(1.0f, eGridLayoutMode.Star),
                    new GridLayout(16, eGridLayoutMode.Pixels)
                };

                Height = GUIMeasurement.DpiPixels(20);

                mLabel = new Label();
                mLabel.Left = GUIMeasurement.NativePixels(0);
                string fileName = FileAPIPath.GetFileName(_filePath);
                mLabel.Caption = fileName;
                AddChildGadget(mLabel, 0, 0);

                mDeleteButton = new CloseButton();
                mDeleteButton.Right = GUIMeasurement.NativePixels(0);
                AddChildGadget(mDeleteButton, 0, 1);
            }
        }
        #endregion

        #region AWSUploader

        private class AWSUploader
        {
            /// <summary>
            /// One client shared by all uploaders, with keep-alive and a 30-minute timeout so large
            /// archives can finish.
            /// </summary>
            private static readonly HttpClient httpClient = HttpUtil.CreateHttpClient(useKeepAliveIfAvailable: true, timeout: new TimeSpan(0,30,0));

            public AWSUploader()
            {
            }

            /// <summary>
            /// PUTs the archive to uploadURL as application/zip and returns whether the status code
            /// was a success, plus an error text. On a failing status the text is the response
            /// body; on an exception it is the exception message, and a cancelled token ends up
            /// there too. The file stream is closed in every case.
            /// </summary>
            public async Task<(bool _success, string _errorMsg)> AWSUpload(string zipFile, string uploadURL, CancellationToken _cancelToken)
            {
                string errorMsg = null;

                bool success = false;
                bool keepTracking = true;
                FileStream fs = null;
                try
                {
                    fs = File.OpenRead(zipFile);
                    StreamContent content = new StreamContent(fs);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");

                    // The tracker runs on its own task, polling the file position while HttpClient
                    // reads the stream. The lambda captures keepTracking, so the ref argument
                    // points at that shared variable, and setting it false in finally stops the
                    // loop.
                    new Task(() => { progressTracker(fs, ref keepTracking); }).Start();

                    HttpResponseMessage result = await httpClient.PutAsync(uploadURL, content, _cancelToken);

                    success = result.IsSuccessStatusCode;
                    string resultstring = await result.Content.ReadAsStringAsync();

                    if (!success)
                        errorMsg = resultstring;
                }
                catch (WebException wex)
                {
                    errorMsg = wex.Message;
                    if (wex.Response != null)
                    {
                        using (Stream fsr = wex.Response.GetResponseStream())
                        using (StreamReader r = new StreamReader(fsr))
                        {
                            errorMsg = r.ReadToEnd();

                            Log.WriteLine(eLog.Error, errorMsg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    Log.WriteLine(eLog.Error, "Bug report upload failed. Exception: " + ex);
                }
                finally
                {
                    keepTracking = false;
                    fs?.Dispose();
                }

                return (success, errorMsg);
            }

            /// <summary>
            /// Every 100 ms it turns the stream position into a rounded percentage and reports it
            /// only when the value changes; for example 512 of 2048 bytes read gives 25. It ends
            /// when keepTracking is set false.
            /// </summary>
            private void progressTracker(FileStream streamToTrack, ref bool keepTracking)
            {
                int lastPC = -1;
                while (keepTracking)
                {
                    int percentSent = (int)Math.Round(100 * ((double)streamToTrack.Position / streamToTrack.Length));
                    if (percentSent != lastPC)
                    {
                        UploadProgressCB?.Invoke(percentSent);
                    }
                    lastPC = percentSent;
                    Thread.Sleep(100);
                }
            }

            /// <summary>
            /// Set by BeginUpload and cleared by Shutdown; it may be called from the tracker task.
            /// </summary>
            public Action<int> UploadProgressCB;
        }
        #endregion
    }
}
