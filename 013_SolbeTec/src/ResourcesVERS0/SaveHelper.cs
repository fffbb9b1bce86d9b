using System;

namespace SolbeTec.Resources
{
    /// <summary>
    /// How the code of the project's documents is written when the project is saved: the code editor sets the
    /// callbacks (it writes the documents it has open and changed).
    /// </summary>
    public static class SaveHelper
    {
        /// <summary>(file, delete it when empty, write even if unchanged): true when it was written.</summary>
        public static Func<string, bool, bool, bool> SaveCodeCallback { get; set; }

        /// <summary>(file, delete it when empty): true when it was written.</summary>
        public static Func<string, bool, bool> SaveDnDCallback { get; set; }

        public static bool SaveCodeFile(string _filename, bool _deleteIfEmpty = false, bool _forceSave = false)
        {
            return SaveCodeCallback?.Invoke(_filename, _deleteIfEmpty, _forceSave) ?? false;
        }

        /// <summary>Writes the code of every document of the project's resources that the editor changed.</summary>
        public static void SaveCodeFiles(GMProject _project)
        {
            if (_project == null || SaveCodeCallback == null)
                return;
            foreach (var weight in _project.resources)
            {
                if (weight.id is not IProvideText text)
                    continue;
                foreach (var link in text.DocumentLinks ?? Array.Empty<DocumentLink>())
                {
                    if (link?.Path == null)
                        continue;
                    var path = System.IO.Path.IsPathRooted(link.Path) ? link.Path : System.IO.Path.Combine(_project.pathToResourceFolder ?? string.Empty, link.Path);
                    if (link.IsDocumentVisualized)
                        SaveDnDCallback?.Invoke(path, false);
                    else
                        SaveCodeCallback(path, false, false);
                }
            }
        }
    }
}
