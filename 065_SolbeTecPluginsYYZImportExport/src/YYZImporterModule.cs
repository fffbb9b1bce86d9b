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
    /// YYZExporterModule): it extracts the archive into a temp folder, copies the project found there to the
    /// destination as the new project (ProjectManager.OpenNewProjectFromPackage, with the bundled prefab libraries)
    /// and opens it, runs the caller's final actions and then deactivates itself.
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
            m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", rand.Next().ToString())));
            while (FileSystem.DirectoryExists(m_tempPath).wait() != FileError.DirectoryNotFound)
            {
                m_tempPath = FileSystem.PlatformSafePath(MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", rand.Next().ToString())));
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

            // The project is copied to the destination folder (with the prefab libraries the exporter bundled in its
            // prefabs folder, beside the new project where its links look for them), renamed, and opened there.
            ProjectManager.OpenNewProjectFromPackage(tempProjectPath, m_destinationPath, OnProjectOpened, m_bSendOpenAnalytic);
        }

        private void OnProgress(float _progress)
        {
            IDE.WindowManager.UpdateProgressBar("Extracting", _progress, true);
        }

        private void OnProjectOpened(GMProject _project)
        {
            if (_project != null)
            {
                StudioConsole.WriteLine("YYZ Import: " + m_importPath + " imported as " + m_destinationPath);
                m_onComplete?.Invoke();
                IDE.SaveProjectIncremental(null);
            }
            else
            {
                MessageDialog.ShowWarning("yyzimport_message", "yyzimport_failed");
            }
            Finish(_project != null);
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
