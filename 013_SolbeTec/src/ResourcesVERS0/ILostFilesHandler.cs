namespace SolbeTec.Resources
{
    /// <summary>
    /// Hooks for missing project files: close with an error box, or handle a data file error.
    /// </summary>
    public interface ILostFilesHandler
    {
        void CloseProjectWithErrorMessageBox();
        void OnDataFileError(string projectPath, System.Action projectExistsCallback);
    }
}
