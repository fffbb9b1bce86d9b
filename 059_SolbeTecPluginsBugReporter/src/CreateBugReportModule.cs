/*
 * Runs the whole bug-report flow inside the IDE: sign-in prompt or direct start, a runtime-version
 * check, the report form, optional project questions, packaging into a zip, posting the issue, and
 * a success or error dialog that may start the zip upload. Only one instance is live at a time
 * (ms_instance). The dialog on screen is kept in ms_currentWindow, and most dialogs call Shutdown
 * when destroyed, so the order in which a new dialog replaces the old one matters. Work done off
 * the UI thread always comes back through WindowManager.OnPostInput.DoOnce. The form's contents
 * survive in the static ms_savedReport, are written to disk on Dispose, and are restored next
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CorePlugins.Attributes;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Resources;
using SolbeTec.Runtime;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.BugReporter
{
    [CorePlugins.Attributes.Module("Create Bug Report Module", "Create a Bug Report")]
    public partial class CreateBugReportModule : IProvideIDE, IDisposable, SolbeTec.KeyboardShortcuts.IShortcutContext
    {
        protected ModulePackage m_ide = null;
        protected bool disposed = false;
        /// <summary>
        /// Set by the first Initialise and cleared by Shutdown. A second Initialise while it is set
        /// only refocuses the existing dialog.
        /// </summary>
        private static CreateBugReportModule ms_instance = null;
        /// <summary>
        /// The dialog currently standing for the flow. Destroy handlers compare against it to
        /// decide whether to shut down, so a new dialog must be assigned here before the old one's
        /// handler runs.
        /// </summary>
        private static Window ms_currentWindow = null;

        private Window m_window = null;
        private Window m_loginDialog = null;
        /// <summary>
        /// The open project or prefab question. Its own destroy handler clears it, and it is
        /// destroyed when the form goes away.
        /// </summary>
        private Window m_confirmDialog = null;

        private Label mDescLabel;
        private Image mDescHelpIcon;
        private MultiLineTextBox mDescTextbox;
        private MultiLineTextBox mStepsTextbox;
        private Image mStepsHelpIcon;
        private Label mTitleLabel;
        private TextBox mTitleTextbox;
        private Label mWarningLabel;
        private GUIBase mDescPanel;
        private Button mBtnSubmit;
        private ComboBox mIncludeProjectCombo;
        private Label mIncludeProjectLabel;
        private GUIBase mIncludeProjectHelpIcon;
        private Grid mGridAttach;
        private GUIBase mIssueVisPanel;
        private ComboBox mIssueVisCombo;
        private Label mIssueVisLabel;
        private GUIBase mAttachPanel;
        private StackPanel mFileItemStack;
        private GUIBase mFileItemPanel;
        private ComboBox mCategoryCombo;
        private Label mCategoryLabel;
        private GUIBase mExtraFieldPanel;
        private Label mExtraFieldLabel;
        private TextBox mExtraFieldTextBox;
        private GUIBase mPlatformsPanel;
        private Button mPlatformsBtn;
        /// <summary>
        /// Platforms chosen in the popup, one bit per target key (1L &lt;&lt; key). It is reset to
        /// 0 whenever the selected category hides the platform panel.
        /// </summary>
        private long mPlatformsMask = 0;
        /// <summary>
        /// Filled by UpdateAfterProjectChange for the loaded project: the prefab names written to
        /// prefabs.txt and the prefabs handed to the project zip.
        /// </summary>
        private List<string> mListOfPrefabsUsed;
        private List<string> mPrefabsToCopy;
        private bool mShowIncludePrefabs;

        private string mTempDir = null;            // root directory used for collecting report bundle
        private string mZipDestPath = null;        // full path 'bugreport' folder will be zipped into
        private string mZipDestNoProjectPath = null; // zip without project (fallback for upload fail)
        private CrashBugReportParams mCrashReportParams = null;

        /// <summary>
        /// Minimum lengths that UpdateEnableSubmit enforces, counted in characters of the raw text.
        /// </summary>
        private const int kMinTitleCharacters = 20;
        private const int kMinDescCharacters = 30;
        /// <summary>
        /// How many of the newest gz logs EnumerateLogFiles puts into the bundle.
        /// </summary>
        private const int kNumLogsToBundle = 3;
        private const int kPlatformReddit = 31;

        private Label mUploadingLabel;
        private ProgressBar mProgressBar;
        private Button mCancelUploadBtn;
        private CancellationTokenSource mCTS;
        /// <summary>
        /// Created by ShowSuccessDialog only when the server returned an upload URL. Shutdown
        /// detaches its callbacks.
        /// </summary>
        private BugReportUploader mUploader;

        /// <summary>
        /// Set by EnumerateLogFiles. The first array holds the newest logs to copy; the second
        /// holds every matching log, all of which DeleteOldLogFiles removes after a successful
        /// send. Both are null if enumeration failed.
        /// </summary>
        private string[] m_gzLogsToInclude;
        private string[] m_gzLogsToDelete;

        /// <summary>
        /// Static so a draft outlives this instance. Dispose writes it to bug_report.json and the
        /// next form restores it.
        /// </summary>
        private static SavedReport ms_savedReport;
        private const string kBugReportDir = "BugReport";
        private const string kBugReportJsonFile = "bug_report.json";

        public ModulePackage Package { get { return m_ide; } }
        private IWindowInterface WindowInterface { get { return m_ide.WindowManager; } }
        /// <summary>
        /// Stage of the flow. Close and destroy handlers check it, so moving to the next stage
        /// before closing a dialog keeps the module alive.
        /// </summary>
        private eState State = eState.None;
        /// <summary>
        /// The desktop the form was submitted from; all later dialogs open on it.
        /// </summary>
        private int DesktopID { get; set; } = -1;

        public CreateBugReportModule()
        {
        }

        // category constants (also used for determining combo box label layout)
        private const string kCategory_Build_GMS2 = "BugReport_Cat_BuildFail_GMS2";
        private const string kCategory_Build_GMRT = "BugReport_Cat_BuildFail_GMRT";
        private const string kCategory_Crash = "BugReport_Cat_CrashUnstable";
        private const string kCategory_InGame_GMS2 = "BugReport_Cat_InGame_GMS2";
        private const string kCategory_InGame_GMRT = "BugReport_Cat_InGame_GMRT";
        private const string kCategory_ManualBug = "BugReport_Cat_Documentation";
        private const string kCategory_Prefab = "BugReport_Cat_Prefab";
        private const string kCategory_Extension = "BugReport_Cat_Extension";
        private const string kCategory_ProjectTool = "BugReport_Cat_ProjectTool";

        [CSS("drag_colour", "colour for file attach panel when files dragged over", eCSSMode.Default)]
        public Core.Utils.Colour DragColour { get; set; }

        /// <summary>
        /// The order here is the order of the category combo. The second argument is a
        /// comma-separated list of issue labels. Entries that give no texts use the default
        /// description and steps placeholders and have no extra field.
        /// </summary>
        private static readonly CategoryInfo[] CategoryLabels = new[]
        {
            new CategoryInfo("BugReport_Cat_GeneralIDE", "ide-bug"),
            new CategoryInfo(kCategory_Crash, "crash"),
            new CategoryInfo(kCategory_ProjectTool, "plugin,ProjectTool",
                descText: "BugReport_DescriptionText",
                reproStepsText: "BugReport_Steps_ProjectTool",
                extraFieldLabel: null),
            new CategoryInfo(kCategory_Build_GMS2, "gms2"),
            new CategoryInfo(kCategory_Build_GMRT, "gmrt"),
            new CategoryInfo(kCategory_InGame_GMS2, "gms2-bug"),
            new CategoryInfo(kCategory_InGame_GMRT, "gmrt-bug"),
            new CategoryInfo("BugReport_Cat_Documentation", "docs-bug",
                descText:"BugReport_ManualDescText",
                reproStepsText:"BugReport_Steps",
                extraFieldLabel:"BugReport_ManualContentURL" ),
            new CategoryInfo(kCategory_Prefab, "prefab",
                descText:"BugReport_DescriptionText_Prefab",
                reproStepsText:"BugReport_Steps",
                extraFieldLabel:"BugReport_PrefabName"),
            new CategoryInfo(kCategory_Extension, "extension",
                descText:"BugReport_DescriptionText_Extension",
                reproStepsText:"BugReport_Steps",
                extraFieldLabel:"BugReport_ExtensionName")
        };

        /// <summary>
        /// Returned by GetCategoryInfo for an unselected or unknown category, so callers always get
        /// an object with the default placeholder texts and no extra field.
        /// </summary>
        private static readonly CategoryInfo NoCategory = new CategoryInfo(string.Empty, string.Empty);

        /// <summary>
        /// Collects the localised names of the targets whose bit 1L &lt;&lt; key is set and sorts
        /// them alphabetically; the result fills the readable platform section of the issue body.
        /// Example: keys 2 and 5 make a mask of 4 + 32 = 36 and give two names.
        /// </summary>
        private static List<string> PlatformLabels(long pmask)
        {
            var retList = new List<string>();
            foreach (var kvp in Targets.TargetList)
            {
                var tmask = 1L << kvp.Key;
                if ((pmask & tmask) != 0)
                {
                    retList.Add(Language.GetString(kvp.Value));
                }
            }

            // sort
            retList = retList.OrderBy(_s => _s).ToList();
            return retList;
        }

        /// <summary>
        /// Unlike PlatformLabels, this tests each TargetMask value directly against the mask and
        /// returns raw names in dictionary order. It is used for issue labels and analytics.
        /// </summary>
        private static List<string> PlatformNames(long pmask)
        {
            var retList = new List<string>();
            foreach (var kvp in Targets.TargetMask)
            {
                if ((pmask & kvp.Value) != 0)
                {
                    retList.Add(kvp.Key);
                }
            }
            return retList;
        }

        /// <summary>
        /// Recomputed on every read by OR-ing 1L &lt;&lt; t for each console target, so it uses the
        /// same bit layout as the platform mask.
        /// </summary>
        private static long ConsoleTargetsMask
        {
            get
            {
                long consoleMask = 0;
                foreach (var t in Targets.ConsoleTargets)
                {
                    consoleMask |= (1L << t);
                }
                return consoleMask;
            }
        }

        private bool IsCrashReport => mCrashReportParams != null;

        [PluginFunction("show_start_page", "", "show the start page", "command", null)]
        public void OnShowStartPage()
        {
            // refresh the start page
            if (ms_currentWindow != null)
            {
                WindowInterface.RemoveWindow(ms_currentWindow);
                WindowInterface.AddWindow(ms_currentWindow, false, false);
            }
        }

        /// <summary>
        /// If an instance is already running, this new one only focuses the existing dialog and
        /// asks to be deactivated. Otherwise a first module parameter that is a
        /// CrashBugReportParams marks this as a crash report. Signed-in users and crash reports
        /// skip the sign-in dialog.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            m_ide = _ide;

            if (ms_instance != null)
            {
                if (ms_currentWindow != null)
                {
                    WindowInterface.SetFocus(ms_currentWindow, true, false, false);
                }
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            }
            else
            {
                ms_instance = this;
                mCrashReportParams = _ide.Params.FirstOrDefault() as CrashBugReportParams;

                StyleManager.Set(this, "bugreport_style");

                // if logged in then proceed straight to the bug report dialog
                if (IDE.CurrentUser.IsLoggedIn || IsCrashReport)
                {
                    CheckRuntimeVersion();
                }
                else
                {
                    ShowSignInDialog();
                }
            }
        }

        /// <summary>
        /// Each button starts its path before closing the window. The close handler shuts down only
        /// while State is still Login, so closing without choosing, or choosing to sign in, ends
        /// this instance. ShowBugReportDialog moves the state on and keeps it alive.
        /// </summary>
        private void ShowSignInDialog()
        {
            var gadgetList = WindowInterface.CreateLayout("BugReport_SignInDialog2");
            Window win = gadgetList[0] as Window;
            var btnGMAPI = win.FindGadget<Button>("btn_continue");
            var btnLogin = win.FindGadget<Button>("btn_signin");
            var legacyLogin = win.FindGadget<LinkLabel>("legacy_sign_in_label");

            var legacyPanel = win.FindGadget<StackPanel>("legacy_panel");
            // The legacy sign-in option is hidden when the gm-auth-login feature is on.
            legacyPanel.RequestDisabled = IDE.IsFeatureEnabled("gm-auth-login", false);

            var accountsLabel = win.FindGadget<EmbeddedLinkLabel>("label_account_link");
            accountsLabel.LocalisationArguments = new string[] { MacroExpansion.Expand("${accountsURI}") };

            btnGMAPI.OnButtonClick.DoEveryTime(() =>
            {
                CheckRuntimeVersion();
                win.Close(eWindowCloseReason.None);
            });

            btnLogin.OnButtonClick.DoEveryTime(() =>
            {
                WindowInterface.LoginUser(false);
                win.Close(eWindowCloseReason.None);
            });

            legacyLogin.OnClick = () =>
            {
                WindowInterface.LoginUser(true);
                win.Close(eWindowCloseReason.None);
            };

            WindowInterface.AddWindow(win, false, false);
            WindowInterface.SetFocus(win, true, false, false);

            State = eState.Login;
            ms_currentWindow = win;

            win.OnCloseComplete.DoEveryTime(() =>
            {
                if (State == eState.Login)
                {
                    Shutdown();
                }
            });
        }

        /// <summary>
        /// Build and in-game categories show the platform picker; every other category keeps the
        /// mask at 0.
        /// </summary>
        private static bool ShouldShowPlatformSelector(string _catID)
        {
            switch (_catID)
            {
                case kCategory_Build_GMS2: { return true; }
                case kCategory_Build_GMRT: { return true; }
                case kCategory_InGame_GMS2: { return true; }
                case kCategory_InGame_GMRT: { return true; }
            }
            return false;
        }

        private static bool IsRuntimeCategory(string _catId)
        {
            return _catId == kCategory_InGame_GMS2 || _catId == kCategory_InGame_GMRT;
        }

        /// <summary>
        /// Categories for which submitting without the project, while a project is loaded, asks
        /// whether to include it.
        /// </summary>
        private static bool ShouldRequestProject(string _catID)
        {
            switch (_catID)
            {
                case kCategory_InGame_GMS2: { return true; }
                case kCategory_InGame_GMRT: { return true; }
                case kCategory_Prefab: { return true; }
                case kCategory_Extension: { return true; }
            }
            return false;
        }

        private static string[] BugCategoryLabels(string _catId)
        {
            var catInfo = GetCategoryInfo(_catId);
            return catInfo?.Labels;
        }

        private static CategoryInfo GetCategoryInfo(string _catId)
        {
            var retObj = CategoryLabels.FirstOrDefault(_catInfo => _catInfo.Category == _catId);
            if (retObj == null)
            {
                return NoCategory;
            }
            return retObj;
        }

        /// <summary>
        /// Warns about or blocks a runtime that is far from the IDE version. Only builds that are
        /// neither debug nor public are checked, and only when matching.runtime next to the
        /// executable gives a version. A beta IDE's minor number is divided by 100, so 200 counts
        /// as 2. A runtime whose minor is 100 or more counts as beta and is divided the same way. A
        /// beta/non-beta mismatch blocks; otherwise the distance decides, at 12 minor steps per
        /// major.
        /// </summary>
        private void CheckRuntimeVersion()
        {
            var verIDE = IDE.IDEVersion;
            var verRT = RuntimeEntry.Active.Version;

            IDE.eBuildType buildType = IDE.GetIDEBuildType();
            bool isMasterIDE = buildType == IDE.eBuildType.eBuildType_Public;
            bool isBetaIDE = buildType == IDE.eBuildType.eBuildType_Beta;
            bool isDevIDE = buildType == IDE.eBuildType.eBuildType_Debug;

            var assemblyDir = FileAPIPath.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var strIDEVersion = verIDE.ToString();
            var strRTVersion = verRT.ToString();
            // A missing or empty value skips the whole check.
            var creatorVersionStr = FileIO.ReadTextFile(FileAPIPath.Combine(assemblyDir, "matching.runtime"))?.Trim();
            Version creatorVersion = null;
            if (!string.IsNullOrEmpty(creatorVersionStr))
            {
                creatorVersion = new Version(creatorVersionStr);
            }

            var rtMismatch = false;
            var rtMatch = true;
            // only check release builds with a known matching runtime
            if (!isDevIDE && !isMasterIDE && (creatorVersion != null))
            {
                // check version mismatch
                int majorIDEVer = verIDE.Major;
                int minorIDEVer = verIDE.Minor;
                if (isBetaIDE)
                {
                    minorIDEVer /= 100;
                }
                int majorRTVer = verRT.Major;
                int minorRTVer = verRT.Minor;
                bool rtIsBeta = minorRTVer >= 100;
                if (rtIsBeta)
                {
                    minorRTVer /= 100;
                }
                if (rtIsBeta != isBetaIDE)
                {
                    rtMismatch = true;
                    rtMatch = false;
                }
                else
                {
                    // Example: IDE 3.2 against runtime 2.11 gives |(1*12) + (2-11)| = 3, which
                    // warns but keeps the continue button. A distance of 4 or more removes the
                    // continue button. Below 2 no dialog appears.
                    var versionDifference = Math.Abs(((majorIDEVer - majorRTVer) * 12) + (minorIDEVer - minorRTVer));
                    if (versionDifference >= 4)
                    {
                        rtMismatch = true;
                        rtMatch = false;
                    }
                    else if (versionDifference >= 2)
                    {
                        rtMismatch = true;
                    }
                }
            }

            // creatorVersion is non-null here, because rtMismatch is only set inside the block
            // that requires it.
            if (rtMismatch)
            {
                var gadgetList = WindowInterface.CreateLayout("BugReport_RTVersionDialog");
                var win = gadgetList[0] as Window;

                var msg1 = win.FindGadget<Label>("msg1");
                var msg2 = win.FindGadget<Label>("msg2");
                var btnCancel = win.FindGadget<Button>("btn_cancel");
                var btnUpdateRT = win.FindGadget<Button>("btn_update");
                var btnContinue = win.FindGadget<Button>("btn_continue");

                if (!rtMatch)
                {
                    btnContinue.Destroy();
                }

                var strCreatorVerTidied = creatorVersion.Major.ToString() + "." + creatorVersion.Minor.ToString();
                msg1.LocalisationArguments = new string[] { strIDEVersion, strRTVersion };
                msg2.LocalisationArguments = new string[] { creatorVersion.ToString(), strCreatorVerTidied };

                btnCancel.OnButtonClick.DoEveryTime(() =>
                {
                    win.Close(eWindowCloseReason.None);
                });

                btnUpdateRT.OnButtonClick.DoEveryTime(() =>
                {
                    // Opens preferences at the runtime feed that matches the IDE's build type.
                    string strPrefsPath = "machine." + "Runtime Feeds" + (isBetaIDE ? ".Beta" : ".Master");
                    Command.execute("open_prefs_tree", new object[] { strPrefsPath });
                    win.Close(eWindowCloseReason.None);
                });

                // The form is shown first, so ms_currentWindow already points at it when this
                // dialog is destroyed and the destroy handler below does not shut down.
                btnContinue.OnButtonClick.DoEveryTime(() =>
                {
                    ShowBugReportDialog();
                    win.Close(eWindowCloseReason.None);
                });

                ms_currentWindow = win;
                IDE.WindowManager.AddWindow(win, false, false);
                IDE.WindowManager.SetFocus(win);

                // Ends the module unless continue has already made the form the current window.
                win.OnDestroyed.DoEveryTime((GUIBase _g) =>
                {
                    if (ms_currentWindow == win)
                    {
                        Shutdown();
                    }
                });
            }
            else
            {
                ShowBugReportDialog();
            }
        }

        /// <summary>
        /// Builds the report form, wires every field to UpdateEnableSubmit, and then fills it from
        /// the crash parameters or a saved draft. The draft is used up: after it is applied, the
        /// in-memory copy is cleared and its file deleted.
        /// </summary>
        private void ShowBugReportDialog()
        {
            Window win = WindowInterface.CreateLayout("BugReportWindow")[0] as Window;

            // limit the dialog height so the OK/Cancel buttons are visible when Position='Center'
            float dpiToScreen = win.DPIPixelToScreenConversion;
            // Example: a screen 1080 pixels high with a conversion of 1.5 caps the dialog at 1080
            // - 150 = 930 pixels.
            int maxDialogHeight = WindowManager.Height - (int)(100.0f * dpiToScreen);
            if (win.Height.ToPixels(win) > maxDialogHeight)
            {
                win.Height = new GUIMeasurement(maxDialogHeight);
            }

            WindowInterface.AddWindow(win, false, false);

            mDescLabel = win.FindGadget<Label>("desc_label");
            mWarningLabel = win.FindGadget<Label>("desc_warning");
            mDescPanel = win.FindGadget("desc_panel");
            mDescTextbox = win.FindGadget<MultiLineTextBox>("textbox_desc");
            mDescTextbox.WrapDefaultText = true;
            mDescHelpIcon = win.FindGadget<Image>("description_help_icon");
            mStepsTextbox = win.FindGadget<MultiLineTextBox>("textbox_steps");
            mStepsHelpIcon = win.FindGadget<Image>("steps_help_icon");
            if (mStepsTextbox != null)
            {
                mStepsTextbox.WrapDefaultText = true;
            }
            mDescTextbox.WrapText = true;
            mStepsTextbox.WrapText = true;
            mTitleLabel = win.FindGadget<Label>("title_label");
            mTitleTextbox = win.FindGadget<TextBox>("textbox_title");
            mIncludeProjectCombo = win.FindGadget<ComboBox>("attach_project_combo");
            mIncludeProjectLabel = win.FindGadget<Label>("attach_project_label");
            mIncludeProjectHelpIcon = win.FindGadget("attach_project_helpicon");

            // The Yes/No items come from eBugRepYesNo. MakeSavedReport compares the chosen value
            // with eBugRepYesNo.Yes by name.
            mIncludeProjectCombo.SelectionListBox.AddEnumList(typeof(eBugRepYesNo), null);
            mIncludeProjectCombo.DefaultCaption = "BugReport_PleaseSelect";


            var cancelButton = win.FindGadget<Button>("btn_cancel");
            mBtnSubmit = win.FindGadget<Button>("btn_submit");
            var attachButton = win.FindGadget<Button>("btn_attach_files");
            mAttachPanel = win.FindGadget("attach_panel");
            mFileItemPanel = win.FindGadget("file_panel");
            mFileItemStack = win.FindGadget<StackPanel>("file_stack");
            mFileItemPanel.RequestDisabled = true;

            var accountsLabel = win.FindGadget<EmbeddedLinkLabel>("label_github_auth");
            accountsLabel.LocalisationArguments = new string[] { MacroExpansion.Expand("${accountsURI}") };

            mCategoryCombo = win.FindGadget<ComboBox>("category_combo");
            mCategoryLabel = win.FindGadget<Label>("category_label");

            // find label that will fit all categories
            float longestLength = 0;
            // Fills the category list and measures each localised caption, so the combo can be as
            // wide as the widest one.
            foreach (CategoryInfo labelInfo in CategoryLabels)
            {
                string sLabel = labelInfo.Category;
                Label label = new Label();
                label.Left = GUIMeasurement.NativePixels(0.0f);
                label.LocalisationCaption = sLabel;
                label.Tag = sLabel;
                mCategoryCombo.SelectionListBox.AddListItem(label);
                float textWidth, textHeight;
                label.MeasureString(label.Caption, out textWidth, out textHeight);
                longestLength = Math.Max(longestLength, textWidth);
            }

            // pc combo seems to have 10 pixels padding to gui style width, and 36 pixels including scroll bar
            float d = longestLength + (36.0f * dpiToScreen);

            mCategoryCombo.DefaultCaption = "BugReport_PleaseSelect";
            mCategoryCombo.Width = GUIMeasurement.DpiPixels(d);

            mIssueVisPanel = win.FindGadget("issue_vis_panel");
            mGridAttach = win.FindGadget<Grid>("grid_attach");


            mIssueVisCombo = win.FindGadget<ComboBox>("issue_vis_combo");
            mIssueVisLabel = win.FindGadget<Label>("issue_vis_label");
            mIssueVisCombo.AddEnumListWithHelpWrapped(typeof(eBugReportVis), new string[] { "BugReport_PublicTT", "BugReport_PrivateTT" });
            mIssueVisCombo.DefaultCaption = "BugReport_PleaseSelect";

            // Only staff or enterprise users may choose private issues; everyone else gets a
            // disabled visibility panel with the first item selected. Enterprise users also get
            // the first item preselected but can change it. Staff must pick one themselves before
            // submit is enabled.
            bool usePrivateBugsAllowed = IDE.CurrentUser.Staff || IDE.CurrentUser.Enterprise;
            if (!usePrivateBugsAllowed)
            {
                mIssueVisPanel.RequestDisabled = true;
            }

            if (!usePrivateBugsAllowed || IDE.CurrentUser.Enterprise)
            {
                // auto-select 'public' item
                mIssueVisCombo.SelectionListBox.SelectFirstItem();
            }

            // Manual URL field inits
            mExtraFieldPanel = win.FindGadget("manual_url_panel");
            mExtraFieldLabel = win.FindGadget<Label>("manual_url_label");
            mExtraFieldTextBox = win.FindGadget<TextBox>("textbox_manual_url");
            // The extra-field and platform panels start hidden. UpdateEnableSubmit shows them for
            // the categories that use them.
            mExtraFieldPanel.RequestDisabled = true;

            mPlatformsPanel = win.FindGadget("platform_select_panel");
            mPlatformsBtn = win.FindGadget<Button>("platforms_button");
            mPlatformsBtn.OnButtonClick.DoEveryTime(ShowPlatformsPopup);
            mPlatformsPanel.RequestDisabled = true;

            // Cancel only destroys the form; the destroy handler below decides whether that ends
            // the module.
            cancelButton.OnButtonClick.DoEveryTime(() =>
            {
                m_window.Destroy();
            });

            attachButton.OnButtonClick.DoEveryTime(BrowseForAttachedFiles);

            mAttachPanel.OnOSDnd.DoEveryTime(OnOsDndDrag);

            m_window = win;
            WindowInterface.SetFocus(m_window, true, false, false);
            mBtnSubmit.OnButtonClick.DoEveryTime(SubmitReportClick);

            // Ends the module only when the form is destroyed while still in the BugReport state.
            // DoSubmitReport sets Submitting before destroying the form, so the submission carries
            // on. Any open project question is destroyed with the form.
            m_window.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                if (_g == m_window && State == eState.BugReport)
                {
                    Shutdown();
                }
                m_window = null;
                m_confirmDialog?.Destroy();
                m_confirmDialog = null;
            });

            // Keeps the project option in step with project load and close. Shutdown removes both
            // subscriptions.
            IDE.OnProjectLoaded.DoEveryTime(OnProjectLoaded);
            IDE.OnProjectClosed.DoEveryTime(UpdateAfterProjectChange);
            UpdateAfterProjectChange();

            ms_currentWindow = m_window;
            State = eState.BugReport;

            // if we're a crash report then default to crash category
            if (!IsCrashReport)
            {
                ApplySavedReport();
            }
            else
            {
                win.LocaliseTitle = "BugReport_WindowTitle_Crash";
                mCategoryCombo.ValueFromString(kCategory_Crash);
                // Locked so a crash report can't be moved to another category.
                mCategoryCombo.Deactivated = true;
            }

            // Whatever was restored now lives only in the form. MakeSavedReport makes a new draft
            // on submit or on a license change.
            ms_savedReport = null;
            DeleteSavedReport();

            // Called once now so the submit button and warnings match the restored values, then
            // again after every text or selection change.
            UpdateEnableSubmit();
            mDescTextbox.OnTextChanged.DoEveryTime(_value =>
            {
                UpdateEnableSubmit();
            });
            mTitleTextbox.OnTextChanged.DoEveryTime(_value =>
            {
                UpdateEnableSubmit();
            });
            mExtraFieldTextBox.OnTextChanged.DoEveryTime(_value =>
            {
                UpdateEnableSubmit();
            });
            mCategoryCombo.OnSelectionChange.DoEveryTime(_g =>
            {
                UpdateEnableSubmit();
            });
            mIssueVisCombo.OnSelectionChange.DoEveryTime(_g =>
            {
                UpdateEnableSubmit();
            });
            mIncludeProjectCombo.OnSelectionChange.DoEveryTime(_g =>
            {
                UpdateEnableSubmit();
            });

            // close dialog if license changes
            SolbeTec.IDE.OnLicenseChanged.DoEveryTime(OnLicenseChanged);
        }

        /// <summary>
        /// Takes a snapshot of the form into ms_savedReport before destroying it, so the draft is
        /// written on dispose and offered again next time.
        /// </summary>
        private void OnLicenseChanged()
        {
            if (State == eState.BugReport)
            {
                MakeSavedReport();
                ms_currentWindow?.Destroy();
            }
        }

        /// <summary>
        /// Drag-and-drop from the OS onto the attach panel. Events without a file list are ignored,
        /// Enter and Leave toggle the highlight, and a drop clears it and adds the files.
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
                case eOSDndEventType.Leave:
                    {
                        HighlightAttachPanel(false);
                        break;
                    }
                case eOSDndEventType.FilesDropped:
                    {
                        HighlightAttachPanel(false);
                        AddAttachedFiles(_fileNames);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void HighlightAttachPanel(bool _hilight)
        {
            if (mAttachPanel != null)
            {
                // DragColour comes from the drag_colour style property; otherwise the panel
                // returns to white.
                mAttachPanel.ContentColour = _hilight ? DragColour : Core.Utils.Colour.White;
                mAttachPanel.RequireRender = true;
            }
        }

        /// <summary>
        /// Adds one row per path. A path already in the list (exact string match) gets no new
        /// gadget; the existing one is passed to AddChildGadget instead. The file panel is shown
        /// only while the list holds at least one row.
        /// </summary>
        private void AddAttachedFiles(IEnumerable<string> _fileNames)
        {
            foreach (var file in _fileNames)
            {
                var fileItem = new FileItemGadget(file);

                // Removing a row checks the count again, so the panel hides when the last file
                // goes.
                fileItem.mDeleteButton.OnButtonClick.DoEveryTime(() =>
                {
                    fileItem.RemoveFromParent();
                    mFileItemPanel.RequestDisabled = (mFileItemStack.StackedGadgets.Count() <= 0);
                });

                // prevent same file being added twice
                var existing = mFileItemStack.StackedGadgets.Where(_g => _g is FileItemGadget).Select(_g => (FileItemGadget)_g).FirstOrDefault(_g => _g.FilePath == file);
                if (existing != null)
                {
                    fileItem = existing;
                }

                mFileItemStack.AddChildGadget(fileItem);
            }
            mFileItemPanel.RequestDisabled = (mFileItemStack.StackedGadgets.Count() <= 0);
        }

        /// <summary>
        /// Multi-select file picker. A non-empty List&lt;string&gt; result is added, and dialog
        /// errors are ignored.
        /// </summary>
        private void BrowseForAttachedFiles()
        {
            var fileDialog = FileSystem.OpenFileDialog();
            fileDialog.MultiSelect = true;

            fileDialog.ShowDialog((object _result, object _data) =>
            {
                var fileToLoad = _result as List<string>;
                if (fileToLoad != null && fileToLoad.Any())
                {
                    AddAttachedFiles(fileToLoad);
                }
            },
            (error, message, data) => { });
        }

        private void OnProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage)
        {
            UpdateAfterProjectChange();
        }

        /// <summary>
        /// Does nothing once the form is gone. Without a loaded project, the include-project
        /// controls are disabled and the answer forced to No, which also satisfies the project
        /// check in UpdateEnableSubmit. The prefab lists are refreshed for whichever project is
        /// current.
        /// </summary>
        private void UpdateAfterProjectChange()
        {
            if (m_window == null)
            {
                return;
            }

            var projectLoaded = (ProjectInfo.Current != null);
            mIncludeProjectCombo.Deactivated = mIncludeProjectLabel.Deactivated = mIncludeProjectHelpIcon.Deactivated = !projectLoaded;
            if (!projectLoaded)
            {
                mIncludeProjectCombo.ValueFromString(eBugRepYesNo.No.ToString());
            }

            CreateBugPackageModule.BugPkgHelper.CheckPrefabsForCurrentProject(out mListOfPrefabsUsed, out mPrefabsToCopy);
        }

        // ensure all conditions allow submitting
        private void UpdateEnableSubmit()
        {
            // Submit needs a title, description, category and visibility; an answer to the project
            // question unless that combo is disabled; and the extra field when the category has
            // one. A title under 20 or a description under 30 characters also blocks it. The title
            // warning wins when both are short, so a 15-character title shows the 20-character
            // warning even if the description is short too.
            var strDesc = mDescTextbox.Text;
            var strTitle = mTitleTextbox.Text;
            var descLen = strDesc?.Length ?? 0;
            var titleLen = strTitle?.Length ?? 0;

            bool descFilled = !string.IsNullOrEmpty(strDesc);
            bool titleFilled = !string.IsNullOrEmpty(strTitle);
            bool catSelected = mCategoryCombo.SelectionListBox.GadgetSelections.Any();
            bool visSelected = mIssueVisCombo.SelectionListBox.GadgetSelections.Any();
            bool projectSelected = (mIncludeProjectCombo.Deactivated == true) || mIncludeProjectCombo.SelectionListBox.GadgetSelections.Any();

            string strCatId = mCategoryCombo.ValueToString();
            CategoryInfo categoryInfo = GetCategoryInfo(strCatId);
            bool extraContentLabel = !string.IsNullOrEmpty(categoryInfo.ExtraFieldLabel);
            bool extraContentTextFilled = !string.IsNullOrEmpty(mExtraFieldTextBox.Text);
            if (extraContentLabel)
            {
                mExtraFieldLabel.LocalisationCaption = categoryInfo.ExtraFieldLabel;
            }

            // The extra field, placeholders and help tooltips follow the chosen category, falling
            // back to NoCategory's defaults when none is chosen.
            mExtraFieldPanel.RequestDisabled = !extraContentLabel;
            mDescTextbox.DefaultLocalisation = mDescHelpIcon.ToolTipLocalisationCaption = categoryInfo.DescriptionText;
            mStepsTextbox.DefaultLocalisation = mStepsHelpIcon.ToolTipLocalisationCaption = categoryInfo.ReproStepsText;

            // platform mask panel
            bool showPlatformPanel = ShouldShowPlatformSelector(strCatId);
            mPlatformsPanel.RequestDisabled = !showPlatformPanel;
            // Hiding the platform panel also drops any earlier choice, so a mask can't be sent
            // with a category that never showed the picker.
            if (mPlatformsPanel.RequestDisabled)
            {
                mPlatformsMask = 0;
            }

            // Extra text is required only when the chosen category defines an extra field label.
            var enableSubmit = descFilled && titleFilled && catSelected && visSelected && projectSelected && (!extraContentLabel || extraContentTextFilled);

            // mandatory title and desc lengths
            bool badTitleLenth = titleFilled && (titleLen < kMinTitleCharacters);
            bool badDescLenth = descFilled && (descLen < kMinDescCharacters);

            if (badTitleLenth)
            {
                enableSubmit = false;
                mWarningLabel.LocalisationCaption = "BugReport_TitleMinCharWarning";
                mWarningLabel.LocalisationArguments = new string[] { kMinTitleCharacters.ToString()};
            }
            else if (badDescLenth)
            {
                enableSubmit = false;
                mWarningLabel.LocalisationCaption = "BugReport_DescMinCharWarning";
                mWarningLabel.LocalisationArguments = new string[] { kMinDescCharacters.ToString() };
            }
            else
            {
                mWarningLabel.LocalisationCaption = "BugReport_DescWarning";
                mWarningLabel.LocalisationArguments = null;
            }

            // The warning label is hidden exactly when submitting is allowed.
            mWarningLabel.RequestDisabled = enableSubmit;
            mBtnSubmit.Deactivated = !enableSubmit;

            // Fields that are missing or too short get the label_error style and the rest get
            // label_reactivated. The project label is only restyled while its combo is active.
            mDescLabel.StyleName = (descFilled && !badDescLenth) ? "label_reactivated" : "label_error";
            mDescPanel.StyleName  = (descFilled && !badDescLenth) ? "br_zeroalpha" : "label_error";
            mTitleLabel.StyleName = (titleFilled && !badTitleLenth) ? "label_reactivated" : "label_error";
            mCategoryLabel.StyleName = catSelected ? "label_reactivated" : "label_error";
            mIssueVisLabel.StyleName = visSelected ? "label_reactivated" : "label_error";
            mExtraFieldLabel.StyleName = extraContentTextFilled ? "label_reactivated" : "label_error";
            if (!mIncludeProjectCombo.Deactivated)
            {
                mIncludeProjectLabel.StyleName = projectSelected ? "label_reactivated" : "label_error";
            }
        }

        /// <summary>
        /// Unhooks IDE events and clears the statics so a later Initialise can start a new flow. It
        /// detaches the uploader's callbacks so a running upload stops touching the dialog, drops
        /// the progress gadgets those callbacks check for null, and asks for deactivation. It can
        /// run more than once; the early return only applies after Dispose.
        /// </summary>
        private void Shutdown()
        {
            if (disposed == true)
            {
                return;
            }

            IDE.OnProjectLoaded.Remove(OnProjectLoaded);
            IDE.OnProjectClosed.Remove(UpdateAfterProjectChange);
            IDE.OnLicenseChanged.Remove(OnLicenseChanged);

            ms_instance = null;
            ms_currentWindow = null;
            m_window = null;

            mCTS?.Dispose();
            if (mUploader != null)
            {
                mUploader.UploadProgressCB = null;
                mUploader.UploadStartedCB = null;
                mUploader.UploadCompleteCB = null;
            }
            mProgressBar = null;
            mUploadingLabel = null;
            mCancelUploadBtn = null;
            m_confirmDialog?.Destroy();
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        /// <summary>
        /// Paths of the listed files in list order, skipping any other gadgets in the stack.
        /// </summary>
        private List<string> AttachedFilePaths => mFileItemStack.StackedGadgets.Where(_g => _g is FileItemGadget).Select(_g => ((FileItemGadget)_g).FilePath).ToList();

        /// <summary>
        /// Takes a snapshot of the form, then decides whether to ask about the project. If the
        /// project was not chosen and one is loaded, it asks only for categories from
        /// ShouldRequestProject. If no project is loaded, a crash report asks when its recorded
        /// project file exists. Every other case submits directly.
        /// </summary>
        private void SubmitReportClick()
        {
            MakeSavedReport();
            // Captured here so every dialog after the form opens on the same desktop.
            DesktopID = WindowManager.CurrentDesktopID;

            // project not included in the bug report so might need prompting to include it
            if (!ms_savedReport.IncludeProject)
            {
                // if project loaded then ask user if they want to include
                if (ProjectInfo.Current != null)
                {
                    if (ShouldRequestProject(ms_savedReport.CategoryID))
                    {
                        ShowRequestProjectDialog();
                    }
                    else
                    {
                        DoSubmitReport();
                    }
                }
                else if (IsCrashReport)
                {
                    // check if a crash report and project loaded
                    if (!string.IsNullOrEmpty(mCrashReportParams.projectFile) && FileIO.CheckFileExists(mCrashReportParams.projectFile))
                    {
                        ShowRequestCrashProjectDialog(mCrashReportParams.projectFile);
                    }
                    else
                    {
                        DoSubmitReport();
                    }
                }
                else
                {
                    DoSubmitReport();
                }
            }
            else
            {
                DoSubmitReport();
            }
        }

        /// <summary>
        /// Builds the bundle in a new temp folder. State moves to Submitting before the form is
        /// destroyed, so the form's destroy handler does not shut down. The log, settings and
        /// project-layout saves run synchronously. The log copies and zips then run as a chain of
        /// callbacks that ends in FinishPackagingReport.
        /// </summary>
        private void DoSubmitReport()
        {
            State = eState.Submitting;
            m_window.Destroy();
            ms_currentWindow = null;

            ShowProgressMessage("BugReport_Creating");

            // these saves are not threaded as they need to be guaranteed finished before we process more things
            mTempDir = CreateBugPackageModule.BugPkgHelper.MakeTempDir();

            // These write logs, metadata and settings straight into the temp folder, which becomes
            // the root of the zip.
            CrashReporter.SaveLogFiles(mTempDir);
            CrashReporter.SaveMetaJson(mTempDir);
            CrashReporter.SaveUMJson(mTempDir);
            CrashReporter.SavePlist(mTempDir);
            CrashReporter.SaveLocalSettings(mTempDir);

            // The layout comes from the loaded project or, for a crash report, from the layout
            // folder named in its parameters.
            if (ms_savedReport.IncludeProject)
            {
                if (ProjectInfo.Current != null)
                {
                    CreateBugPackageModule.BugPkgHelper.SaveProjectLayoutFiles(mTempDir);
                }
                else if (IsCrashReport && !string.IsNullOrEmpty(mCrashReportParams.projectLayoutDir))
                {
                    CreateBugPackageModule.BugPkgHelper.CopyProjectLayoutFolder(mTempDir, mCrashReportParams.projectLayoutDir);
                }
            }
            CreateBugPackageModule.BugPkgHelper.SaveOutputPanelText(mTempDir);

            try
            {
                var fullFilepath = FileAPIPath.Combine(mTempDir, "bugreport.json");
                var json = JsonConvert.SerializeObject(ms_savedReport, Formatting.Indented);
                // wait() blocks until the file is written, so it is present before the folder is
                // zipped.
                FileSystem.WriteText(fullFilepath, json, eFileMode.Create).wait();
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "DoSubmitReport: Exception serialising bugreport.json:\n{0}\n{1}", e.Message, e.StackTrace);
            }

            // Define paths
            var target = CreateBugPackageModule.BugPkgHelper.MakeTempDir();
            // The zips go into a second temp folder so they are not inside the folder being
            // compressed.
            mZipDestPath = FileAPIPath.Combine(target, "bugReport.zip");
            var zipWithoutProjectPath = FileAPIPath.Combine(target, "bugReport_noProject.zip");
            // Stays null unless the no-project zip below succeeds; null means the uploader has no
            // fallback.
            mZipDestNoProjectPath = null;

            // The order matters. The logs must be enumerated before CopyAttachedFiles reads
            // m_gzLogsToInclude, and the no-project zip is taken before FinishPackagingReport adds
            // the project.
            EnumerateLogFiles(() =>
            {
                this.CopyAttachedFiles(() =>
                {
                    // if the project is to be included, zip up the bundle before it is added, ready for fallback
                    if (ms_savedReport.IncludeProject)
                    {
                        CreateBugPackageModule.BugPkgHelper.CompressDirectory(zipWithoutProjectPath, mTempDir, CancellationToken.None, _error =>
                        {
                            if (_error == null)
                            {
                                mZipDestNoProjectPath = zipWithoutProjectPath;
                            }
                            FinishPackagingReport();
                        });
                    }
                    else
                    {
                        FinishPackagingReport();
                    }
                });
            });
        }

        /// <summary>
        /// Adds the project if it was chosen, then packages. A loaded project is zipped with its
        /// prefabs into the temp folder, and the flow continues in OnProjectZipped. A crash
        /// report's project that isn't loaded is compressed from its folder into &lt;name&gt;.zip
        /// in the temp folder, and packaging goes ahead whether or not that worked.
        /// </summary>
        private void FinishPackagingReport()
        {
            if (ms_savedReport.IncludeProject && ProjectInfo.Current != null)
            {
                // list the prefabs used by the project
                if (mListOfPrefabsUsed?.Any() == true)
                {
                    // Written only when there are prefab names to list.
                    FileIO.WriteAllLines(FileAPIPath.Combine(mTempDir, "prefabs.txt"), mListOfPrefabsUsed);
                }

                CreateBugPackageModule.BugPkgHelper.ZipProjectWithPrefabs(ProjectInfo.Current, mPrefabsToCopy, mTempDir, CancellationToken.None, OnProjectZipped, OnProjectZipProgress, false);
                return;
            }

            // crash reports may reference a project that isn't loaded
            if (ms_savedReport.IncludeProject && !string.IsNullOrEmpty(mCrashReportParams?.projectFile))
            {
                var projectName = FileAPIPath.GetFileNameWithoutExtension(mCrashReportParams.projectFile);
                var projectZipPath = FileAPIPath.Combine(mTempDir, projectName + ".zip");
                var projectDir = FileAPIPath.GetDirectoryName(mCrashReportParams.projectFile);
                CreateBugPackageModule.BugPkgHelper.CompressDirectory(projectZipPath, projectDir, CancellationToken.None, _error =>
                {
                    PackageReport();
                });
                return;
            }

            PackageReport();
        }

        /// <summary>
        /// On failure the user decides: Yes packages without the project, and No abandons the
        /// report and shuts the module down.
        /// </summary>
        private void OnProjectZipped(bool _success, string _error)
        {
            if (_success)
            {
                PackageReport();
                return;
            }

            if (_error != null)
            {
                Log.WriteLine(eLog.Error, "BugReport:ZipProject failed with error: {0}", _error);
            }

            // ask whether to send the report without the project
            WindowManager.OnPostInput.DoOnce(() =>
            {
                ConfirmDialog.ShowDialog("YesNoDialog", (_result) =>
                {
                    if (_result == ConfirmDialog.eResult.Yes)
                    {
                        PackageReport();
                        return;
                    }

                    ms_currentWindow?.Destroy();
                    ms_currentWindow = null;
                    Shutdown();
                }, "BugReport_SendReportAnyway", "BugReport_Send");
            });
        }

        /// <summary>
        /// Progress text from the zip helper is written to the console on the UI thread.
        /// </summary>
        private void OnProjectZipProgress(string _progressMsg)
        {
            WindowManager.OnPostInput.DoOnce(() =>
            {
                ShowProgressMessage(_progressMsg);
            });
        }

        /// <summary>
        /// The targets the user may pick in the popup, as a bit mask. The kPlatformReddit target
        /// needs IDE.Reddit_FeatureAllowed. A console target is dropped when its name is found in
        /// TargetMask and the user lacks the license to run it; a console whose name isn't found
        /// stays allowed.
        /// </summary>
        private long AllowedPlatformsMask
        {
            get
            {
                long allowedMask = 0;
                foreach (var kvp in Targets.TargetList)
                {
                    // don't allow Reddit if they don't have access to Reddit publishing feature
                    if (kvp.Key == kPlatformReddit && !IDE.Reddit_FeatureAllowed)
                    {
                        continue;
                    }

                    var tmask = 1L << kvp.Key;

                    // check if platform console and if its allowed
                    if (Targets.ConsoleTargets.Contains(kvp.Key))
                    {
                        // does this platform have a license to run?
                        var targInfo = Targets.TargetMask.FirstOrDefault(_kvp => _kvp.Value == tmask);
                        var userTarget = targInfo.Key;
                        if (!string.IsNullOrEmpty(userTarget) && !IDE.CurrentUser.CanRunPlatform(userTarget))
                        {
                            continue;
                        }
                    }

                    allowedMask |= tmask;
                }
                return allowedMask;
            }
        }

        /// <summary>
        /// Shows one checkbox per allowed target, sorted by localised name. Each box is tagged with
        /// its target key and starts checked if its bit is already in mPlatformsMask.
        /// </summary>
        private void ShowPlatformsPopup()
        {
            var popup = new PopupWindow();
            popup.DestroyOnClose = true;
            popup.StyleName = "br_platforms_popup";
            popup.AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("ABBorderlessWindowFrame")), null);
            popup.OnLayoutCreated.Throw();

            var listbox = new ListBox();
            listbox.Top = GUIMeasurement.NativePixels(0);
            popup.AddChildGadget(listbox);

            var allowedMask = AllowedPlatformsMask;
            foreach (var kvp in Targets.TargetList.OrderBy((_kvp) => Language.GetString(_kvp.Value)))
            {
                var checkBox = new CheckBox();

                var tmask = 1L << kvp.Key;
                if ((tmask & allowedMask) != 0)
                {
                    checkBox.LocalisedLabel = kvp.Value;
                    checkBox.Tag = kvp.Key;
                    checkBox.ResizeMode = eStackPanelResizeMode.FixedWidth;
                    if ((mPlatformsMask & tmask) != 0)
                    {
                        checkBox.SetChecked(true);
                    }

                    // Any change rebuilds the whole mask from the checked boxes, so it always
                    // equals what is shown. Example: boxes tagged 3 and 7 give 8 + 128 = 136. Bits
                    // for targets not listed in the popup are lost on the first change.
                    checkBox.OnUpdated.DoEveryTime((_checked) =>
                    {
                        mPlatformsMask = 0;
                        var items = listbox.Items;
                        for (int idx = 0; idx < items.Count; idx++)
                        {
                            var cb = items[idx] as CheckBox;
                            if ((cb != null) && cb.Checked && (cb.Tag is int))
                            {
                                mPlatformsMask |= (1L << (int)cb.Tag);
                            }
                        }
                    });
                    listbox.AddListItem(checkBox);
                }
            }

            listbox.AutoSizeHeight = true;
            popup.ActivateAtMouse(null, true, -1);
        }

        /// <summary>
        /// Asks whether to include the project recorded in the crash parameters. Yes and No both
        /// submit with that setting; any other result leaves the form open. If the file has gone or
        /// handling the path throws, the report is submitted without the project.
        /// </summary>
        private void ShowRequestCrashProjectDialog(string _projectFilePath)
        {
            m_confirmDialog?.Destroy();

            string[] optStringArgs = null;

            // check project exists at path in crash file and set as arg string
            try
            {
                var projectName = FileAPIPath.GetFileNameWithoutExtension(_projectFilePath);
                var projectDir = FileAPIPath.GetDirectoryName(_projectFilePath);
                optStringArgs = new string[] { projectName };

                if (FileIO.CheckFileExists(_projectFilePath))
                {
                    var dialog = ConfirmDialog.ShowDialog("BugReport_IncludeCrashProjectDialog", (_result) =>
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                        {
                            ms_savedReport.IncludeProject = true;
                            DoSubmitReport();
                        }
                        else if (_result == ConfirmDialog.eResult.No)
                        {
                            ms_savedReport.IncludeProject = false;
                            DoSubmitReport();
                        }
                    }, "BugRep_IncludeCrashProject", "BugRep_IncludeCrashProject_Title", null, true, DesktopID, optStringArgs);
                    dialog.Width = GUIMeasurement.DpiPixels(400);
                    dialog.Height = GUIMeasurement.DpiPixels(265);
                    return;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "BugReporter:Failed to find crash project at '{0}' : {1}", _projectFilePath, e.Message);
                // fall through, send without project
            }

            ms_savedReport.IncludeProject = false;
            DoSubmitReport();
        }

        /// <summary>
        /// Yes includes the project and may ask about prefabs before submitting. No submits without
        /// the project. Any other answer returns focus to the form.
        /// </summary>
        private void ShowRequestProjectDialog()
        {
            m_confirmDialog?.Destroy();

            m_confirmDialog =
                ConfirmDialog.ShowDialog("BugReport_RequestProjDialog", (_result) =>
                {
                    if (_result == ConfirmDialog.eResult.Yes)
                    {
                        ms_savedReport.IncludeProject = true;

                        // may need to ask if user wants the prefabs used in included project
                        if (!ms_savedReport.IncludePrefabs && IsRuntimeCategory(ms_savedReport.CategoryID) &&
                            (ProjectInfo.Current != null) && mShowIncludePrefabs && mPrefabsToCopy.Any())
                        {
                            // The prefab question appears only when it hasn't been answered, the
                            // category is an in-game one, a project is loaded, mShowIncludePrefabs
                            // is set and there are prefabs to copy.
                            ShowRequestPrefabsDialog();
                        }
                        else
                        {
                            DoSubmitReport();
                        }
                    }
                    else if (_result == ConfirmDialog.eResult.No)
                    {
                        ms_savedReport.IncludeProject = false;
                        DoSubmitReport();
                    }
                    else if (m_window != null)
                    {
                        WindowInterface.SetFocus(m_window, true, false, false);
                    }
                }, "BugRep_ReqProj_Message", "BugRep_ReqProject_Title", null, true, DesktopID);

            if (m_confirmDialog != null)
            {
                m_confirmDialog.StyleName = "br_projreq_dialog";
                m_confirmDialog.ButtonTipMessage_Yes = "BugRep_ReqProj_TT_Yes";
                m_confirmDialog.ButtonTipMessage_No = "BugRep_ReqProj_TT_No";
                m_confirmDialog.ButtonTipMessage_Cancel = "BugRep_ReqProj_TT_Cancel";
            }

            if (m_confirmDialog != null)
            {
                // Clears the field only if it still refers to this dialog, so a newer question
                // already stored there is kept.
                m_confirmDialog.OnDestroyed.DoEveryTime((GUIBase _g) =>
                {
                    if (_g == m_confirmDialog)
                    {
                        m_confirmDialog = null;
                    }
                });
            }
        }

        /// <summary>
        /// Same shape as the project question, but it sets IncludePrefabs instead.
        /// </summary>
        private void ShowRequestPrefabsDialog()
        {
            m_confirmDialog?.Destroy();

            m_confirmDialog =
                ConfirmDialog.ShowDialog("BugReport_RequestProjDialog", (_result) =>
                {
                    if (_result == ConfirmDialog.eResult.Yes)
                    {
                        ms_savedReport.IncludePrefabs = true;
                        DoSubmitReport();
                    }
                    else if (_result == ConfirmDialog.eResult.No)
                    {
                        ms_savedReport.IncludePrefabs = false;
                        DoSubmitReport();
                    }
                    else if (m_window != null)
                    {
                        WindowInterface.SetFocus(m_window, true, false, false);
                    }
                }, "BugRep_ReqPrefabs_Message", "BugRep_ReqPrefabs_Title", null, true, DesktopID);

            if (m_confirmDialog != null)
            {
                m_confirmDialog.StyleName = "br_projreq_dialog";
                m_confirmDialog.ButtonTipMessage_Yes = "BugRep_ReqPrefabs_TT_Yes";
                m_confirmDialog.ButtonTipMessage_No = "BugRep_ReqPrefas_TT_No";
                m_confirmDialog.ButtonTipMessage_Cancel = "BugRep_ReqProj_TT_Cancel";
            }

            if (m_confirmDialog != null)
            {
                m_confirmDialog.OnDestroyed.DoEveryTime((GUIBase _g) =>
                {
                    if (_g == m_confirmDialog)
                    {
                        m_confirmDialog = null;
                    }
                });
            }
        }

        /// <summary>
        /// Opens the output panel first so the localised progress line is visible.
        /// </summary>
        private void ShowProgressMessage(string _locMsg)
        {
            Command.execute("open_output_panel");
            StudioConsole.WriteLine(Language.GetString(_locMsg));
        }

        /// <summary>
        /// Records a failed analytic and replaces the current dialog; destroying this one shuts
        /// down. A crash report's draft is cleared here, while any other draft stays in
        /// ms_savedReport so Dispose can save it for another try.
        /// </summary>
        private void ShowErrorDialog(string _errorMsg)
        {
            State = eState.Error;
            // SendReportAnalytic reads ms_savedReport, so a draft must exist when this runs.
            SendReportAnalytic(false);

            ms_currentWindow?.Destroy();
            ms_currentWindow = null;

            var dlgLayout = IsCrashReport ? "BugReport_ErrorDialog_Crash" : "BugReport_ErrorDialog";
            var retLayout = WindowInterface.CreateLayout(dlgLayout);
            var win = retLayout[0] as Window;
            var msg = win.FindGadget<Label>("label_errormsg");
            var okButton = win.FindGadget<Button>("btn_close");
            msg.Caption = _errorMsg;
            okButton.OnButtonClick.DoEveryTime(() =>
            {
                win.Destroy();
            });

            win.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                Shutdown();
            });

            ms_currentWindow = win;
            WindowInterface.AddWindow(win, false, false, DesktopID);
            WindowInterface.SetFocus(win, true, false, false);

            if (IsCrashReport)
            {
                ms_savedReport = null;
                DeleteSavedReport();
            }
        }

        /// <summary>
        /// Shown when the server refuses a private issue. The re-auth button opens the accounts
        /// page and leaves the dialog open.
        /// </summary>
        private void ShowPrivateErrorDialog()
        {
            State = eState.Error;
            SendReportAnalytic(false);

            ms_currentWindow?.Destroy();

            var dlgLayout = "BugReport_PrivateErrorDialog";
            var retLayout = WindowInterface.CreateLayout(dlgLayout);
            var win = retLayout[0] as Window;
            var okButton = win.FindGadget<Button>("btn_close");
            var accountsButton = win.FindGadget<Button>("btn_reauth");
            okButton.OnButtonClick.DoEveryTime(() =>
            {
                win.Destroy();
            });

            accountsButton.OnButtonClick.DoEveryTime(() =>
            {
                var url = MacroExpansion.Expand("${accountsURI}");
                IDE.OpenBrowser(url);
            });

            win.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                Shutdown();
            });

            ms_currentWindow = win;
            WindowInterface.AddWindow(win, false, false, DesktopID);
            WindowInterface.SetFocus(win, true, false, false);
        }

        /// <summary>
        /// Sends one event whose parameters alternate name and value. The category id is looked up
        /// in the English strings so the value does not depend on the UI language. Platforms are
        /// raw target names joined with commas, and the issue number is added only on success.
        /// </summary>
        private void SendReportAnalytic(bool _success, string _issueNum = null)
        {
            string catIdEnglish = null;
            var catId = ms_savedReport.CategoryID;
            if (!string.IsNullOrEmpty(catId))
            {
                catIdEnglish = Language.GetExactString("English", catId);
            }
            if (catIdEnglish == null)
            {
                catIdEnglish = string.Empty;
            }

            var eventParams = new List<string>()
            {
                "success",              _success.ToString(),
                "project_included",     ms_savedReport.IncludeProject.ToString(),
                "prefabs_included",     ms_savedReport.IncludePrefabs.ToString(),
                "private",              ms_savedReport.IsPrivate().ToString(),
                "attached_file_count",  ms_savedReport.AttachedFiles.Count.ToString(),
                "category",             catIdEnglish,
                "os_platform",          Platform.CheckIfRunningOnWINE() ?? Platform.OSTypeFullName,
                "os_version",           Platform.OSVersionNumber

            };
            var platformNames = PlatformNames(mPlatformsMask);
            if (platformNames.Any())
            {
                eventParams.Add("platforms");
                eventParams.Add(string.Join(",", platformNames));
            }
            if (_success)
            {
                eventParams.Add("issue_num");
                eventParams.Add(_issueNum);
            }

            IDE.Analytics_Send("bug_report_send", eventParams.ToArray());
        }


        /// <summary>
        /// Shown once the issue exists. It clears the draft and the old logs and shows the issue
        /// number, for example (#123), with its link. If the server sent an upload URL, it starts
        /// the zip upload and shows its progress here. The upload gadgets are stored in fields so
        /// the uploader callbacks, which check them for null, can update them.
        /// </summary>
        private void ShowSuccessDialog(ServerResponse _r)
        {
            State = eState.Success;
            ms_currentWindow?.Destroy();
            ms_currentWindow = null;

            var retLayout = WindowInterface.CreateLayout("BugReport_SuccessDialog2");
            var win = retLayout[0] as Window;
            var labelIssue = win.FindGadget<Label>("issue_label");
            var labelLink = win.FindGadget<Label>("link_label");

            var okButton = win.FindGadget<Button>("btn_close");
            mCancelUploadBtn = win.FindGadget<Button>("btn_cancel_upload");
            mUploadingLabel = win.FindGadget<Label>("upload_label");
            mProgressBar = win.FindGadget<ProgressBar>("progress_bar");

            // DoSendReport calls this only when github.issue is present.
            var issue = _r.github.issue.number;
            var link = _r.github.issue.url;
            var localisedIssueNum = $"({"#"}{issue})";

            SendReportAnalytic(true, issue);

            // clear the save FIRST, before the dialog is dismissed, so we don't run risk of deleting a saved dialog created between the confirm and the auto-close
            ms_savedReport = null;
            DeleteSavedReport();

            // Also clean up old log files that were included in this bug report
            DeleteOldLogFiles();

            labelIssue.Caption = localisedIssueNum;
            if (!string.IsNullOrEmpty(link))
            {
                labelLink.LocalisationArguments = new string[] { link };
            }
            else
            {
                labelLink.RequestDisabled = true;
            }

            // A new token source for each success dialog; Shutdown disposes it.
            mCTS = new CancellationTokenSource();

            // create the object to do the upload with, we'll hook our delegates to it later

            var uploadURL = _r.upload_url;
            // Without an upload URL no uploader is created, and the upload gadgets keep their
            // layout state.
            if (!string.IsNullOrEmpty(uploadURL))
            {
                mUploader = new BugReportUploader(uploadURL, mZipDestPath, localisedIssueNum, link, DesktopID, mCrashReportParams?.dumpFile, mZipDestNoProjectPath);
                mUploader.UploadProgressCB = (_progressPC) =>
                {
                    WindowManager.OnPostInput.DoOnce(() =>
                    {
                        if (mProgressBar != null)
                        {
                            // The uploader reports whole percentages, so 40 becomes 0.4 on the
                            // bar.
                            mProgressBar.ProgressValue = (float)(_progressPC * 0.01f);
                        }
                    });

                };
                mUploader.UploadStartedCB = () =>
                {
                    WindowManager.OnPostInput.DoOnce(() =>
                    {
                        if (mUploadingLabel != null)
                        {
                            mUploadingLabel.LocalisationCaption = "BugReport_UploadingLabel";
                        }
                        if (mCancelUploadBtn != null)
                        {
                            mCancelUploadBtn.Deactivated = false;
                        }
                    });

                };
                mUploader.UploadCompleteCB = (_success) =>
                {
                    WindowManager.OnPostInput.DoOnce(() =>
                    {
                        if (mUploadingLabel != null)
                        {
                            mUploadingLabel.LocalisationCaption = _success ? "BugReport_UploadComplete" : "BugReport_UploadFailed";
                        }
                        if (mCancelUploadBtn != null)
                        {
                            mCancelUploadBtn.Deactivated = true;
                        }
                    });
                };

                // The uploader gets the no-project zip as its fallback, and the crash dump so it
                // can delete the dump after a successful upload.
                mUploader.DoUploadBugReport(mCTS.Token);
            }

            // Runs once. If the PUT is still running it is cancelled, and the uploader, seeing the
            // token, skips its completion callback, so this label text stays.
            mCancelUploadBtn.OnButtonClick.DoOnce(() =>
            {
                mCTS.Cancel();
                mUploadingLabel.LocalisationCaption = "BugReport_UploadCancelled";
                mCancelUploadBtn.Deactivated = true;
                mProgressBar.RequestDisabled = true;
            });

            okButton.OnButtonClick.DoEveryTime(() =>
            {
                win.Close(eWindowCloseReason.None);
            });

            win.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                Shutdown();
            });

            ms_currentWindow = win;
            WindowInterface.AddWindow(win, false, false, DesktopID);
            WindowInterface.SetFocus(win, true, false, false);
        }

        /// <summary>
        /// Finds gz logs in the system directory on a background task, then calls _onComplete on
        /// the UI thread. Only top-level files whose names start with ui- or gmlserver- count. The
        /// three newest by last write time are copied into the bundle. All matching logs, those
        /// three included, are deleted after a successful send.
        /// </summary>
        private void EnumerateLogFiles(Action _onComplete)
        {
            string programDataDir = MacroExpansion.Expand("${system_directory}");

            Task.Run(() =>
            {
                try
                {
                    var di = new DirectoryInfo(programDataDir);
                    IEnumerable<FileSystemInfo> gzips = di.GetFileSystemInfos("*.gz", System.IO.SearchOption.TopDirectoryOnly).Where(_fi => ((_fi.Attributes & System.IO.FileAttributes.Directory) == 0) && (_fi.Name.StartsWith("ui-") || _fi.Name.StartsWith("gmlserver-")));
                    IEnumerable<FileSystemInfo>  toInclude = gzips.OrderByDescending(_fi => _fi.LastWriteTime).Take(kNumLogsToBundle);

                    m_gzLogsToInclude = toInclude.Select(_fi => _fi.FullName).ToArray();
                    m_gzLogsToDelete = gzips.Select(_fi => _fi.FullName).ToArray();
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Error, "BugReport: Error enumerating log gz files: ", e.Message);
                    m_gzLogsToInclude = null;
                    m_gzLogsToDelete = null;
                }
                // finish on the main thread
                WindowManager.OnPostInput.DoOnce(() =>
                {
                    _onComplete();
                });
            });
        }

        /// <summary>
        /// Deletes every log found by EnumerateLogFiles. Only ShowSuccessDialog calls it.
        /// </summary>
        private void DeleteOldLogFiles()
        {
            if (m_gzLogsToDelete != null)
            {
                foreach (var path in m_gzLogsToDelete)
                {
                    FileAPI.FileSystem.DeleteFile(path, null, null, 999);
                }
            }
        }

        /// <summary>
        /// Copies attached files into AttachedFiles, and the crash dump and chosen logs into the
        /// temp root. Every copy callback, success or failure, counts down, and the last one calls
        /// _onComplete; two attachments, a dump and three logs need six callbacks. An empty list
        /// completes at once.
        /// </summary>
        private void CopyAttachedFiles(Action _onComplete)
        {
            var tempDir = FileAPIPath.Combine(mTempDir, "AttachedFiles");
            FileIO.CreateFolder(tempDir);

            // make list of src/dest files to copy
            var copyList = new List<KeyValuePair<string, string>>();

            foreach (var filePath in ms_savedReport.AttachedFiles)
            {
                var attachedFilename = FileAPIPath.GetFileName(filePath);
                var destFilePath = FileAPIPath.Combine(tempDir, attachedFilename);

                copyList.Add(new KeyValuePair<string, string>(filePath, destFilePath));
            }

            // for a crash, also add the dump file
            if (IsCrashReport && mCrashReportParams.dumpFile != null)
            {
                var dumpFilename = FileAPIPath.GetFileName(mCrashReportParams.dumpFile);
                var destDumpPath = FileAPIPath.Combine(mTempDir, dumpFilename);

                copyList.Add(new KeyValuePair<string, string>(mCrashReportParams.dumpFile, destDumpPath));
            }

            // add the enumerated log gz files
            if (m_gzLogsToInclude != null)
            {
                foreach (var fullSrcPath in m_gzLogsToInclude)
                {
                    var filename = FileAPIPath.GetFileName(fullSrcPath);
                    var fullTempPath = FileAPIPath.Combine(mTempDir, filename);

                    copyList.Add(new KeyValuePair<string, string>(fullSrcPath, fullTempPath));
                }
            }

            int fileCount = copyList.Count;
            if (fileCount == 0)
            {
                _onComplete();
            }

            foreach (var kvp in copyList)
            {
                var src = kvp.Key;
                var dest = kvp.Value;

                FileSystem.CopyFile(src, dest, (_r, _ud) =>
                {
                    if (--fileCount <= 0)
                    {
                        _onComplete();
                    }
                },
                (_r, _message, _ud) =>
                {
                    if (--fileCount <= 0)
                    {
                        _onComplete();
                    }
                });
            }
        }

        /// <summary>
        /// Zips the temp folder into mZipDestPath and deletes the folder whatever the outcome, then
        /// posts the issue or shows the error.
        /// </summary>
        private void PackageReport()
        {
            ShowProgressMessage("BugReport_ZippingReport");

            // compress the bug report directory
            CreateBugPackageModule.BugPkgHelper.CompressDirectory(mZipDestPath, mTempDir, CancellationToken.None, (_error) =>
            {
                // The folder is removed before the result is checked, so a failed zip leaves
                // nothing to package again.
                FileSystem.DeleteDirectory(mTempDir);
                mTempDir = null;
                if (_error == null)
                {
                    DoSendReport();
                }
                else
                {
                    ShowErrorDialog(_error);
                }
            });
        }

        /// <summary>
        /// An issue object in the reply means success. Known GitHub errors get their own dialogs:
        /// bad credentials, a refused private issue, and, for enterprise users with a private
        /// report, a not-found create error. Otherwise the text is code - message, replaced by the
        /// detailed errors when there are any. It stays the exception text when no reply was
        /// parsed.
        /// </summary>
        private void DoSendReport(bool _isretry = false)
        {
            ShowProgressMessage("BugReport_SendingReport");

            SendReport((_r, _errorMsg) =>
            {
                if (_r?.github?.issue != null)
                {
                    ShowSuccessDialog(_r);
                }
                else
                {
                    var _ghErr = _r?.github?.error;
                    if (_ghErr != null)
                    {
                        if (_ghErr.code == "unauthorized" && _ghErr.message == "BadCredentialsError")
                        {
                            // show github re-auth dialog
                            ShowReAuthDialog();
                            return;
                        }
                        else if (_ghErr.code == "forbidden" && _ghErr.message == "PrivateIssueError")
                        {
                            // show private issue error dialog
                            ShowPrivateErrorDialog();
                            return;
                        }
                        else if (IDE.CurrentUser.Enterprise && ms_savedReport.IsPrivate() &&
                            _ghErr.code == "unprocessable_entity" && _ghErr.message == "CreateIssueError" &&
                            _ghErr.detailMessage == "Not Found")
                        {
                            ShowEnterpriseNotFoundError();
                            return;
                        }

                        _errorMsg = _ghErr.code + " - " + _ghErr.message;
                    }
                    // if "errors" array was detected, replace summary with more detailed errors
                    var deErr = _r?.detailedErrors;
                    if (deErr != null)
                    {
                        _errorMsg = deErr;
                    }
                    ShowErrorDialog(_errorMsg);
                }
            });
        }

        /// <summary>
        /// Retry posts the same report again while this dialog stays current; closing it shuts
        /// down.
        /// </summary>
        private void ShowEnterpriseNotFoundError()
        {
            ms_currentWindow?.Destroy();
            ms_currentWindow = null;

            var gadgetList = WindowInterface.CreateLayout("BugReport_EnterpriseErrorDialog");
            var win = gadgetList[0] as Window;

            var btnRetry = win.FindGadget<Button>("btn_retry");
            var btnClose = win.FindGadget<Button>("btn_close");

            btnRetry.OnButtonClick.DoEveryTime(() =>
            {
                DoSendReport(true);
            });

            btnClose.OnButtonClick.DoEveryTime(() =>
            {
                win.Destroy();
            });

            win.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                Shutdown();
            });

            ms_currentWindow = win;
            WindowInterface.AddWindow(win, false, false, DesktopID);
            WindowInterface.SetFocus(win, true, false, false);
        }

        /// <summary>
        /// Explains the failed GitHub authentication and offers to send again. The stronger caption
        /// is used when the report is private or every platform in the saved PlatformsMask is a
        /// console.
        /// </summary>
        private void ShowReAuthDialog()
        {
            ms_currentWindow?.Destroy();
            ms_currentWindow = null;

            var gadgetList = WindowInterface.CreateLayout("BugReport_GithubAuthErrorDialog");
            Window win = gadgetList[0] as Window;

            var btnSend = win.FindGadget<Button>("btn_send");
            var authMsg = win.FindGadget<Label>("auth_label");

            long consoleMask = ConsoleTargetsMask;
            long pmask = ms_savedReport.PlatformsMask;
            // Example: with consoles on bits 1 and 2, consoleMask is 6, so a saved mask of 4 is
            // console-only and 5 is not.
            var consoleOnly = (pmask & consoleMask) != 0 &&
                            ((pmask & ~consoleMask) == 0);

            if (ms_savedReport.IsPrivate() || consoleOnly)
            {
                authMsg.LocalisationCaption = "BugReport_GithubAuthFailMsg_MustAuth";
            }
            authMsg.LocalisationArguments = new string[] { MacroExpansion.Expand("${accountsURI}") };

            btnSend.OnButtonClick.DoEveryTime(() =>
            {
                DoSendReport(true);
            });

            win.OnDestroyed.DoEveryTime((GUIBase _g) =>
            {
                Shutdown();
            });

            ms_currentWindow = win;
            WindowInterface.AddWindow(win, false, false, DesktopID);
            WindowInterface.SetFocus(win, true, false, false);
        }

        /// <summary>
        /// The POST is prepared on a task that starts only after the access token is refreshed. The
        /// task builds the JSON from PostData, writes it as UTF-8, and reads and parses the reply.
        /// A WebException's body is parsed too, so the server's error JSON still reaches the
        /// result. The callback always runs on the UI thread with the parsed reply or null, and the
        /// exception text or null.
        /// </summary>
        private void SendReport(Action<ServerResponse, string> _result)
        {
            var postTask = new Task(() =>
            {
                string serverResponseString = null;
                string errorMessage = null;

                ServerResponse responseObj = null;

                // send it
                var endpoint = MacroExpansion.Expand(MacroExpansion.Expand("${gm_io_api}/api/github/issues"));
                HttpWebRequest webRequest = (HttpUtil.CreateWebRequest(endpoint) as HttpWebRequest);
                webRequest.Method = "POST";
                var encryptAccessToken = IDE.CurrentUser.AccessToken;
                webRequest.ContentType = "application/json";

                if (HttpUtil.ms_logging)
                {
                    HttpUtil.LogWebRequest(webRequest, null);
                }

                bool projectIncluded = ms_savedReport.IncludeProject;
                // Attaching a .yyz file counts as including the project for the labels. The
                // extension is lowercased first, so .YYZ matches too.
                bool publishGM = ms_savedReport.AttachedFiles.Any(_path => FileAPIPath.GetExtension(_path).ToLower() == ".yyz");
                if (publishGM)
                {
                    projectIncluded = true;
                }

                // Built on the task thread from ms_savedReport, the adjusted project flag,
                // mPlatformsMask and the crash parameters.
                var dataObj = new PostData(ms_savedReport, projectIncluded, mPlatformsMask, mCrashReportParams);
                string data = JsonConvert.SerializeObject(dataObj);
                var bytes = Encoding.UTF8.GetBytes(data);
                if (HttpUtil.ms_logging)
                {
                    HttpUtil.LogWebRequest(webRequest, bytes);
                }

                Stream stream = null;
                try
                {
                    using (stream = webRequest.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    using (var response = webRequest.GetResponse())
                    {
                        if (response != null)
                        {
                            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                            {
                                serverResponseString = sr.ReadToEnd();

                                responseObj = ParseResponse(serverResponseString);

                                if (HttpUtil.ms_logging)
                                {
                                    HttpUtil.LogHttpResponse(response as HttpWebResponse, serverResponseString);
                                }
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    Log.WriteLine(eLog.Error, "BugReport:SendReport WebException: {0}", e.ToString());
                    errorMessage = e.Message;
                    // The error body is parsed only when it is not empty, but the response is
                    // logged either way.
                    if (e.Response != null)
                    {
                        string responseString = null;
                        using (Stream data2 = e.Response.GetResponseStream())
                        {
                            using (StreamReader sdr = new StreamReader(data2))
                            {
                                responseString = sdr.ReadToEnd();

                                // If there is no computer with cached credentials, service 500's with empty string
                                if (!string.IsNullOrEmpty(responseString))
                                {
                                    responseObj = ParseResponse(responseString);
                                }
                            }
                        }
                        HttpUtil.LogHttpResponse(e.Response as HttpWebResponse, responseString);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Error, "BugReport:SendReport Exception: ", e.ToString());
                    errorMessage = e.Message;
                }

                WindowManager.OnPostInput.DoOnce(() =>
                {
                    _result(responseObj, errorMessage);
                });
            });

            // refresh the tokens before sending report - this ensures the anonymous flag remains correct
            var refreshSucceeded = IDE.CurrentUser.RefreshAccessToken();
            if (!refreshSucceeded)
            {
                Log.WriteLine(eLog.Error, "BugReport:SendReport RefreshAccessToken failed");
            }

            // if user is logged in but our attempt to refresh token failed, show a warning dialog
            if (!refreshSucceeded && IDE.CurrentUser.IsLoggedIn)
            {
                // When the refresh fails for a signed-in user, the user chooses: Yes posts anyway
                // and No ends the module. The sign-in button logs out and logs in again on the
                // next UI update. Users who aren't signed in post straight away.
                var d = ConfirmDialog.ShowDialog("BugReport_AnonPostWarning", (_answer) =>
                {
                    if (_answer == ConfirmDialog.eResult.Yes)
                    {
                        postTask.Start();
                    }
                    else
                    {
                        Shutdown();
                    }
                });
                d.StyleName = "bugrep_anon_dialog";

                var btnSignIn = d.FindGadget<Button>("btn_signin");
                btnSignIn.OnButtonClick.DoEveryTime(() =>
                {
                    Command.execute("user_logout");
                    WindowManager.OnPostInput.DoOnce(() =>
                    {
                        Command.execute("user_login");
                    });
                });
            }
            else
            {
                postTask.Start();
            }
        }

        /// <summary>
        /// Returns null for an empty reply or JSON that fails to parse. When github.error.details
        /// holds JSON, its message goes into detailMessage and the errors[].message texts are
        /// joined into detailedErrors, so entries a and b give a, newline, b. A details string that
        /// can't be parsed that way is ignored.
        /// </summary>
        private ServerResponse ParseResponse(string _json)
        {
            if (string.IsNullOrEmpty(_json))
            {
                return null;
            }

            ServerResponse retObj = null;
            try
            {
                retObj = JsonConvert.DeserializeObject<ServerResponse>(_json);
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "BugReport:Error parsing response:'{0}' :{1}", _json, e.Message);
            }

            // Try to deserialize github error details if available
            var errDetailString = retObj?.github?.error?.details;
            if (errDetailString != null)
            {
                try
                {
                    var errDetails = JsonConvert.DeserializeObject<ErrorDetails>(errDetailString);

                    // move the text of the detailMessage into a non-serialised field
                    retObj.github.error.detailMessage = errDetails?.message;

                    // detect if the "errors" array contains anything
                    var errEntries = errDetails?.errors?.Select(_err => _err.message);
                    if (errEntries != null && errEntries.Any())
                    {
                        var errString = string.Join("\n", errEntries);
                        retObj.detailedErrors = errString;
                    }
                }
                catch (Exception)
                {
                }
            }

            return retObj;
        }

        /// <summary>
        /// Folder under the user directory that holds bug_report.json and the original_ log copies.
        /// </summary>
        private string SavedReportDirectory => FileAPIPath.Combine(MacroExpansion.Expand("${user_directory}"), kBugReportDir);

        /// <summary>
        /// Copies the form into a new ms_savedReport. The extra text box is stored only under the
        /// field for the chosen category and the others are left empty. The platform mask is kept
        /// only for categories that show the picker.
        /// </summary>
        private void MakeSavedReport()
        {
            var report = new SavedReport()
            {
                Title = mTitleTextbox.Text,
                Description = mDescTextbox.Text
            };
            report.Steps = mStepsTextbox?.Text;
            report.IncludeProject = mIncludeProjectCombo.ValueToString() == eBugRepYesNo.Yes.ToString();
            report.UsedPrefabs = mListOfPrefabsUsed;
            report.Visibility = mIssueVisCombo.ValueToString();
            report.AttachedFiles = AttachedFilePaths;
            report.CategoryID = mCategoryCombo.ValueToString();
            report.CreationTime = DateTime.UtcNow.ToString();
            report.ManualURL = report.CategoryID == kCategory_ManualBug ? mExtraFieldTextBox.Text : string.Empty;
            report.PrefabName = report.CategoryID == kCategory_Prefab ? mExtraFieldTextBox.Text : string.Empty;
            report.ExtensionName = report.CategoryID == kCategory_Extension ? mExtraFieldTextBox.Text : string.Empty;
            report.PlatformsMask = ShouldShowPlatformSelector(report.CategoryID) ? mPlatformsMask : 0;
            ms_savedReport = report;
        }

        /// <summary>
        /// Writes the draft as indented JSON and saves log copies prefixed original_ next to it. A
        /// serialisation or write error is only logged.
        /// </summary>
        private void WriteSavedReport()
        {
            if (ms_savedReport == null)
            {
                return;
            }

            var saveDir = SavedReportDirectory;
            FileIO.CreateFolder(saveDir);
            try
            {
                var json = JsonConvert.SerializeObject(ms_savedReport, Formatting.Indented);
                FileSystem.WriteText(FileAPIPath.Combine(saveDir, kBugReportJsonFile), json, eFileMode.Create);
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "BugReport:Error saving report:{0}", e.Message);
            }
            CrashReporter.SaveLogFiles(saveDir, "original_");
        }

        private void DeleteSavedReport()
        {
            FileSystem.DeleteFile(FileAPIPath.Combine(SavedReportDirectory, kBugReportJsonFile));
        }

        /// <summary>
        /// Leaves ms_savedReport unchanged when the file is missing or empty or fails to parse.
        /// </summary>
        private void LoadSavedReport()
        {
            var json = FileIO.ReadTextFile(FileAPIPath.Combine(SavedReportDirectory, kBugReportJsonFile));
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    var report = JsonConvert.DeserializeObject<SavedReport>(json);
                    if (report != null)
                    {
                        ms_savedReport = report;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Error, "BugReport:Error loading saved report:{0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Fills the form from the in-memory draft, loading it from disk if there is none.
        /// Visibility is forced to Public when the panel is disabled, so a user who can't choose
        /// private never gets a private draft back. The platform mask is cut down to what is
        /// allowed now: a saved 10 with an allowed 2 gives 2.
        /// </summary>
        private void ApplySavedReport()
        {
            if (ms_savedReport == null)
            {
                LoadSavedReport();
            }

            if (ms_savedReport != null && m_window != null)
            {
                mTitleTextbox.Text = ms_savedReport.Title;
                mDescTextbox.Text = ms_savedReport.Description;
                if (mStepsTextbox != null && ms_savedReport.Steps != null)
                {
                    mStepsTextbox.Text = ms_savedReport.Steps;
                }
                // The project answer is always set to Yes or No from the saved flag.
                mIncludeProjectCombo.ValueFromString(ms_savedReport.IncludeProject ? eBugRepYesNo.Yes.ToString() : eBugRepYesNo.No.ToString());

                if (mIssueVisPanel.RequestDisabled)
                {
                    mIssueVisCombo.ValueFromString(eBugReportVis.Public.ToString());
                }
                else if (!string.IsNullOrEmpty(ms_savedReport.Visibility))
                {
                    mIssueVisCombo.ValueFromString(ms_savedReport.Visibility);
                }

                if (!string.IsNullOrEmpty(ms_savedReport.CategoryID))
                {
                    mCategoryCombo.ValueFromString(ms_savedReport.CategoryID);
                }

                // only restore attached files that still exist
                if (ms_savedReport.AttachedFiles != null)
                {
                    var existingFiles = new List<string>();
                    foreach (var path in ms_savedReport.AttachedFiles)
                    {
                        if (FileIO.CheckFileExists(path))
                        {
                            existingFiles.Add(path);
                        }
                    }
                    if (existingFiles.Any())
                    {
                        AddAttachedFiles(existingFiles);
                    }
                }

                var allowedMask = AllowedPlatformsMask;
                mPlatformsMask = ms_savedReport.PlatformsMask & allowedMask;

                if (ms_savedReport.CategoryID == kCategory_ManualBug)
                {
                    mExtraFieldTextBox.Text = ms_savedReport.ManualURL;
                }
                else if (ms_savedReport.CategoryID == kCategory_Prefab)
                {
                    mExtraFieldTextBox.Text = ms_savedReport.PrefabName;
                }
                else if (ms_savedReport.CategoryID == kCategory_Extension)
                {
                    mExtraFieldTextBox.Text = ms_savedReport.ExtensionName;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only a disposing call that holds a draft writes it. The finalizer passes false,
                // and the disposed flag stops a second call from writing again.
                if (disposing && ms_savedReport != null)
                {
                    WriteSavedReport();
                }
                disposed = true;
            }
        }

        ~CreateBugReportModule()
        {
            Dispose(false);
        }

        /// <summary>
        /// One category entry: the caption key, the issue labels, and the texts and extra field
        /// shown for it.
        /// </summary>
        private class CategoryInfo
        {
            public string Category;
            public string[] Labels;
            public string DescriptionText;
            public string ReproStepsText;
            public string ExtraFieldLabel;

            public CategoryInfo(string cat, string labels, string descText = "BugReport_DescriptionText", string reproStepsText = "BugReport_Steps", string extraFieldLabel = null)
            {
                Category = cat;
                // Split at commas without trimming, so "plugin,ProjectTool" gives two labels.
                Labels = labels.Split(',', StringSplitOptions.None);
                DescriptionText = descText;
                ReproStepsText = reproStepsText;
                ExtraFieldLabel = extraFieldLabel;
            }
        }

        private enum eState
        {
            None = -1,
            Login = 0,
            BugReport = 1,
            Submitting = 2,
            Error = 3,
            Success = 4,
        }

        #region temp

        static bool s_testSendReportFail = false;
        static bool s_testTooLong = false;

        #endregion
    }
}
