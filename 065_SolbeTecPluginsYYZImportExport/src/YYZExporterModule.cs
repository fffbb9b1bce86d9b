/*
 * Exports the open project as a YYZ archive, or as a template archive placed inside a folder of
 * its own. Initialise either asks for a save path or, when given a "template" parameter, checks
 * the template info and asks for a name; both routes reach IncludePrefabs, which may ask whether
 * to bundle prefabs, and then ExportYYZ. ExportYYZ saves a copy of the project into a new temp
 * folder while source control and the file watcher are paused, and CompressYYZ runs once after
 * that save. From there DoPrefabs and DoCompression copy prefab folders and zip the temp folder on
 * background tasks, and OnCompressEnd and Deactivate undo the pauses and unload the module.
 */
using System;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.SourceControl;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using CorePlugins.Attributes;
using Core.CoreOS.FileAPI;
using System.Threading.Tasks;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core;

namespace SolbeTec.Plugins.YYZImportExport
{
    [Module("YYZ Exporter", "Does all YYZ exporting")]
    internal class YYZExporterModule : IProvideIDE, IDisposable, IShortcutContext
    {
#region Properties

        /// <summary>
        /// Returns the package stored by Initialise, so it is null before Initialise and stays null
        /// when Initialise returns early for lack of a project.
        /// </summary>
        public ModulePackage Package
        {
            get
            {
               return ide;
            }
        }

        /// <summary>
        /// Target .yyz path, set by ExportYYZ; CompressYYZ treats a value still equal to "" as a
        /// failed export.
        /// </summary>
        public string m_exportPath = "";
        /// <summary>
        /// Random folder under the temp directory that receives the saved project copy, prefabs.txt
        /// and any copied prefabs; its whole content becomes the archive.
        /// </summary>
        public string m_tempPath = "";
        /// <summary>
        /// The project's own .yyp path, recorded before the save to the temp folder so CompressYYZ
        /// can point the project back at it.
        /// </summary>
        private string m_originalProjectPath = null;
        /// <summary>
        /// Entries of the form PackageId-Version, so a package "abc" at version "1.0" gives
        /// "abc-1.0"; filled only when the prefab-library feature is on and prefabs are needed.
        /// </summary>
        private List<string> mListOfPrefabsUsed;
        /// <summary>
        /// Set only by the include-prefabs prompt; DoPrefabs copies prefab folders only when it is
        /// true.
        /// </summary>
        private bool m_bIncludePrefabs = false;
        private bool m_bTemplateExport = false;
        /// <summary>
        /// True from ExportYYZ until Deactivate, which lets the template dialog's destroy handler
        /// tell a started export apart from a cancelled one.
        /// </summary>
        private bool m_bExporting = false;
        /// <summary>
        /// Static, so a later template export can destroy dialogs left open by an earlier module
        /// instance.
        /// </summary>
        private static ConfirmDialog m_templateDialog = null;
        private static ConfirmDialog m_warningDialog = null;

#endregion

#region Implementation

        public void Initialise(ModulePackage _ide)
        {
            // Nothing to do.
            if (ProjectManager.Current == null)
            {
                // With no open project there is nothing to export, so the module unloads itself at
                // once.
                Deactivate();
                return;
            }

            ide = _ide;

            // Only a first parameter that is the string "template" picks the template route; a
            // missing or different parameter leads to the plain save dialog.
            if (_ide.Params != null && _ide.Params.Length > 0 && _ide.Params[0] is string && (string)_ide.Params[0] == "template")
            {
                ExportTemplate();
                return;
            }

            ISaveFileDialog saveDlg = FileAPI.FileSystem.SaveFileDialog();
            saveDlg.Filters.Add(new Tuple<string, string>(SolbeTec.Core.Utils.Language.GetString("FileFilters_Export", "YYZ"), "*.yyz"));
            saveDlg.FileName = MacroExpansion.Expand("${project_name}");
            saveDlg.ShowDialog((object _a, object _b) =>
            {
                string path = (string)_a;

                // The chosen path goes through the prefab check first; the export itself starts in
                // IncludePrefabs.
                IncludePrefabs(path);
            },
            (FileError _a, string _c, object _b) =>
            {
                // Nothing selected - do nothing.
                SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.Default, "YYZ Export: No project selected");
                // Cancelling the dialog, or any dialog error, ends the run by unloading the
                // module.
                Deactivate();
            });
        }

