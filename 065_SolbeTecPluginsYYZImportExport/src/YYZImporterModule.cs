using System;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using CorePlugins.Attributes;
using Core.CoreOS.FileAPI;
using SolbeTec.FileAPI;

namespace SolbeTec.Plugins.YYZImportExport
{
    /// <summary>
    /// One module instance drives one import (no file declares the class; written from its callers, the mirror of
    /// YYZExporterModule): it extracts the archive into a temp folder, opens the project found there and saves it
    /// as the new project at the destination (bringing the bundled prefab libraries beside it), runs the caller's
    /// final actions and then deactivates itself.
    /// Params: the .yyz path, the destination .yyp, whether the open counts as the user opening a project, and an
    /// Action to run on the new project.
    /// </summary>
    [Module("YYZ Importer", "Does all YYZ importing")]
    internal class YYZImporterModule : IProvideIDE, IDisposable, IShortcutContext
    {
#region Properties

        public ModulePackage Package
        {
            get
            {
                return ide;
            }
        }

        public string m_importPath = "";
        public string m_tempPath = "";
        private string m_destinationPath = "";
        private bool m_bSendOpenAnalytic;
        private Action m_onComplete;

#endregion

#region Implementation

        public void Initialise(ModulePackage _ide)
        {
            ide = _ide;
            object[] args = _ide.Params ?? Array.Empty<object>();
            if (args.Length < 2 || !(args[0] is string) || !(args[1] is string))
            {
                Log.WriteLine(eLog.Default, "YYZ Import: No archive or destination given");
                Deactivate();
                return;
            }

            m_importPath = MacroExpansion.Expand((string)args[0]);
            m_destinationPath = MacroExpansion.Expand((string)args[1]);
            m_bSendOpenAnalytic = args.Length > 2 && args[2] is bool send && send;
            m_onComplete = args.Length > 3 ? args[3] as Action : null;

            ImportYYZ();
        }

        private void ImportYYZ()
        {
            Random rand = new Random();

            // As the exporter does: a temp folder that does not exist yet.
            m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(RalvoVel.Combine("${temp_directory}", rand.Next().ToString())));
            while (FileSystem.DirectoryExists(m_tempPath).wait() != FileError.DirectoryNotFound)
            {
                m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(RalvoVel.Combine("${temp_directory}", rand.Next().ToString())));
            }
            FileSystem.CreateDirectory(m_tempPath).wait();

            Log.WriteLine(eLog.Default, "YYZ Import: Extracting " + m_importPath + " to " + m_tempPath);
            IDE.BlockInput();
            IDE.WindowManager.UpdateProgressBar("Extracting", 0.0f, true);
            string error = "";
            bool extracted = ZipUtil.ExtractZipArchive(m_importPath, m_tempPath, ref error, OnProgress);
            IDE.WindowManager.CompleteProgressBar("Extracting", false);
            IDE.UnblockInput();

            string tempProjectPath = extracted ? Directory.GetFiles(m_tempPath, "*.yyp", SearchOption.TopDirectoryOnly).FirstOrDefault() : null;
            if (tempProjectPath == null)
            {
                MessageDialog.ShowWarning("yyzimport_message", "yyzimport_failed");
                StudioConsole.WriteLine("YYZImport - " + (extracted ? "no project in " + m_importPath : error));
                Finish(false);
                return;
            }

            if (!IDE.OpenProject(tempProjectPath, m_bSendOpenAnalytic ? "open_project" : null))
            {
                Finish(false);
                return;
            }

            // The exporter bundles the prefab libraries the project needs in its prefabs folder: they go beside the new
            // project, where its links look for them.
            string prefabs = RalvoVel.Combine(m_tempPath, "prefabs");
            if (FileIO.CheckFolderExists(prefabs))
            {
                FileIO.CopyFolder(prefabs, RalvoVel.Combine(RalvoVel.GetDirectoryName(m_destinationPath), "prefabs"), null);
            }

            IDE.OnProjectSaved.DoOnce(OnProjectSaved);
            // Saves the project as the new one at the destination, where it stays open.
            Command.execute("save_project", m_destinationPath, tempProjectPath, true);
        }

        private void OnProgress(float _progress)
        {
            IDE.WindowManager.UpdateProgressBar("Extracting", _progress, true);
        }

        private void OnProjectSaved(bool _success, Exception _serialiseException)
        {
            if (_success)
            {
                StudioConsole.WriteLine("YYZ Import: " + m_importPath + " imported as " + m_destinationPath);
                m_onComplete?.Invoke();
                IDE.SaveProjectIncremental(null);
            }
            else
            {
                MessageDialog.ShowWarning("yyzimport_message", "yyzimport_failed");
            }
            Finish(_success);
        }

        private void Finish(bool _success)
        {
            if (!string.IsNullOrEmpty(m_tempPath))
            {
                FileSystem.DeleteDirectory(m_tempPath);
            }
            if (!_success && ProjectInfo.Current == null)
            {
                Command.execute("show_start_page");
            }
            Deactivate();
        }

        private void Deactivate()
        {
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~YYZImporterModule()
        {
            Dispose(false);
        }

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
