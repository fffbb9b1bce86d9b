using System;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Checks of a path a project is to be created or saved at (used by
    /// the new-project and save-as flows).
    /// </summary>
    public static class ProjectPathHelper
    {
        /// <summary>The characters of the project's name (the file name without extension) that a file name can't hold; empty when none.</summary>
        public static string ValidateProjectName(string _path)
        {
            string name = Path.GetFileNameWithoutExtension(_path) ?? string.Empty;
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' });
            return new string(name.Where(_c => invalid.Contains(_c)).Distinct().ToArray());
        }

        /// <summary>
        /// Runs _onAccept when the project can go at the path; a path inside the folder of another project asks the
        /// user first (yes: _onAccept, otherwise _onReject).
        /// </summary>
        public static void CheckProjectSaveLocation(string _projectPath, Action _onAccept, Action _onReject)
        {
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(_projectPath)));
            for (var dir = folder; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
            {
                if (Directory.Exists(dir) && Directory.EnumerateFiles(dir, "*.yyp").Any())
                {
                    var dialog = ConfirmDialog.ShowDialog("YesNoDialog", _result =>
                    {
                        if (_result == ConfirmDialog.eResult.Yes)
                            _onAccept?.Invoke();
                        else
                            _onReject?.Invoke();
                    }, "SaveProject_InsideProjectFolder", "Dialog_Confirm", null, true, -1, new[] { dir });
                    return;
                }
            }
            _onAccept?.Invoke();
        }
    }
}