        /// <summary>
        /// Always leads to ExportYYZ, either at once or from the prompt's callback. The prompt
        /// appears only when the feature is on and at least one needed prefab is modified, has
        /// modified metadata, or has an author other than the fixed name compared below.
        /// </summary>
        private void IncludePrefabs(string _exportPath)
        {
            var prefabsNeeded = ProjectInfo.Current.PrefabsTransitivelyNeeded();

            if (IDE.IsFeatureEnabled("prefab-library") && prefabsNeeded.Any())
            {
                bool modified = false;
                mListOfPrefabsUsed = new List<string>();
                foreach (GMProject project in prefabsNeeded)
                {
                    mListOfPrefabsUsed.Add(project.mPrefabMetadata.PackageId + "-" + project.mPrefabMetadata.Version);
                    if(project.isModified || project.mPrefabMetadata.IsModified || project.mPrefabMetadata.Author != "GameMaker")
                    {
                        modified = true;
                    }
                }

                // When no prefab qualifies, m_bIncludePrefabs stays false, so no prefab folders
                // are copied, although prefabs.txt is still written.
                if(modified)
                {
                    ConfirmDialog.ShowDialog("YesNoDialog", (ConfirmDialog.eResult _result) =>
                    {
                        // Any answer other than Yes still exports, only without prefab folders.
                        m_bIncludePrefabs = _result == ConfirmDialog.eResult.Yes;
                        ExportYYZ(_exportPath);
                    }, "Prefabs_IncludeYYZ");
                }
                else
                {
                    ExportYYZ(_exportPath);
                }
            }
            else
            {
                ExportYYZ(_exportPath);
            }
        }
        

        void ExportYYZ(string _exportPath)
        {
            m_bExporting = true;
            m_exportPath = _exportPath;

            Random rand = new Random();

            // Draws random folder names until DirectoryExists reports DirectoryNotFound; any other
            // result, including other errors, draws again, so an existing folder is never reused.
            m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", rand.Next().ToString())));
            while (FileAPI.FileSystem.DirectoryExists(m_tempPath).wait() != FileError.DirectoryNotFound)
            {
                m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", rand.Next().ToString())));
            }

            FileSystem.CreateDirectory(m_tempPath).wait();

            // The temp .yyp takes the archive's base name, so exporting to "Game.yyz" saves
            // "Game.yyp" inside the temp folder.
            string tempProjectPath = FileAPIPath.Combine(m_tempPath, FileAPIPath.GetFileNameWithoutExtension(m_exportPath) + ".yyp");
            m_originalProjectPath = ProjectInfo.Current.pathToYYP;

            Log.WriteLine(Core.Utils.eLog.Default, "YYZ Export: Saving temporarily to: " + tempProjectPath);

            // Source control stays paused until OnCompressEnd, or until CompressYYZ stops early;
            // Deactivate itself does not resume it.
            SourceControl.Pause();

            // Prevent prompts for save overwrites while exporting
            ProjectInfo.Exporting = true;

            //Temp pause the watcher so saving doesn't trigger the file watcher
            m_bResumeWatcher = ProjectInfo.Current.Watcher.Enabled;
            // The earlier watcher state is kept so that Deactivate turns the watcher back on only
            // if it was on when the export began.
            if (m_bResumeWatcher)
                ProjectInfo.Current.Watcher.Enabled = false;

            // Write the active prefabs to the prefabs.txt file
            if (mListOfPrefabsUsed?.Any() == true)
            {
                // prefabs.txt sits beside the temp .yyp, so it ends up at the top level of the
                // archive.
                FileIO.WriteAllLines(FileIO.PathCombine(FileIO.FolderName(tempProjectPath), "prefabs.txt"), mListOfPrefabsUsed);
            }

            // The incremental save's own result is ignored. Its callback hooks CompressYYZ once
            // onto OnProjectSaved before issuing save_project to the temp path, so the handler is
            // already registered for the save that command performs.
            IDE.SaveProjectIncremental((bool _success, Exception _serialiseException) =>
            {
                IDE.OnProjectSaved.DoOnce(CompressYYZ);

                Command.execute("save_project", tempProjectPath, m_originalProjectPath, false);
            });
        }

