/*
 * Opens the sprite or sound passed as the module's first parameter in an outside program chosen
 * from machine preferences. Initialise picks the preference key for the asset kind and expands the
 * asset's file path through MacroExpansion. It then launches the configured editor as a process,
 * falls back to the operating system's file association, or shows a warning. Spine sprites take an
 * extra step: SetupSpineProject builds arguments for a setup run of the editor that creates a
 * project in the temp directory, and the editor then opens that project instead of the sprite's
 * own file. When deactivate is still true at the end of Initialise, the module asks the resource
 * editor manager to deactivate it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using static SolbeTec.IDE;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;

namespace SolbeTec.Plugins.ExternalEditors
{
    /// <summary>
    /// Provides functionality to run the selected resource in an external editor, from the assigned preferences in Prefs > General Settings > Paths > External Editors
    /// </summary>
    [CorePlugins.Attributes.Module("External editor controller", "Handles spawning of external editors for sprites and sounds")]
    public partial class ExternalEditorModule : IProvideIDE, IDisposable, IShortcutContext
    {
        public ModulePackage Package { get; private set; }

        #region Disposable Stuff

        /// <summary>
        /// Only read and set by Dispose(bool); the module holds nothing else to release.
        /// </summary>
        private bool disposed = false;

        #endregion

        public void Initialise(ModulePackage _ide)
        {
            Package = _ide;

            // Cleared only in the catch blocks around an editor launch; while it stays true, the
            // module deactivates itself at the end of Initialise.
            bool deactivate = true;

            // Only Params[0] is inspected; with null Params the method goes straight to
            // deactivation.
            if (_ide.Params != null)
            {
                GMSprite spr = _ide.Params[0] as GMSprite;
                if (spr != null)
                {
                    string editor = null;

                    // Each sprite type reads its own preference key; any other type leaves editor
                    // null, which ends in the no-editor warning.
                    if (spr.type == eGMSpriteType.SWF)
                    {
                        editor = PreferencesManager.Get<string>("machine.General Settings.Paths.External Editors.SWF_Editor");
                    }
                    else if (spr.type == eGMSpriteType.Vector)
                    {
                        editor = PreferencesManager.Get<string>("machine.General Settings.Paths.External Editors.SVG_Editor");
                    }
                    else if (spr.type == eGMSpriteType.Spine)
                    {
                        editor = PreferencesManager.Get<string>("machine.General Settings.Paths.External Editors.Spine_Editor");
                    }
                    else if (spr.type == eGMSpriteType.Bitmap)
                    {
                        editor = PreferencesManager.Get<string>("machine.General Settings.Paths.External Editors.Bitmap_Editor");
                    }

                    // Bitmap and any other type map to Undefined; for example Spine maps to Json,
                    // so the path is the skeleton file that SetupSpineProject later swaps for a
                    // project path.
                    eSpriteAssociatedFile associated_file =
                        spr.type == eGMSpriteType.SWF ? eSpriteAssociatedFile.SWF :
                        spr.type == eGMSpriteType.Spine ? eSpriteAssociatedFile.Json :
                        spr.type == eGMSpriteType.Vector ? eSpriteAssociatedFile.Svg : eSpriteAssociatedFile.Undefined;

                    // Uses the first frame and the first returned path; First throws if the
                    // adapter returns no paths.
                    string spritefile = MacroExpansion.Expand(spr.frames[0].adapter<GMSpriteFrameAdapter>().GetAssociatedFilePath(associated_file).First());

                    // A configured editor is used only if its path names an existing file;
                    // otherwise Bitmap sprites fall back to the shell association and the other
                    // types get the warning.
                    if (!string.IsNullOrEmpty(editor) && File.Exists(editor))
                    {
                        string spineArgs = "";

                        if (spr.type == eGMSpriteType.Spine)
                        {
                            // Matches on the executable's file name, so a name such as
                            // "SpineTrial.exe" triggers this; the return skips the deactivation
                            // step at the end of Initialise.
                            if (Path.GetFileName(editor).Contains("SpineTrial"))
                            {
                                // Spine trial version doesn't support CLI import of atlases and images, so warn the user
                                ShowSpineTrialWarning();
                                return;
                            }

                            ShowSpineImportWarning();
                            // Passed by ref, so spritefile now holds the .spine project path and
                            // the editor process is given that project.
                            spineArgs = SetupSpineProject(ref spritefile);
                        }
                        else if (spr.type == eGMSpriteType.Bitmap)
                        {
                            ShowBitmapWarning();
                        }

                        // The launch runs on a thread-pool task, so Initialise returns without
                        // waiting for either process.
                        Task.Run(async () =>
                        {
                            // Non-Spine sprites keep this default instance, which is never run.
                            CmdProcess setupProcess = new CmdProcess();
                            CmdProcess editorProc = new CmdProcess(editor, "\"" + spritefile + "\"");

                            if (spr.type == eGMSpriteType.Spine)
                            {
                                setupProcess = new CmdProcess(editor, spineArgs);

                                // Progress bar calls are queued with OnPostLayout.DoOnce instead
                                // of being made directly from the background task.
                                setupProcess.OnCompletion.DoOnce(_exitCode =>
                                {
                                    SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() => { SolbeTec.IDE.WindowManager.CompleteProgressBar("ExternalEditor", false); });
                                });

                                // The bar sits at the halfway mark while the setup run works; the
                                // completion handler above closes it.
                                SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
                                {
                                    SolbeTec.IDE.WindowManager.UpdateProgressBar("ExternalEditor", 0.5f, true);
                                });
                            }

                            try
                            {
                                if (spr.type == eGMSpriteType.Spine)
                                {
                                    // Awaited so the project file exists before the editor opens
                                    // it; both processes use the editor's folder as working
                                    // directory.
                                    await setupProcess.RunAsync(false, FileAPIPath.GetDirectoryName(editor));
                                }

                                // Started without being awaited, so the task ends once the launch
                                // has begun.
                                editorProc.RunAsync(false, FileAPIPath.GetDirectoryName(editor));
                            }
                            catch (Exception e)
                            {
                                deactivate = false;
                                ShowError(editor);
                                NorraVio.PrintException("Failed to run external editor " + editor, e);
                                // Closes the progress bar in case the Spine setup step had opened
                                // it.
                                SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() => { SolbeTec.IDE.WindowManager.CompleteProgressBar("ExternalEditor", false); });
                            }

                        });
                    }
                    else if (spr.type == eGMSpriteType.Bitmap)
                    {
                        OpenInAssociatedApplication(spritefile);
                    }
                    else
                    {
                        // No editor has been configured in preferences, show a warning that directs the user to them
                        ShowNoEditorWarning(spr.type.ToString());
                    }
                }

                // Checked on the same parameter even after the sprite branch has run.
                GMSound snd = _ide.Params[0] as GMSound;
                if (snd != null)
                {
                    string editor = null;

                    editor = PreferencesManager.Get<string>("machine.General Settings.Paths.External Editors.Sound_Editor");

                    string fullsoundfilepath = MacroExpansion.Expand(snd.adapter<GMSoundAdapter>().GetSoundPath());

                    // If the sound file is missing, nothing is launched and no message is shown
                    // before deactivation.
                    if (FileIO.CheckFileExists(fullsoundfilepath))
                    {
                        if (!string.IsNullOrEmpty(editor) && File.Exists(editor))
                        {
                            CmdProcess editorProc = new CmdProcess(editor, "\"" + fullsoundfilepath + "\"");

                            try
                            {
                                editorProc.RunAsync(false, FileAPIPath.GetDirectoryName(editor));
                            }
                            catch (Exception e)
                            {
                                deactivate = false;
                                ShowError(editor);
                                NorraVio.PrintException("Failed to run external editor " + editor, e);
                            }
                        }
                        else
                        {
                            OpenInAssociatedApplication(fullsoundfilepath);
                        }
                    }
                }
            }

            if (deactivate)
            {
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
            }
        }

        /// <summary>
        /// Builds the setup command line, which always starts with "-v ". For example, with sprite
        /// file /p/hero/hero.json and temp dir T, the project is T/hero/hero.spine, the atlas is
        /// /p/hero/hero.atlas, the images go to T/hero/Images, and -r gets "hero".
        /// </summary>
        private string SetupSpineProject(ref string _spritefile)
        {
            string spineArgs = "-v ";

            string spritefile = _spritefile;
            string directory = FileAPIPath.GetDirectoryName(spritefile);
            string filename = FileAPIPath.GetFileNameWithoutExtension(spritefile);


            // Spine uses a .spine project file rather than a bunch of separate files, so we need to create that with a CLI call if it doesn't already exist
            string tempdir = MacroExpansion.Expand("${temp_directory}");
            string projectfile = FileAPIPath.Combine(tempdir, filename, filename + ".spine");

            string atlasFileName = FileAPIPath.Combine(directory, filename + ".atlas");
            string imagesDir = FileAPIPath.Combine(tempdir, filename, "Images");

            // The atlas step is added only when an atlas sits beside the sprite and the images
            // folder doesn't exist yet, so later opens don't unpack again.
            if (File.Exists(atlasFileName) && !Directory.Exists(imagesDir))
            {
                spineArgs += "-i " + "\"" + directory + "\"" + " " + "-o " + "\"" + imagesDir + "\"" + " -c " + "\"" + atlasFileName + "\"";
            }

            // When both the images and the project already exist, the arguments stay "-v " and the
            // setup run still happens.
            if (!File.Exists(projectfile))
            {
                spineArgs += " -i " + "\"" + spritefile + "\"" + " -o " + "\"" + projectfile + "\"" + " -r " + "\"" + FileAPIPath.GetFileName(directory) + "\"";
            }

            _spritefile = projectfile;

            return spineArgs;
        }

        private void ShowBitmapWarning()
        {
            MessageDialog.ShowWarning("Dialog_Warning", "ExternalEditor_Bitmap_Warning", null, true, "machine.General Settings.Paths.External Editors.Bitmap_Editor_Warning");
        }

        private void ShowSpineImportWarning()
        {
            MessageDialog.ShowWarning("Dialog_Warning", "ExternalEditor_SpineImport_Warning", null, true, "machine.General Settings.Paths.External Editors.Spine_Import_Warning");
        }

        private void ShowNoEditorWarning(string sprite_type)
        {
            // The sprite type name is the message's only substitution argument; afterwards the
            // preferences tree is opened at the External Editors node.
            MessageDialog.ShowWarning("Dialog_Warning", "ExternalEditor_NoEditor_Warning", new string[] { sprite_type }, true, null);
            Command.execute("open_prefs_tree", "machine.General Settings.Paths.External Editors");
        }

        private void ShowSpineTrialWarning()
        {
            MessageDialog.ShowWarning("Dialog_Warning", "ExternalEditor_SpineTrial_Warning");
        }

        /// <summary>
        /// With UseShellExecute the file itself is started, so the operating system picks the
        /// program associated with it. A failure is logged, and the error dialog is queued for
        /// after layout.
        /// </summary>
        public static void OpenInAssociatedApplication(string _file)
        {
            ProcessStartInfo runInfo = new ProcessStartInfo(_file);
            runInfo.UseShellExecute = true;
            try
            {
                Process.Start(runInfo);
            }
            catch (Exception e)
            {
                NorraVio.PrintException("Failed to open associated application for file: " + _file, e);
                SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
                {
                    MessageDialog.ShowWarning("Dialog_Error", "ExternalEditor_AssociatedAppError");
                });
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; calling it again does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose() was never called, since Dispose() suppresses finalization.
        /// </summary>
        ~ExternalEditorModule()
        {
            Dispose(false);
        }
    }
}
