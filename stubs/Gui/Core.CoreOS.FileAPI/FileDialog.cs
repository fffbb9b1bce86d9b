// Stands in for the OS layer's file dialog, headless: ShowDialog opens it as a window of the window
// manager until the user answers it with a path (Choose) or cancels it (Close).
using SolbeTec.GUI;

namespace Core.CoreOS.FileAPI
{
    public class FileDialog : Window, IOpenFileDialog, ISaveFileDialog
    {
        public bool MultiSelect { get; set; }
        public bool SelectFolder { get; set; }

        public List<Tuple<string, string>> Filters { get; set; } = new List<Tuple<string, string>>();
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
        public Func<string> FindInitialDirectoryStrategy { get; set; }
        public bool Save { get; }
        public string MessageString { get; set; }

        private FileOpCompleteCallback m_oncomplete;
        private FileOpErrorCallback m_onerror;

        public FileDialog(bool _save)
        {
            Save = _save;
            LayoutID = new LayoutID(_save ? "SaveFileDialog" : "OpenFileDialog");
        }

        public override string DisplayText =>
            $"{(Save ? "save" : "open")} {string.Join(" ", Filters.Select(f => f.Item2))} in {InitialDirectory ?? FindInitialDirectoryStrategy?.Invoke()}" +
            (string.IsNullOrEmpty(FileName) ? "" : $" name {FileName}");

        public void ShowDialog(FileOpCompleteCallback _oncomplete, FileOpErrorCallback _onerror)
        {
            m_oncomplete = _oncomplete;
            m_onerror = _onerror;
            Destroyed = false;
            WindowManager.Instance.AddWindow(this);
            WindowManager.Instance.SetFocus(this);
        }

        /// <summary>The user picks a path: the dialog closes and hands it on (in a list when MultiSelect or SelectFolder) with the index of the filter it matches.</summary>
        public void Choose(string _path)
        {
            WindowManager.Instance.RemoveWindow(this);
            m_oncomplete?.Invoke(MultiSelect || SelectFolder ? new List<string> { _path } : _path, MatchingFilter(Path.GetFileName(_path)));
        }

        /// <summary>The user cancels the dialog.</summary>
        public override void Close()
        {
            WindowManager.Instance.RemoveWindow(this);
            m_onerror?.Invoke(FileError.Cancelled, "Cancelled", null);
        }

        private int MatchingFilter(string _name)
        {
            int any = -1;
            for (int i = 0; i < Filters.Count; i++)
            {
                foreach (var pattern in Filters[i].Item2.Split(';'))
                {
                    if (pattern == "*.*" || pattern == "*")
                    {
                        if (any < 0) any = i;
                    }
                    else if (_name.EndsWith(pattern.TrimStart('*'), StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return any;
        }
    }
}