        /// <summary>
        /// The chosen name becomes a folder that holds the archive: picking "Templates/Foo.yyz"
        /// exports to "Templates/Foo/Foo.yyz".
        /// </summary>
        private void SelectTemplateName()
        {
            ISaveFileDialog saveDlg = FileAPI.FileSystem.SaveFileDialog();
            string lang = Core.Utils.Language.GetString("FileFilters_TemplateExport");
            string templateDir = Core.Utils.MacroExpansion.Expand("${my_template_projects_directory}");

            saveDlg.Filters.Add(new Tuple<string, string>(lang, "*.yyz"));
            saveDlg.FileName = MacroExpansion.Expand("${project_name}");
            saveDlg.InitialDirectory = templateDir;

            // Removes an overwrite warning left from an earlier pick before a new name is asked
            // for.
            m_warningDialog?.Destroy();

            saveDlg.ShowDialog((object _a, object _b) =>
            {
                string path = (string)_a;
                string name = FileAPIPath.GetFileNameWithoutExtension(path);
                string dir = FileAPIPath.GetDirectoryName(path);
                string projDir = FileAPIPath.Combine(dir, name);

                string exportPath = FileAPIPath.Combine(projDir, name + ".yyz");

                // Creates the template folder and writes the template info into it, then starts
                // the export through IncludePrefabs and closes both dialogs; a folder that still
                // does not exist stops it with a warning.
                Action exportTemplate = () =>
                {
                    FileIO.CreateFolder(projDir);
                    if (!FileIO.CheckFolderExists(projDir))
                    {
                        MessageDialog.ShowWarning("Error_CreateNewProjectTitle", "Error_CreateNewProjectMessage");
                        return;
                    }

                    // Write the template info.
                    TemplateProjects.WriteTemplateInfo(projDir, name);

                    IncludePrefabs(exportPath);
                    m_templateDialog?.Close();
                    m_warningDialog?.Destroy();
                };

                // An archive already at the target path needs confirmation first; only a Yes
                // result runs the export, and the name is passed in for the message text.
                if (FileIO.CheckFileExists(exportPath))
                {
                    ConfirmDialog dialog = ConfirmDialog.ShowDialog("OKCancelDialog", (ConfirmDialog.eResult _result) =>
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                        {
                            exportTemplate();
                        }
                    }, "TemplateExport_OverwriteMsg", "TemplateExport_Overwrite_Title", null, true, -1, new string[] { name });

                    if (dialog != null)
                    {
                        // The dialog is stored so that later calls can destroy it, and its destroy
                        // handler clears the field so a destroyed dialog is not referenced again.
                        dialog.Button_Yes.LocalisedLabel = "TemplateExport_Overwrite";
                        m_warningDialog = dialog;
                        m_warningDialog.OnDestroyed.DoEveryTime((GUIBase _g) =>
                        {
                            m_warningDialog = null;
                        });
                    }
                }
                else
                {
                    exportTemplate();
                }
            }
            , (FileError _a, string _c, object _b) =>
            {
            });
        }

        void ExportTemplate()
        {
            m_bTemplateExport = true;
            // Any template dialog from an earlier request is destroyed before the check runs
            // again.
            if (m_templateDialog != null)
            {
                m_templateDialog.Destroy();
                m_templateDialog = null;
            }
            m_warningDialog?.Destroy();
            bool bNoTemplateInfo = false;

            GMMainOptions opts = ProjectInfo.Current.adapter<GMProjectAdapter>().GetMainOptions();
            if (opts != null)
            {
                string icon = opts.option_template_icon;
                string image = opts.option_template_image;
                // Template info counts as missing when the description is empty, or when the icon
                // or image is null or still starts with the ${base_options_dir} macro; with no
                // main options at all the check is skipped and a name is asked for directly.
                if(String.IsNullOrEmpty(opts.option_template_description) || icon == null || icon.StartsWith("${base_options_dir}") || image == null || image.StartsWith("${base_options_dir}"))
                {
                    bNoTemplateInfo = true;
                }
            }

            if (bNoTemplateInfo)
            {
                // Yes exports anyway, No opens the options editor at the template image setting,
                // and any other result does nothing here.
                ConfirmDialog dialog = ConfirmDialog.ShowDialog("YesNoBigButtonDialog", (ConfirmDialog.eResult _res) =>
                {
                    switch (_res)
                    {
                        case ConfirmDialog.eResult.Yes:
                            SelectTemplateName();
                            break;
                        case ConfirmDialog.eResult.No:
                            Command.execute("open_options_editor", null, null, null, "game.Main Options.TemplateInfo.template_image");
                            break;
                        default:
                            break;
                    }
                }, "Template_Export_Message", "Template_Export_Title");

                if (dialog != null)
                {
                    dialog.Button_Yes.LocalisedLabel = "Template_Export";
                    dialog.Button_No.LocalisedLabel = "Template_Export_EditInfo";
                    // Because KeepOpen is set, the No button gets a one-off click handler that
                    // closes the dialog itself.
                    dialog.KeepOpen = true;

                    dialog.Button_No.OnButtonClick.DoOnce(delegate ()
                    {
                        dialog.Close();
                    });

                    m_templateDialog = dialog;
                    // Whenever the dialog is destroyed the field is cleared, and if no export has
                    // started the module unloads, so dismissing the dialog or choosing to edit the
                    // info ends the run.
                    m_templateDialog.OnDestroyed.DoEveryTime((GUIBase _g) =>
                    {
                        m_templateDialog = null;
                        if(!m_bExporting)
                        {
                            Deactivate();
                        }
                    });
                }
            }
            else
            {
                SelectTemplateName();
            }
        }

        /// <summary>
        /// Runs once, from OnProjectSaved, after the save to the temp folder.
        /// </summary>
        public void CompressYYZ(bool _saveProjectSuccess, Exception _serialiseException)
        {
            //Restore the source project as loaded
            if (m_originalProjectPath != null)
            {
                // The save to the temp path switched the project's path and name, so both are
                // pointed back at the original .yyp.
                ProjectInfo.Current.SerialiserSetpathToYYP(m_originalProjectPath);
                ProjectInfo.Current.name = FileAPIPath.GetFileNameWithoutExtension(m_originalProjectPath);
            }

            if (_saveProjectSuccess)
            {
                // An empty target path stops with a warning, and source control is resumed here
                // because OnCompressEnd will not run.
                if (m_exportPath == "")
                {
                    // Error message
                    MessageDialog.ShowWarning("yyzexport_message", "yyzexport_failed");
                    SolbeTec.Core.Utils.StudioConsole.WriteLine("YYZExport - invalid file path");
                    Deactivate();
                    SourceControl.UnPause();
                    return;
                }

                // If the project file exists in the target path, delete it.
                if (FileAPI.FileSystem.FileExists(m_exportPath).wait() != FileError.FileNotFound)
                {
                    FileAPI.FileSystem.DeleteFile(m_exportPath).wait();
                }

                DoPrefabs();
                
                // DoPrefabs may hand its work to background tasks, so the analytic can be sent
                // before copying and compression finish.
                SendProjectExportedAnalytic();
            }
            else
            {
                // A failed save produces no archive; the module unloads and source control is
                // resumed.
                Deactivate();
                SourceControl.UnPause();
            }
        }

        public void DoPrefabs()
        {
            if (m_bIncludePrefabs)
            {
                // The copy runs on a background task, so UI work such as blocking input and the
                // progress bar is queued onto OnPostLayout.
                WindowManager.OnPostLayout.DoOnce(delegate ()
                {
                    IDE.BlockInput();
                    IDE.WindowManager.UpdateProgressBar("Prefabs_Copying", 0.0f, true);
                }); 

                Task.Run(delegate()
                {
                    // grab all prefabs the project needs
                    GMProject[] loadedPrefabs = ProjectInfo.Current.PrefabsTransitivelyNeeded().ToArray();
                    // Progress is handled prefabs over this total; skipped prefabs still count, so
                    // with 4 prefabs of which 1 is skipped the bar still reaches the share left by
                    // the copied ones.
                    int prefabCount = loadedPrefabs.Count();
                    int prefab = 0;
                    foreach(GMProject proj in loadedPrefabs)
                    {
                        if (proj.isModified || proj.mPrefabMetadata.IsModified || proj.mPrefabMetadata.Author != "GameMaker")
                        {
                            // output dir is based on the prefab's name
                            string altOutput = FileIO.PathCombine(new string[] { m_tempPath, "prefabs", Path.GetFileNameWithoutExtension(proj.pathToYYP) });

                            // copy everything from project dir (the folder the yyp in in) to target export dir
                            FileIO.CopyFolder(FileIO.FolderName(proj.pathToYYP), altOutput, null);

                            WindowManager.OnPostLayout.DoOnce(delegate ()
                            {
                                IDE.WindowManager.UpdateProgressBar("Prefabs_Copying", (float)((float)(prefab++) / prefabCount), true);
                            });
                        }
                        else
                        {
                            // We're skipping this project so we need to increase our count
                            prefab++;
                        }
                    }

                    // Queued after the loop, so compression starts only once every copy has
                    // finished; input is unblocked before compression blocks it again.
                    WindowManager.OnPostLayout.DoOnce(delegate ()
                    {
                        IDE.WindowManager.UpdateProgressBar("Prefabs_Copying", -1.0f, true);
                        IDE.WindowManager.CompleteProgressBar("Prefabs_Copying", false);
                        IDE.UnblockInput();

                        DoCompression();
                    });

                });
            }
            else
            {
                DoCompression();
            }
        }

        /// <summary>
        /// Sends export_type "Template" when ExportTemplate ran and "YYZ" otherwise; the parameter
        /// array alternates key and value.
        /// </summary>
        private void SendProjectExportedAnalytic()
        {
            GMProject currProject = ProjectInfo.Current;

            if (currProject != null)
            {
                string projectName = MacroExpansion.Expand("${project_name}");
                string projectType = IDE.ProjectTypeName(currProject.defaultScriptType);
                string exportType = m_bTemplateExport ? "Template" : "YYZ";

                string[] analyticParams = new string[] { "project_type", projectType, "project_name", projectName, "export_type", exportType };
                IDE.Analytics_Send("export_project", analyticParams);
            }
        }

        /// <summary>
        /// The progress bar and input block start on the calling thread, then a task zips the temp
        /// folder into the target archive.
        /// </summary>
        void DoCompression()
        {
            OnCompressBegin();
            Task task = new Task(delegate ()
            {
                try
                {
                    Log.WriteLine(Core.Utils.eLog.Default, "YYZ Export: Compressing " + m_tempPath + " to " + m_exportPath);

                    string error = "";
                    // On failure the warning is queued onto OnPostInput for the UI; on success the
                    // folder holding the archive is opened.
                    if (!ZipUtil.CompressDirectoryToZip(m_exportPath, m_tempPath, OnProgress, ref error))
                    {
                        // Show an error
                        WindowManager.OnPostInput.DoOnce(delegate ()
                        {
                            MessageDialog.ShowWarning("yyzexport_message", "yyzexport_failed");
                            SolbeTec.Core.Utils.StudioConsole.WriteLine(error);
                        });
                    }
                    else
                    {
                        FileSystem.OpenLocation(FileAPIPath.GetDirectoryName(m_exportPath));
                    }
                }
                catch (Exception _ex)
                {
                    // An exception is only logged; no dialog is shown for it.
                    Log.WriteLine(Core.Utils.eLog.Default, "YYZ Export: Compression failed " + _ex.ToString());
                }

                // Reached after success, failure or a caught exception, so input, source control
                // and the module are released in each case.
                OnCompressEnd();
            });

            task.Start();
        }
        
        public void OnCompressBegin()
        {
            IDE.BlockInput();
            IDE.WindowManager.UpdateProgressBar("Archiving", 0.0f, true);
        }

        /// <summary>
        /// Called by the zip routine from the task thread; each value is handed to the UI through
        /// OnPreProcess.
        /// </summary>
        public void OnProgress(float _progress)
        {
            WindowManager.OnPreProcess.DoOnce(delegate (TimeSpan _dt)
            {
                IDE.WindowManager.UpdateProgressBar("Archiving", _progress, true);
            });
        }

        public void OnCompressEnd()
        {
            // Setting progress to -1 and then completing the bar closes it before input is
            // unblocked and the module unloads.
            WindowManager.OnPreProcess.DoOnce(delegate (TimeSpan _dt)
            {
                IDE.WindowManager.UpdateProgressBar("Archiving", -1.0f, true);
                IDE.WindowManager.CompleteProgressBar("Archiving", false);
                IDE.UnblockInput();
                Deactivate();
                SourceControl.UnPause();
            });
        }

        private bool m_bResumeWatcher;

        /// <summary>
        /// Clears both exporting flags, turns the watcher back on if ExportYYZ turned it off,
        /// destroys any open dialogs and asks the plugin manager to unload this instance.
        /// </summary>
        private void Deactivate()
        {
            m_bExporting = false;
            // Reset Exporting flag, as we're done.
            ProjectInfo.Exporting = false;

            if (m_bResumeWatcher)
                ProjectInfo.Current.Watcher.Enabled = true;

            m_templateDialog?.Destroy();
            m_warningDialog?.Destroy();

            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~YYZExporterModule()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only records disposal; repeated calls, or the finaliser after Dispose, return early.
        /// </summary>
        private void Dispose(bool _alsoManaged)
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
        }

        private ModulePackage ide;
        private bool m_disposed;

#endregion
    }
}
