using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MethodBase = System.Reflection.MethodBase;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core.CoreOS.FileAPI;
using CorePlugins.Attributes;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Core.Utils.SourceControl;

namespace SolbeTec.Plugins.ProgramFlowDialogs
{
    /// <summary>
    /// Registered as a module under the given name and description; the ModulePackage it works with
    /// is only stored by Initialise, so Package returns null until then.
    /// </summary>
    [Module("Program Flow Dialogs", "Handles UI relating to the program flow")]
    public class ProgramFlowDialogsModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Set once in Initialise; its WindowManager is used to add and focus the exit,
        /// save-on-exit, restart and fatal-error dialogs.
        /// </summary>
        private ModulePackage ide;

        public ModulePackage Package
        {
            get { return ide; }
        }

        /// <summary>
        /// Command name that RequestImportProjectDestination executes once a destination is chosen;
        /// it matches the PluginFunction name on ImportProject, so the import carries on there with
        /// the source path and the chosen destination.
        /// </summary>
        public const string ImportProjectDialogInternal = "import_project_dialog_window";
        /// <summary>
        /// Serves as the initial-directory strategy of all three file dialogs and is evaluated each
        /// time it is called, so a change to the machine preference takes effect on the next
        /// dialog; an empty or null preference falls back to the expanded my_projects_directory
        /// macro.
        /// </summary>
        private static Func<string> GetProjectsPath = () =>
        {
            string path = PreferencesManager.Get<string>("machine.General Settings.Paths.IDE.MyProjectsFolder", false);
            if (string.IsNullOrEmpty(path))
            {
                path = MacroExpansion.Expand("${my_projects_directory}");
            }
            return path;
        };

        /// <summary>
        /// Static, so one prompt of each kind exists per process; a non-null value means that
        /// dialog is currently shown, and each one is reset to null by an OnDestroyed handler
        /// attached when it is created.
        /// </summary>
        private static ConfirmDialog m_checkExitDialog = null;
        private static ConfirmDialog m_saveOnExitDialog = null;
        private static MessageDialog m_fatalErrorDialog = null;
        /// <summary>
        /// Created in Initialise; every command that shows a file dialog depends on Initialise
        /// having run.
        /// </summary>
        private IOpenFileDialog OpenFileDialog;
        private IOpenFileDialog ImportOpenFileDialog;
        private ISaveFileDialog SaveFileDialog;
        /// <summary>
        /// Non-null while an invalid-project-name warning exists; ShowInvalidFilenameDialog uses it
        /// so that only one such warning is open at a time.
        /// </summary>
        private MessageDialog InvalidFilenameDialog;
        /// <summary>
        /// True from ConvertProject until the conversion finishes, fails or its save dialog is
        /// cancelled; while it is set, SaveProjectDialog ignores IDE.ProjectClosing,
        /// ProcessSaveFileDialogResult refuses the source project's own folder, and
        /// PerformProjectConversion runs the project tool instead of a plain save.
        /// </summary>
        private bool mIsConverting;

        /// <summary>
        /// Builds the dialogs before the shortcuts are registered, because the Open shortcut calls
        /// LoadProjectDialog, which uses OpenFileDialog.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            ide = _ide;

            // Open project via .yyp dialog
            OpenFileDialog = FileSystem.OpenFileDialog();
            // Each filter is a tuple of the localised label and the wildcard pattern that the
            // dialog matches file names against.
            OpenFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_YYP"), "*.yyp"));
            OpenFileDialog.FindInitialDirectoryStrategy = GetProjectsPath;

            // Project Import
            {
                string template = Language.GetString("FileFilters_Info");
                ImportOpenFileDialog = FileSystem.OpenFileDialog();
                // The first entry joins the three patterns with semicolons so that every supported
                // format can be listed at once; the later entries put the format name into the {0}
                // slot of the localised template.
                ImportOpenFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_AllSupported"), "*.project.gmx;*.gmz;*.yyz"));
                ImportOpenFileDialog.Filters.Add(new Tuple<string, string>(string.Format(template, "GMX"), "*.project.gmx"));
                ImportOpenFileDialog.Filters.Add(new Tuple<string, string>(string.Format(template, "GMZ"), "*.gmz"));
                ImportOpenFileDialog.Filters.Add(new Tuple<string, string>(string.Format(template, "YYZ"), "*.yyz"));
                ImportOpenFileDialog.FindInitialDirectoryStrategy = GetProjectsPath;
            }

            // However it's created (importing a GMX, loading a YYP, etc.), it needs to be saved in .yyp format
            SaveFileDialog = FileSystem.SaveFileDialog();
            // The order of these two filters matters: ProcessSaveFileDialogResult reads the chosen
            // filter by index, treats the "*.*" entry as a typed project folder name and the
            // "*.yyp" entry as a choice of file inside a folder.
            SaveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_ProjectName"), "*.*"));
            SaveFileDialog.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilter_YYP"), "*.yyp"));
            SaveFileDialog.FindInitialDirectoryStrategy = GetProjectsPath;

