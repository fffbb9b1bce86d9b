using System;
using System.IO;

namespace SolbeTec.Resources
{
    /// <summary>
    /// The IDE's handler of project files gone missing (an ILostFilesHandler, called by the file
    /// watchers): while the project's folder is there its files are read again; else the project is closed with a
    /// message.
    /// </summary>
    public class LostFilesHandler : ILostFilesHandler
    {
        public void CloseProjectWithErrorMessageBox()
        {
            string path = ProjectInfo.Current?.pathToYYP ?? string.Empty;
            IDE.CloseProjectImmediate();
            MessageDialog.ShowWarning("Dialog_Error", "ProjectFiles_Lost", path);
        }

        public void OnDataFileError(string projectPath, Action projectExistsCallback)
        {
            if (Directory.Exists(projectPath))
                projectExistsCallback?.Invoke();
            else
                CloseProjectWithErrorMessageBox();
        }
    }
}
