// Stands in for the OS layer's file dialogs (Core.CoreOS.FileAPI.IOpenFileDialog, ISaveFileDialog).
namespace Core.CoreOS.FileAPI
{
    public interface IFileDialog
    {
        /// <summary>(description, patterns such as "*.yyp" or "*.project.gmx;*.yyz")</summary>
        List<Tuple<string, string>> Filters { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; set; }
        /// <summary>Where the dialog starts when no InitialDirectory is set.</summary>
        Func<string> FindInitialDirectoryStrategy { get; set; }

        /// <summary>
        /// Shows the dialog; the chosen path goes to _oncomplete (with the index of the filter it matches as user
        /// data), a cancel to _onerror.
        /// </summary>
        void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror);

        void ShowDialog(FileOpCompleteCallback _oncomplete) => ShowDialog(_oncomplete, null);
    }

    public interface IOpenFileDialog : IFileDialog
    {
        /// <summary>Picks a folder instead of a file.</summary>
        bool SelectFolder { get; set; }
        /// <summary>Whether several files may be chosen.</summary>
        bool MultiSelect { get; set; }
        string Title { get; set; }
    }

    public interface ISaveFileDialog : IFileDialog
    {
        /// <summary>The text the dialog shows the user.</summary>
        string MessageString { get; set; }
    }
}