            AddShortcuts();
        }

        /// <summary>
        /// Goes up two levels from a project file so that the next open or save dialog starts in
        /// the folder that holds project folders; for example "C:/Projects/Game/Game.yyp" gives
        /// "C:/Projects/Game" and then "C:/Projects". The import dialog is not changed here.
        /// </summary>
        private void UpdateDialogs(string _selectedFile)
        {
            string projectDirectory = FileAPIPath.GetDirectoryName(FileAPIPath.GetDirectoryName(_selectedFile));
            OpenFileDialog.InitialDirectory = projectDirectory;
            SaveFileDialog.InitialDirectory = projectDirectory;
        }

        /// <summary>
        /// The declaration order is the flow order, because assigning Next moves to the following
        /// member: ShowDialog, CheckSCConflict, SaveProject, CloseProject. CancelClose is only
        /// reached by being assigned directly.
        /// </summary>
        private enum eFlowState
        {
            None,
            ShowDialog,
            CheckSCConflict,
            SaveProject,
            CloseProject,
            CancelClose,

            /// <summary>
            /// Next is handled by the FlowState setter as a step forward and is never stored in
            /// m_flowState.
            /// </summary>
            Next = -1
        }

        /// <summary>
        /// Set by the Yes or No answer in the ShowDialog state and read later by the SaveProject
        /// state.
        /// </summary>
        private bool m_bSaveBeforeClose = false;
        private ProgramFlowDialogsModule.eFlowState m_flowState = ProgramFlowDialogsModule.eFlowState.None;
        /// <summary>
        /// Every assignment runs ProcessFlow synchronously, so states that need no user input chain
        /// within one call; for example, with no conflicts and m_bSaveBeforeClose false,
        /// CheckSCConflict sets Next, SaveProject sets Next again, and CloseProject runs, all on
        /// the same stack.
        /// </summary>
        private eFlowState FlowState
        {
            get
            {
                return m_flowState;
            }

            set
            {
                if (value == ProgramFlowDialogsModule.eFlowState.Next)
                {
                    // Enum arithmetic on the underlying int; ShowDialog (1) plus one becomes
                    // CheckSCConflict (2).
                    m_flowState = m_flowState + 1;
                }
                else
                {
                    m_flowState = value;
                }

                ProcessFlow();
            }
        }

        /// <summary>
        /// Chooses the wording of the close dialog and whether the new-project start screen or the
        /// plain start page opens after the project is closed.
        /// </summary>
        private bool m_bNewProject = false;

        //*********************************************************************************************
        [PluginFunction("create_new_project_ss", "", "open new project via start screen - closes current project first", "command")]
        public void CreateNewProject_StartScreen()
        {
            // With no project open there is nothing to close or save, so the new-project start
            // screen opens at once and the flow state is left unchanged.
            Log.WriteLine(eLog.Debug, "CreateNewProject_StartScreen");
            if (ProjectManager.Current == null)
            {
                Command.execute("show_startscreen_newproject");
                return;
            }

            m_bNewProject = true;
            // Starts the close flow at its first state; the new-project screen is opened from the
            // CloseProject state only after any save has finished.
            FlowState = ProgramFlowDialogsModule.eFlowState.ShowDialog;
        }

        [PluginFunction("close_project_ss", "", "close project and return to start screen", "command")]
        public void CloseProject_StartScreen()
        {
            Log.WriteLine(eLog.Debug, "CloseProject_StartScreen");
            // Mirrors CreateNewProject_StartScreen but clears m_bNewProject, so the flow ends on
            // the plain start page.
            if (ProjectManager.Current == null)
            {
                Command.execute("show_start_page");
                return;
            }

            m_bNewProject = false;
            FlowState = ProgramFlowDialogsModule.eFlowState.ShowDialog;
        }

        //*********************************************************************************************

        private Shortcut[] m_shortcuts;

        //*********************************************************************************************
        private void ProcessFlow()
        {
            // Each state either moves on immediately through FlowState or waits for a dialog or
            // save callback to assign the next state, so the current state stays unchanged while a
            // callback is pending.
            switch (m_flowState)
            {
                case eFlowState.ShowDialog:
                    // Unsaved changes decide the whole look of the dialog: a three-button wide
                    // dialog that offers saving, or a two-button one that only confirms the close.
                    bool bNeedsSave = ProjectManager.NeedsSave();

                    string dlgBtnTypeText = bNeedsSave ? "YesNoCancelBigDialog" : "OKCancelBigDialog";
                    string title = m_bNewProject ? "NewProjectDialog_Title" : "CloseProjectDialog_CloseProject";
                    string dlgStyleName = bNeedsSave ? "confirm_dialog_wide" : "confirm_dialog";

                    ConfirmDialog dialog;
                    dialog = ConfirmDialog.ShowDialog(dlgBtnTypeText,
                    (_res) =>
                    {
                        switch (_res)
                        {
                            // Yes and No both move on to the conflict check and differ only in
                            // whether the project is saved later; any other result, such as
                            // Cancel, ends the flow in CancelClose with the project still open.
                            case ConfirmDialog.eResult.Yes:
                                m_bSaveBeforeClose = true;
                                FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                                break;
                            case ConfirmDialog.eResult.No:
                                m_bSaveBeforeClose = false;
                                FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                                break;
                            default:
                                FlowState = ProgramFlowDialogsModule.eFlowState.CancelClose;
                                break;
                        }
                    },
                    m_bNewProject ?
                            (bNeedsSave ? "NewProjectDialog_CloseSaveConfirm" : "NewProjectDialog_CloseConfirm") :
                            (bNeedsSave ? "CloseProjectDialog_CloseSaveConfirm" : "CloseProjectDialog_CloseConfirm"),
                    title);

                    // Style and labels are set after ShowDialog returns, on the dialog it has
                    // already created.
                    dialog.StyleName = dlgStyleName;
                    // The Yes label depends on unsaved changes, and the No label is only set when
                    // the dialog has a No button, as the two-button variant may not.
                    dialog.Button_Yes.LocalisedLabel = bNeedsSave ? "NewProjectDialog_SaveAndClose" : "CloseProjectDialog_CloseProject";

                    if (dialog.Button_No != null)
                    {
                        dialog.Button_No.LocalisedLabel = "NewProjectDialog_DiscardChanges";
                    }
                    break;
                case eFlowState.CheckSCConflict:

                    // With no source-control conflicts the flow advances without asking; otherwise
                    // the user decides, and declining goes to CancelClose.
                    if (SourceControl.HasConflicts() == false)
                    {
                        FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                    }
                    else
                    {
                        ShowSourceControlConflictDialog(
                        (_continue) =>
                        {
                            if (_continue)
                            {
                                FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                            }
                            else
                            {
                                FlowState = ProgramFlowDialogsModule.eFlowState.CancelClose;
                            }
                        });
                    }
                    break;
                case eFlowState.SaveProject:
                    // The save is asynchronous, so the flow waits in this state until the callback
                    // runs; a failed save goes to CancelClose so that unsaved work is not
                    // discarded by the close that follows.
                    if (m_bSaveBeforeClose)
                    {
                        IDE.SaveProjectIncremental((_success, _serialiseException) =>
                                    {
                                        if (_success)
                                        {
                                            FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                                        }
                                        else
                                        {
                                            FlowState = ProgramFlowDialogsModule.eFlowState.CancelClose;
                                        }
                                    });
                    }
                    else
                    {
                        FlowState = ProgramFlowDialogsModule.eFlowState.Next;
                    }
                    break;
                case eFlowState.CloseProject:
                    // The project is closed without further prompts, since saving and confirming
                    // were already done in earlier states; the state stays at CloseProject until
                    // the next flow assigns ShowDialog.
                    IDE.CloseProjectImmediate();

                    // Start page might trigger a change project event
                    // Which may need to trigger a close project (as error reporting after a project conversion can)
                    // (i.e. CheckSourceControlConflictsBeforeClose->ShowSourceControlConflictDialog ends up calling back into ProgramFlowDialogsModule.ProcessFlow
                    if (m_bNewProject)
                    {
                        Command.execute("show_startscreen_newproject");
                    }
                    else
                    {
                        Command.execute("show_start_page");
                    }
                    break;
                case eFlowState.CancelClose:
                    // Cancelling only releases blocked input; the project stays open and no
                    // cancellation command is sent.
                    if (IDE.InputBlocked)
                    {
                        IDE.UnblockInput();
                    }
                    break;
                default:
                    // Reached for None, which has no case of its own.
                    Console.WriteLine("Unknown flow state:{0}", m_flowState);
                    break;
            }
        }

        //*********************************************************************************************
        [PluginFunction("request_close_project", "", "respond to the request to close the current project", "command")]
        public void CheckSourceControlConflictsBeforeClose(bool _requestSave, Action _onComplete)
        {
            // Handles the request_close_project command; when there are conflicts the user must
            // confirm, and declining sends request_close_cancelled, so _onComplete is never
            // called.
            if (SourceControl.HasConflicts() == false)
            {
                OnRequestCloseProject(_requestSave, _onComplete);
            }
            else
            {
                // Ask user if they want to continue
                ConfirmDialog.ShowDialog("YesNoDialog",
                (_res) =>
                {
                    if (_res == ConfirmDialog.eResult.Yes)
                    {
                        OnRequestCloseProject(_requestSave, _onComplete);
                    }
                    else
                    {
                        Command.execute("request_close_cancelled");
                    }
                },
                "SourceControlConflictsDetected", "Dialog_Confirm");
            }
        }

        //*********************************************************************************************
        private void ShowSourceControlConflictDialog(Action<bool> _onContinue)
        {
            // Ask user if they want to continue
            ConfirmDialog.ShowDialog("YesNoDialog",
            (_res) =>
            {
                if (_res == ConfirmDialog.eResult.Yes)
                {
                    _onContinue(true);
                }
                else
                {
                    _onContinue(false);
                }
            },
            "SourceControlConflictsDetected", "Dialog_Confirm");
        }

        /// <summary>
        /// Calls _onComplete at once unless a save is requested and the project has unsaved
        /// changes; in that case the user chooses between saving, discarding or cancelling first.
        /// </summary>
        public void OnRequestCloseProject(bool _requestSave, System.Action _onComplete)
        {
            if (_requestSave && ProjectManager.NeedsSave())
            {
                // Input may be blocked by the caller, which would stop the user from answering;
                // the state is remembered so it can be restored after the answer.
                var blockInputAfterResolution = IDE.InputBlocked;
                if (IDE.InputBlocked)
                {
                    IDE.UnblockInput();
                }
    
                // Ask user if they want to save pending changes to project
                ConfirmDialog.ShowDialog("YesNoCancelDialog",
                                         delegate(ConfirmDialog.eResult _res)
                                         {
                                             // Input is blocked again before acting on the answer,
                                             // so the save or close that follows runs with the
                                             // same blocking the caller had.
                                             if (blockInputAfterResolution)
                                             {
                                                 IDE.BlockInput();
                                             }
                                             switch (_res)
                                             {
                                                 case ConfirmDialog.eResult.Yes:
                                                     // _onComplete runs only after a successful save; a
                                                     // failed save neither completes nor sends
                                                     // request_close_cancelled.
                                                     IDE.SaveProjectIncremental(
                                                         (_success, _serialiseException) =>
                                                         {
                                                             if (_success)
                                                             {
                                                                 _onComplete();
                                                             }
                                                         }
                                            );
                                                     break;
                                                 case ConfirmDialog.eResult.No:
                                                     _onComplete();
                                                     break;
                                                 case ConfirmDialog.eResult.Cancel:
                                                     // Results not listed in the switch do nothing.
                                                     Command.execute("request_close_cancelled");
                                                     break;
                                             }
                                         },
                                         "CloseProject_Save", "Dialog_Confirm");
            }
            else
            {
                _onComplete();
            }
        }

        /// <summary>
        /// Maps each unlocalised message key to its open restart prompt, so a second request with
        /// the same key focuses the existing dialog instead of opening another; entries are removed
        /// when the dialog is destroyed.
        /// </summary>
        private static IDictionary<string, ConfirmDialog> ms_restartPrompts;

        [PluginFunction("request_restart_ide", "", "respond to the request to restart the IDE", "command")]
        public void OnRequestRestart(string _localisedMessage, string[] _localisedArgs, Action _onYes)
        {
            // Created on first use, so on the first call there is nothing to look up; later calls
            // check for an open prompt with the same key.
            if (ms_restartPrompts == null)
            {
                ms_restartPrompts = new Dictionary<string, ConfirmDialog>(1);
            }
            else if (ms_restartPrompts.ContainsKey(_localisedMessage))
            {
                ide.WindowManager.SetFocus(ms_restartPrompts[_localisedMessage], true, false, false);
                return;
            }
            
            // The ContainsKey check keeps the removal harmless if the entry has already gone.
            DestroyedCallback destroyRestartPrompt = delegate(GUIBase _dialog)
            {
                if (ms_restartPrompts.ContainsKey(_localisedMessage))
                {
                    ms_restartPrompts.Remove(_localisedMessage);
                }
            };

            // Wrapped in a delegate and invoked straight away, so the dialog is shown during this
            // call.
            Action showDialog = delegate
            {
                ConfirmDialog restartConfirmation = ConfirmDialog.ShowDialog("OKCancelDialog",
                async delegate (ConfirmDialog.eResult _result)
                {
                    // On Yes, _onYes runs through Task.Run and is awaited, so the save check and
                    // the shutdown only happen after it has finished.
                    if (_result == ConfirmDialog.eResult.Yes)
                    {
                        if (_onYes != null)
                        {
                            await Task.Run(_onYes);
                        }
                        
                        // With unsaved changes the save-on-exit prompt is shown with restart set;
                        // otherwise the IDE shuts down with the same first argument that
                        // CheckSaveOnExit passes as its restart flag.
                        if (ProjectManager.NeedsSave())
                        {
                            CheckSaveOnExit(true);
                        }
                        else
                        {
                            IDE.Shutdown(true, false, true);
                        }
                    }
                    else if (ConfirmDialog.eResult.Cancel == _result)
                    {
                        // Only Cancel sends request_close_cancelled; any other result just lets
                        // the dialog close.
                        Command.execute("request_close_cancelled");
                    }
                },
                null,
                "Dialog_Confirm", null, true, -1, _localisedArgs);

                // Localises the key with its format arguments when there are any, and without them
                // when _localisedArgs is null.
                string localisedMessage = _localisedArgs == null ? Language.GetString(_localisedMessage)
                                                                 : Language.GetString(_localisedMessage, _localisedArgs);

                // The localisation key is cleared and the caption set to the finished text; with
                // unsaved changes a second line from NoChangesWillBeLost is appended, e.g.
                // "<message>\n<NoChangesWillBeLost text>".
                restartConfirmation.MessageLabel.LocalisationCaption = null;
                restartConfirmation.MessageLabel.Caption = ProjectManager.NeedsSave()
                                                   ? string.Format("{0}\n{1}", localisedMessage, Language.GetString("NoChangesWillBeLost"))
                                                   : localisedMessage;

                // Stored under the unlocalised key, the same key checked at the start of the
                // method.
                ms_restartPrompts[_localisedMessage] = restartConfirmation;

                // Attached after the entry is added, so destroying the dialog always finds it to
                // remove.
                restartConfirmation.OnDestroyed.DoEveryTime(destroyRestartPrompt);
            };
            showDialog.Invoke();
        }

        [PluginFunction("new_ide", "", "respond to request to start a new IDE instance", "command")]
        public void SpawnNewIDE()
        {
            IDE.SpawnNewIDE();
        }
        //*********************************************************************************************
        [PluginFunction("request_exit_ide", "", "respond to the request to exit the IDE", "command")]
        public void CheckSourceControlConflictsBeforeExit(bool _isRestarting)
        {
            if (SourceControl.HasConflicts() == false)
            {
                OnRequestExitIDE(_isRestarting);
            }
            else
            {
                // Ask user if they want to continue
                ConfirmDialog.ShowDialog("YesNoDialog",
                (_res) =>
                {
                    if (_res == ConfirmDialog.eResult.Yes)
                    {
                        OnRequestExitIDE(_isRestarting);
                    }
                    else
                    {
                        Command.execute("request_close_cancelled");
                    }
                },
                "SourceControlConflictsDetected", "Dialog_Confirm");
            }
        }

        //*********************************************************************************************
        public void OnRequestExitIDE(bool _isRestarting)
        {
            // The whole body is skipped while an exit confirmation is showing, so repeated exit
            // requests do nothing until that dialog is destroyed.
            if (m_checkExitDialog == null)
            {
                // Without unsaved changes, Yes shuts down and anything else cancels; with unsaved
                // changes a restart goes straight to the save prompt, and a plain exit is decided
                // by CheckExitConfirm.
                ConfirmDialog.ConfirmDialogResult _onResult = delegate(ConfirmDialog.eResult _result)
                {
                    if (!ProjectManager.NeedsSave())
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                        {
                            IDE.Shutdown(false, false, true);
                        }
                        else
                        {
                            Command.execute("request_close_cancelled");
                        }
                    }
                    else if (_isRestarting)
                    {
                        CheckSaveOnExit(true);
                    }
                    else
                    {
                        CheckExitConfirm(_result);
                    }
                };
                
                // A restart has already been confirmed, so no exit dialog is shown and the handler
                // runs at once with Yes, leaving m_checkExitDialog null.
                if (_isRestarting)
                {
                    _onResult(ConfirmDialog.eResult.Yes);
                }
                else
                {
                    // ShowDialog is given a preference key and can return null, which is checked
                    // below; only a dialog that was created gets the destroy hook and is placed on
                    // the desktop.
                    m_checkExitDialog = ConfirmDialog.ShowDialog("OKCancelDialog",
                                                                 _onResult,
                                                                 "Exit_AreYouSure",
                                                                 "Dialog_Confirm",
                                                                 "cloud.General Settings.ExitConfirmation",
                                                                 false);
                    if (m_checkExitDialog != null)
                    {
                        // Destroys a pending save-on-exit prompt so the two dialogs are not shown
                        // together; CheckSaveOnExit shows it again after the exit is confirmed.
                        if (m_saveOnExitDialog != null)
                        {
                            m_saveOnExitDialog.Destroy();
                        }

                        // The CheckSaveOnExit will set focus
                        m_checkExitDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                        {
                            m_checkExitDialog = null;
                        });
                    }
                }
                
                if (m_checkExitDialog != null)
                {
                    // Added to the primary desktop and focused so the confirmation is in front of
                    // other windows.
                    ide.WindowManager.AddWindow(m_checkExitDialog, false, true, DesktopManager.PrimaryDesktop);
                    ide.WindowManager.SetFocus(m_checkExitDialog, true, false, false);
                }
            }

        }

        /// <summary>
        /// On Yes, when the exit dialog still exists, the save prompt is chained to the dialog's
        /// destruction and the dialog is closed, so the save prompt appears only once the exit
        /// dialog has gone.
        /// </summary>
        private void CheckExitConfirm(ConfirmDialog.eResult _result)
        {
            if (_result == ConfirmDialog.eResult.Yes)
            {
                if (m_checkExitDialog != null)
                {
                    m_checkExitDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                    {
                        CheckSaveOnExit();
                    });
                    m_checkExitDialog.Close();
                }
                else
                {
                    CheckSaveOnExit();
                }
            }
            else
            {
                // Cancelled
                if (m_checkExitDialog != null)
                {
                    m_checkExitDialog.Close();
                    Command.execute("request_close_cancelled");
                }
            }
        }

        //*********************************************************************************************
        [PluginFunction("check_save_on_close_IDE", "", "check if save is required on closing IDE without requesting restart or exit", "command")]
        public void CheckSaveOnExit(bool _doRestart = false)
        {
            // Deferred to the next post-layout pass; if the prompt already exists, only the
            // add-and-focus step runs again, bringing the existing dialog forward.
            WindowManager.OnPostLayout.DoOnce(delegate
                                         {
                                             if (m_saveOnExitDialog == null)
                                             {
                                                 m_saveOnExitDialog = ConfirmDialog.ShowDialog("YesNoDialog",
                                                                                         delegate(ConfirmDialog.eResult _res)
                                                                                         {
                                                                                             // Yes saves first and shuts down only when the save
                                                                                             // succeeds, No shuts down without saving, and any
                                                                                             // other result cancels; _doRestart is passed through
                                                                                             // to Shutdown in both shutdown paths.
                                                                                             if (_res == ConfirmDialog.eResult.Yes)
                                                                                             {
                                                                                                 IDE.SaveProjectIncremental(
                                                                                                                     (_success, _serialiseException) =>
                                                                                                                     {
                                                                                                                         if (_success)
                                                                                                                         {
                                                                                                                             IDE.Shutdown(_doRestart, false, true);
                                                                                                                         }
                                                                                                                     }
                                                                                                                 );
                                                                                             }
                                                                                             else if (ConfirmDialog.eResult.No == _res)
                                                                                             {
                                                                                                 IDE.Shutdown(_doRestart, false, true);
                                                                                             }
                                                                                             else //Cancel
                                                                                             {
                                                                                                 Command.execute("request_close_cancelled");
                                                                                             }
                                                                                         },
                                                                                         "Exit_SaveProject",
                                                                                         "Dialog_Confirm",
                                                                                         null,
                                                                                         false);
                                                 if (m_saveOnExitDialog != null)
                                                 {
                                                     // Reset on destroy so that a later call builds a new
                                                     // prompt instead of refocusing a dead one.
                                                     m_saveOnExitDialog.OnDestroyed.DoEveryTime(delegate(GUIBase _g)
                                                     {
                                                         m_saveOnExitDialog = null;
                                                     });
                                                 }
                                             }

                                             if (m_saveOnExitDialog != null)
                                             {
                                                 ide.WindowManager.AddWindow(m_saveOnExitDialog, false, false, DesktopManager.PrimaryDesktop);
                                                 ide.WindowManager.SetFocus(m_saveOnExitDialog, true, false, false);
                                             }
                                         });
        }

        //*********************************************************************************************
        [PluginFunction("fatal_error", "", "respond to the IDE flagging that there's been some kind of fatal error", "command")]
        public void OnFatalError(Exception _ex)
        {
            // The warning is shown on the next post-layout pass, and only one at a time; later
            // fatal errors only refocus the open warning, while the analytic below is sent for
            // every call.
            WindowManager.OnPostLayout.DoOnce(() =>
                {
                    if (m_fatalErrorDialog == null)
                    {
                        m_fatalErrorDialog = MessageDialog.ShowWarning("IDE_FatalErrorTitle", "IDE_FatalErrorWarning");
                        if (m_fatalErrorDialog != null)
                        {
                            m_fatalErrorDialog.OnDestroyed.DoEveryTime(delegate (GUIBase _g)
                                {
                                    m_fatalErrorDialog = null;
                                });
                        }
                    }
                    else
                    {
                        ide.WindowManager.SetFocus(m_fatalErrorDialog, true, false, false);
                    }
                });

            string origin = null;
            if (_ex != null)
            {
                // Prefers the direct inner exception over the wrapper, one level deep only; e.g.
                // an error thrown in Loader.Read gives "Loader.Read", and a method with no
                // declaring type gives ".Read". A null exception or a null TargetSite leaves
                // origin null.
                var innerException = _ex.InnerException ?? _ex;
                MethodBase thrownInMethod = innerException.TargetSite;
                if (thrownInMethod != null)
                {
                    origin = string.Format("{0}.{1}",
                                           thrownInMethod.DeclaringType?.Name,
                                           thrownInMethod.Name);
                }
            }
            IDE.SendFatalErrorAnalytic(origin);
        }

        //*********************************************************************************************
        [PluginFunction("load_project_dialog", "", "Launch a .yyp project load file dialog", "command")]
        public void LoadProjectDialog()
        {
            // Access and format are both checked before the current project is touched, so a bad
            // choice leaves the open project as it is.
            Log.WriteLine(eLog.Debug, "Trying to ProgramFlowDialog.LoadProjectDialog");

			// Launch dialog to request a file
			OpenFileDialog.ShowDialog( delegate(object result, object userData)
			{
				// The filepath of the new project
                string selectedFile = (string)result;
				
				// Check that the project exists and can be accessed *before* we try to save out, or we'll lose the existing project
				bool bProjectExistsAndInLatestFormat = false;
				// Any exception from the access or format checks ends the load quietly, as an
				// inaccessible project does; nothing is shown to the user.
				try
				{
					if (IDE.CanAccessProject(selectedFile))
					{
						bProjectExistsAndInLatestFormat = (IDE.IsProjectInLatestFormat(selectedFile));
						
					}
					else
					{
						// Project cannot be accessed. Exit.
						return;
					}
				}
				catch
				{
					// Exception found during file access. Exit.
					return;
				}

				// Check if project is in latest format. If it is, just open it normally. If not, launch a converter before we open the converted project.
				if (bProjectExistsAndInLatestFormat==true)
				{
					// To be safe, close the project first.
					IDE.CloseProject(()=> 
                        {
                            // The project is opened from the close callback, so it only loads
                            // after the current project has finished closing.
                            IDE.OpenProject(selectedFile, "open_project");
                        }, true);
					
				}
				else
				{
                    // An older format goes to conversion instead of opening directly.
                    IDE.ConvertProject(selectedFile);
				}
				
			},
			delegate(FileError _a, string _b, object _c)
			{
				// Called on failure or when no file is chosen; it only logs.
				Log.WriteLine(eLog.Info, "No Filename selected for 'Project|Load'");
			});
        }

        //*********************************************************************************************
        [PluginFunction("import_project_dialog", "", "Import a project through a file dialog.", "command")]
        public void ImportProjectDialog()
        {
            // Remembers the folder for the next import before asking where to save the imported
            // project.
            ImportOpenFileDialog.ShowDialog(delegate(object _importFrom, object _ignored)
                        {
                            string importFrom = (string)_importFrom;
                            // Compared in lower case so that any letter case matches; such a file
                            // sits inside its project folder, so two levels are removed, e.g.
                            // "C:/Old/Game/Game.project.gmx" gives "C:/Old", while
                            // "C:/Old/Game.gmz" gives "C:/Old".
                            if(importFrom.ToLowerInvariant().EndsWith(".project.gmx"))
                            {
                                ImportOpenFileDialog.InitialDirectory = FileAPIPath.GetDirectoryName(FileAPIPath.GetDirectoryName(importFrom));
                            }
                            else
                            {
                                ImportOpenFileDialog.InitialDirectory = FileAPIPath.GetDirectoryName(importFrom);
                            }
                            
                            RequestImportProjectDestination(importFrom);
                        },
                        delegate(FileError _a, string _b, object _c)
                        {
                            Log.WriteLine(eLog.Info, "No GMX selected");
                        });
        }

        //*********************************************************************************************
        [PluginFunction("import_specific_project_dialog", "", "Import a given project displaying a file dialog to choose save destination.", "command")]
        public void RequestImportProjectDestination(string _importProject)
        {
            // GetFileNameWithoutExtension removes only the last extension, so the remainder is cut
            // at its first dot: "Game.project.gmx" becomes "Game.project" and then "Game". A name
            // that starts with a dot gives index 0 and is kept whole.
            string projectName = FileAPIPath.GetFileNameWithoutExtension(_importProject);
            int extPos = projectName.IndexOf('.');
            if(extPos > 0)
            {
                projectName = projectName.Substring(0, extPos);
            }

            // A missing source shows a warning naming the path and stops before any save dialog
            // opens.
            if (!FileIO.CheckFileExists(_importProject))
            {
                MessageDialog.ShowWarning("FileError_NotFound", "ImportLoad_FileNotFound", new string[] { _importProject });
                return;
            }
            
            // Prefills the save dialog with the cleaned source name as the suggested project name.
            SaveFileDialog.FileName = projectName;

            SaveFileDialog.ShowDialog(delegate (object _a, object _b)
            {
                // The user data holds the chosen filter index; without it, -1 is passed, which
                // ProcessSaveFileDialogResult treats like the "*.*" filter.
                int id = _b != null ? (int)_b : -1;
                ProcessSaveFileDialogResult((string)_a, id,
                                            _projectFilename =>
                                            {
                                                // Proceed with LOAD
                                                Command.execute(ImportProjectDialogInternal, _importProject, _projectFilename);
                                            },
                                            () =>
                                            {
                                                Error_ImportProjectDialog();
                                            });
            },
                delegate(FileError _a, string _c, object _b)
            {
                // Cancelling leaves any open project alone; the start page is only shown when no
                // project is loaded.
                Log.WriteLine(eLog.Info, "Import: No project selected");

                // If no project load has occurred 
                if (ProjectInfo.Current == null)
                {
                    Command.execute("show_start_page");
                }
            });              
        }

        private void Error_ImportProjectDialog()
        {
            MessageDialog.ShowWarning(
                "Error_ImportProjectTitle",
                "Error_ImportProjectMessage");

            // Shown to the user as a warning and also written to the studio console and the error
            // log.
            StudioConsole.WriteLine("Couldn't create import project, try a different file system path.");
            Log.WriteLine(eLog.Error, "Error_ImportProjectDialog");
        }

        //*********************************************************************************************
        [PluginFunction("import_project_dialog_window", "", "Import Project", "command")]
        public void ImportProject(string _importFrom, string _destination)
        {
            Log.WriteLine(eLog.Error, "Importing project '" + _importFrom + "'");

            // Runs only when the machine preference is on; each of .gitignore and .gitattributes
            // is copied from the template folder beside the executable into the folder holding the
            // destination project file, and only when that template file exists.
            Action addGitDefaults = () =>
                {
                    string gitDefaultsDir = FileAPIPath.Combine(MacroExpansion.Expand("${exe_path}"), "ProjectTemplates", "git_defaults");
                    
                    if(PreferencesManager.GetSetting<bool>("machine.Plugins.Source Control (Git).AddGitDefaultsImported") == true)
                    {
                        if( FileIO.CheckFileExists(FileAPIPath.Combine(gitDefaultsDir, ".gitignore")))
                        {
                            string _file = FileAPIPath.Combine(gitDefaultsDir, ".gitignore");
                            string _dest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_destination), ".gitignore");
                            FileIO.CopyFile(_file, _dest);
                        }
                        
                        if( FileIO.CheckFileExists(FileAPIPath.Combine(gitDefaultsDir, ".gitattributes")))
                        {
                            string _file = FileAPIPath.Combine(gitDefaultsDir, ".gitattributes");
                            string _dest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_destination), ".gitattributes");
                            FileIO.CopyFile(_file, _dest);
                        }
                    }
                };

            //*****************************************************************************
            IDE.OnCompleteLayoutRestore.DoOnce(
                delegate
                {
                    IDE.UnblockInput();
                });
            // Points the open and save dialogs at the parent of the new project folder for later
            // use.
            UpdateDialogs(_destination);
            IDE.BlockInput();

            // ToUpper makes the extension check case-insensitive; an archive is handed to the
            // import_yyz_archive command along with the git-defaults action, which that command
            // receives to use.
            if (FileAPIPath.GetExtension(_importFrom).ToUpper() == ".YYZ")
            {
                // Unlike GMX and GMZ conversion YYZ extraction is guarunteed to produce
                // output that can be opened, so we close here like we do in the OpenProject case (CheckSourceControlConflictsBeforeClose).
                IDE.CloseProject(() => 
                                {
                                    Command.execute("import_yyz_archive", _importFrom, _destination, true, addGitDefaults);
                                }, true);
            }
            else
            {
                //Runs the ProjectTool, importing the file to destination and opening it in E
                IDE.CloseProject(() => 
                        {
                            // Source and destination are macro-expanded and wrapped in quotes so
                            // that paths containing spaces stay single arguments of the tool
                            // command.
                            SolbeTec.Resources.ProjectTool.Run("PROJECT SAVE SOURCE=\"" + MacroExpansion.Expand(_importFrom) + "\" DESTINATION=\"" +
                                MacroExpansion.Expand(_destination) + "\"",
                                delegate(bool _success)
                                {
                                    // Opening needs both the destination file to exist and the
                                    // tool to report success; either failure shows a warning and
                                    // closes the project again.
                                    if(FileIO.CheckFileExists(_destination))
                                    {
                                        if( _success )
                                        {
                                            IDE.OpenProject(_destination, "open_project");
                                            addGitDefaults();
                                            return;
                                        }
                                    }
                                    MessageDialog.ShowWarning("Convert_Failed_Title", "Convert_Failed_Message");
                                    IDE.CloseProject(() => 
                                            { 
                                                // We want to funnel these unblocks through AFTER the project was closed in case
                                                // performing a user action (i.e. clicking Ok on the confirm dialog) restarted the
                                                // import process without a close project first.
                                                IDE.UnblockInput();
                                                // Input is unblocked here because the layout-restore
                                                // hook above only fires once a project loads, which
                                                // does not happen on this path.
                                                IDE.DoCleanupOnLoadProjectFailure();
                                            }, true);
                                }, ForceInterpreter: false);
                        }, true);
            }
        }
        
        /// <summary>
        /// ProjectPathHelper returns the offending characters; any non-empty result shows them
        /// together with the project name without its extension and rejects the path.
        /// </summary>
        private bool ValidateProjectName(string _path)
        {
            string invalidChars = ProjectPathHelper.ValidateProjectName(_path);
            if (!string.IsNullOrEmpty(invalidChars))
            {
                string projectName = FileAPIPath.GetFileNameWithoutExtension(_path);
                ShowInvalidFilenameDialog(projectName, invalidChars);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If a warning is already open and not closing, the new request is dropped; if it is
        /// closing, the request is repeated once it has been destroyed, so the new warning is not
        /// lost.
        /// </summary>
        private void ShowInvalidFilenameDialog(string _projectName, string _invalidChars)
        {
            if (InvalidFilenameDialog == null)
            {
                InvalidFilenameDialog = MessageDialog.ShowWarning("Dialog_Error", "Error_InvalidProjectName", new string[] { _projectName, _invalidChars });
                InvalidFilenameDialog.OnDestroyed.DoOnce(delegate (GUIBase _g)
                    {
                        InvalidFilenameDialog = null;
                    });
            }
            // Dialog being destroyed at the moment, retry opening it when its destroyed
            else if (InvalidFilenameDialog.Closing)
            {
                InvalidFilenameDialog.OnDestroyed.DoOnce(delegate (GUIBase _g)
                    {
                        ShowInvalidFilenameDialog(_projectName, _invalidChars);
                    });
            }
        }

        //*********************************************************************************************
        [PluginFunction("yy_convert_project_format", "convert_project_format", "Convert Project Format", "command")]
        public void ConvertProject()
        {
            // Sets the flag before opening the save dialog, because SaveProjectDialog and the code
            // after it read it; IDE.ProjectToBeConverted is used as the source project.
            mIsConverting = true;
            SaveProjectDialog();
        }

        //*********************************************************************************************
        private void ProcessSaveFileDialogResult(string _path, int _filterIndex, Action<string> _onsuccess, Action _onerror)
        {
            if (ValidateProjectName(_path) == false)
            {
                _onerror();
                return;
            }

            string targetFolder = FileAPIPath.GetDirectoryName(_path);
            
            // The folder check is asynchronous; any result other than NoError is taken as a
            // missing folder, which is created before _onsuccess, and a failed check or a failed
            // creation calls _onerror.
            Action<string> createProjectFolder = delegate (string _targetFilename)
                                                 {
                                                     string projectFolder = FileAPIPath.GetDirectoryName(_targetFilename);
                                                    
                                                     // ***********************************************
                                                     // ***********************************************

                                                     FileSystem.DirectoryExists(
                                                         projectFolder,
                                                         delegate(object _result, object _ud)
                                                         {
                                                             if ((FileError) _result != FileError.NoError)
                                                             {
                                                                FileSystem.CreateDirectory(
                                                                    projectFolder,
                                                                    delegate
                                                                    {
                                                                        _onsuccess(_targetFilename);
                                                                    },
                                                                    delegate(FileError _eres, string _emess, object _eud)
                                                                    {
                                                                        _onerror();
                                                                    });
                                                             }
                                                             else
                                                             {
                                                                 _onsuccess(_targetFilename);
                                                             }
                                                         },
                                                         delegate(FileError _res, string _message, object _userData) 
                                                            {
                                                                _onerror();
                                                            });

                                                 };

            // Default file name is the last part of the chosen path; the "*.*" branch below
            // replaces it.
            string targetFilename = FileAPIPath.GetFileName(_path);
            bool deleteExistingFolder = false;

            // Converting into the source project's own folder is refused, because the conversion
            // would overwrite its input. OK reopens the save dialog, the conversion going on; Cancel
            // ends it through _onerror.
            if (mIsConverting && FileAPIPath.GetDirectoryName(IDE.ProjectToBeConverted).Equals(targetFolder, StringComparison.OrdinalIgnoreCase))
            {
                ConfirmDialog checkConvertOverwrite = ConfirmDialog.ShowDialog("OKCancelDialog",
                                                                              delegate(ConfirmDialog.eResult _result)
                                                                              {
                                                                                  if (_result == ConfirmDialog.eResult.Yes)
                                                                                  {
                                                                                      SaveProjectDialog();
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      _onerror();
                                                                                  }
                                                                              },
                                                                              "Convert_SameFolderMessage");
                return;
            }
            else if (_path.EndsWith(".yyp") && FileSystem.FileExists(_path).wait() == FileError.NoError)
            {
                // .yyp is a special case because we know that if it exists then we're going to overwrite it. We don't (yet?)
                // support having more than one .yyp is a project folder, but this filename suggests we might want to in future.
                // We could also have some option to allow creating a .yyp alongside an existing one - try to find a unique naming.

                if(MacroExpansion.Expand("${project_dir}").Equals(targetFolder))
                {
                    // save-as instead of save
                    _onsuccess(_path);
                    return;
                }
                else
                {
                    deleteExistingFolder = true;
                }
            }
            else
            {
                // An index outside the filter list, including -1, falls back to "*.*".
                string filter = "*.*";
                if (_filterIndex >= 0 && _filterIndex < SaveFileDialog.Filters.Count)
                {
                    filter = SaveFileDialog.Filters[_filterIndex].Item2;
                }

                // With "*.*" the typed path is taken as the project folder, and the file is named
                // after it: "C:/Projects/Game" gives folder "C:/Projects/Game" and file
                // "Game.yyp", so the final path is "C:/Projects/Game/Game.yyp".
                if (filter.ToLowerInvariant() == "*.*")
                {
                    //Foldername entered
                    targetFolder = _path;
                    targetFilename = FileAPIPath.GetFileName(targetFolder);
                    string projectExtension = ".yyp";
                    if (!targetFilename.EndsWith(projectExtension))
                    {
                        targetFilename += projectExtension;
                    }
                }
                else
                {
                    //Check if we're saving inside a project folder
                    
                    string[] files = null;
                    // The listing waits synchronously; if any entry already ends in .yyp the
                    // folder holds a project and is marked for replacement, while a null listing
                    // marks nothing.
                    FileSystem.GetDirectoryEntries(targetFolder, "*.*",
                                                   delegate(object _res, object _ud){files = (string[]) _res; }).wait();

                    if (files != null)
                    {
                        if (files.FirstOrDefault(f => f.EndsWith(".yyp")) != null)
                        {
                            deleteExistingFolder = true;
                        }
                    }
                }
            }

            // From here targetFilename holds the full path that is handed to the callbacks.
            targetFilename = FileAPIPath.Combine(targetFolder, targetFilename);
            
            // When the location check passes, a missing folder is created and the method finishes;
            // a folder marked for replacement needs the user's consent first; any other existing
            // folder is used as it is.
            ProjectPathHelper.CheckProjectSaveLocation(targetFilename,
                                    delegate
                                    {
                                        if (FileSystem.DirectoryExists(targetFolder).wait() != FileError.NoError)
                                        {
                                            createProjectFolder(targetFilename);
                                            return;
                                        }

                                        if (deleteExistingFolder)
                                        {
                                            ConfirmDialog existingDir = ConfirmDialog.ShowDialog("YesNoDialog",
                                                                                               delegate(ConfirmDialog.eResult _res)
                                                                                               {
                                                                                                   switch (_res)
                                                                                                   {
                                                                                                       case ConfirmDialog.eResult.Yes:
                                                                                                           {
                                                                                                               // The old folder is deleted through a source-control
                                                                                                               // action; completion creates the folder again and
                                                                                                               // reports success, while an error calls _onerror.
                                                                                                               SourceControlAction deleteAction = new SourceControlAction("Delete existing project");
                                                                                                               deleteAction.OnCompleted.DoOnce(delegate(string desc, object userData)
                                                                                                                   { createProjectFolder(targetFilename); });
                                                                                                               deleteAction.OnError.DoOnce(delegate(string desc, object userData)
                                                                                                                   { _onerror(); });
                                                                                                               deleteAction.DeleteDirectory(targetFolder);
                                                                                                               deleteAction.End();
                                                                                                           }
                                                                                                           break;
                                                                                                       case ConfirmDialog.eResult.No:
                                                                                                           {
                                                                                                               // No and Cancel both end the save through _onerror,
                                                                                                               // leaving the existing folder untouched.
                                                                                                               _onerror();
                                                                                                           }
                                                                                                           break;
                                                                                                       case ConfirmDialog.eResult.Cancel:
                                                                                                           {
                                                                                                               _onerror();
                                                                                                           }
                                                                                                           break;
                                                                                                   }
                                                                                               },
                                                                                               null);

                                            // The message is set after the dialog is created,
                                            // because it needs the folder path put into the
                                            // localised text.
                                            string msg = string.Format(Language.GetString("SaveProjectAs_DeleteExisting"), targetFolder);
                                            existingDir.SetText(null, msg);
                                            return;
                                        }
                                        _onsuccess(targetFilename);
                                    },
                                    _onerror);
        }

        //*********************************************************************************************
        [PluginFunction("menu_save_project_as", "", "Launch save project at file dialog", "command")]
        public void SaveProjectDialog()
        {
            // A save-as is ignored while the project is closing, but a conversion goes on
            // regardless, since it may close the project itself.
            if (!mIsConverting && IDE.ProjectClosing)
            {
                return;
            }

            // Set FileName to previous filename without extension
            SaveFileDialog.FileName = FileAPIPath.GetFileName(IDE.ProjectToBeConverted);

            // ***********************************************
            SaveFileDialog.ShowDialog( delegate(object result, object userData)
            {
                // During a conversion with a project loaded, that project is closed first and the
                // conversion runs from the close callback; otherwise it runs straight away.
                if (IDE.IsProjectLoadingComplete && mIsConverting)
                {
                    IDE.CloseProject(() => {
                        PerformProjectConversion(result, userData);
                        }, true);
                }
                else
                {
                    PerformProjectConversion(result, userData);
                }

            },
            delegate(FileError _a, string _b, object _c)
            {
                Log.WriteLine(eLog.Info, "No selection for 'Save As...'");
                // Cancelling clears the conversion state and sends save_project_as_cancelled on
                // the next pre-process pass instead of during the dialog callback.
                mIsConverting = false;
                IDE.ProjectToBeConverted = string.Empty;
                WindowManager.OnPreProcess.DoOnce(
                    delegate 
                    {
                        Command.execute("save_project_as_cancelled");
                    });
            });
        }

        /// <summary>
        /// Serves both save-as and conversion: both resolve the destination through
        /// ProcessSaveFileDialogResult, then either save the open project there or run the project
        /// tool from the source to the destination.
        /// </summary>
        private void PerformProjectConversion(object result, object userData)
        {
            // A missing filter index becomes -1, which is treated like the "*.*" filter.
            int id = userData != null ? (int)userData : -1;
            ProcessSaveFileDialogResult((string)result, id,
                            delegate (string _projectFileName)
                                {
                                    UpdateDialogs(_projectFileName);
                                    // Hooked once before saving or converting so that
                                    // save_project_as_complete is sent on the next project-saved
                                    // event, whether or not the save succeeded.
                                    IDE.OnProjectSaved.DoOnce(
                                        delegate(bool _success, Exception _serialiseException)
                                        {
                                            Command.execute("save_project_as_complete");
                                        });
                                    if (mIsConverting == false)
                                    {
                                        IDE.SaveProject(_projectFileName, true);
                                    }
                                    else
                                    {
                                        // Joined into the same command form ImportProject uses,
                                        // with each path quoted.
                                        string[] argList = new string[] 
                                            {
                                                "PROJECT SAVE SOURCE=\"",
                                                MacroExpansion.Expand(IDE.ProjectToBeConverted),
                                                "\" DESTINATION=\"",
                                                MacroExpansion.Expand(_projectFileName),
                                                "\""                                                
                                            };

                                        SolbeTec.Resources.ProjectTool.Run(string.Concat(argList),
                                            delegate(bool _success)
                                            {
                                                // The conversion state is cleared before the result
                                                // is checked, so a success and a failure both leave
                                                // the module ready for the next save-as.
                                                mIsConverting = false;
                                                IDE.ProjectToBeConverted = string.Empty;
                                                if( _success )
                                                {
                                                    IDE.OpenProject(_projectFileName, "open_project");
                                                }
                                                else
                                                {
                                                    MessageDialog.ShowWarning("Convert_Failed_Title", "Convert_Failed_Message");
                                                
                                                    // After a failed conversion the IDE's project is
                                                    // closed again and load-failure cleanup runs from
                                                    // the close callback.
                                                    IDE.CloseProject(() =>
                                                        {
                                                            IDE.DoCleanupOnLoadProjectFailure();
                                                        }, true);
                                                }
                                            },
                                            ForceInterpreter: false);
                                    }
                                },
                            delegate()
                                {
                                    string errorMessage = "'Save As...' failed for '" + (string)result + "'";
                                    StudioConsole.WriteLine(errorMessage);
                                    Log.WriteLine(eLog.Error, errorMessage);
                                    // Clears the conversion flag and sends
                                    // save_project_as_cancelled on the next pre-process pass, as a
                                    // cancelled dialog does.
                                    mIsConverting = false;
                                    WindowManager.OnPreProcess.DoOnce(
                                    delegate
                                    {
                                        Command.execute("save_project_as_cancelled");
                                    });
                                });
        }


        //*********************************************************************************************
        [PluginFunction("save_project", "", "Save the current project at the given path", "command")]
        public void SaveProjectFull(string _projectPath, string _previousProjectPath, bool _relocateProject)
        {
            // Does nothing when no project is current; otherwise input stays blocked from here
            // until the save callback unblocks it.
            GMProject project = null;
            if( ProjectInfo.Current != null )
            {
                IDE.BlockInput();
                project = ProjectInfo.Current;
                string projectName = FileAPIPath.GetFileNameWithoutExtension(_projectPath);
                // Points the serialiser at the new path and renames the project after the file
                // name without its extension, so the save writes to the new location.
                project.SerialiserSetpathToYYP(_projectPath);
                project.isReadOnly = true;
                project.name = projectName;
                project.isReadOnly = false;
                bool relocateWatcher = false;
                string relocateProjectPath = string.Empty;
                // Only a real move from another path sets up relocation: the old folder is passed
                // to the save, and an enabled file watcher is turned off during it so that the
                // writes do not trigger it.
                if (!string.IsNullOrWhiteSpace(_previousProjectPath) && _previousProjectPath != _projectPath)
                {
                    relocateProjectPath = FileAPIPath.GetDirectoryName(_previousProjectPath);
                    if (project.Watcher.Enabled)
                    {
                        relocateWatcher = true;
                        project.Watcher.Enabled = false;
                    }
                }
                ProjectManager.FullSaveProject(project, 
                    (_project, _success, _serialiseException) =>
                    {
                        // When the save is a copy rather than a move, the serialiser is pointed
                        // back at the previous path so the open project keeps its old location.
                        if (!_relocateProject && _previousProjectPath != _projectPath)
                        {
                            project.SerialiserSetpathToYYP(_previousProjectPath);
                        }
                        if (relocateWatcher)
                        {
                            project.Watcher.Enabled = true;
                        }

                        // A status refresh over all files runs after every save, successful or
                        // not.
                        SourceControlAction scAction = new SourceControlAction("SourceControlAction:Status");
                        scAction.Status(SourceControl.STATUS_ALL);
                        scAction.End();

                        IDE.UnblockInput();
                        // Input is released before the completion is reported, so handlers of the
                        // saved result see an unblocked IDE.
                        IDE.SaveProjectComplete(_success, _serialiseException);
                    }, relocateProjectPath);
            }
        }
        
        // ------------------------------------------------------------------------
        private void AddShortcuts()
        {
            // The local function registers each shortcut globally and also collects it, so
            // m_shortcuts ends up holding all three registered shortcuts.
            List<Shortcut> shortcuts = new List<Shortcut>();
            void AddShortcut(string hotkeyName, System.Action action)
            {
                var shortcut = new GlobalShortcut(hotkeyName, action);
                KeyboardShortcutManager.RegisterShortcut(shortcut);
                shortcuts.Add(shortcut);
            }

            AddShortcut("New", this.CreateNewProject_StartScreen);
            AddShortcut("Open", this.LoadProjectDialog);
            // Opens the manual through the show_ide_help command with an empty topic.
            AddShortcut("Open Manual", () => Command.execute("show_ide_help", string.Empty));

            m_shortcuts = shortcuts.ToArray();
        }

        #region IDisposable Support
        private bool disposed = false;

        /// <summary>
        /// Only records that disposal happened, so repeated calls from Dispose and the finalizer
        /// have no further effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Suppresses finalisation because the work Dispose(true) does is all that is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ProgramFlowDialogsModule()
        {
            // Calls Dispose with false from the finalizer, which here also only sets the flag.
            Dispose(false);
        }
        #endregion
    }
}
