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

        /// <summary>The code files the editor has open (the code editor sets it).</summary>
        public static Func<System.Collections.Generic.IEnumerable<string>> OpenCodeFiles { get; set; }

        public static bool SaveDnDFile(string _filename, bool _deleteIfEmpty = false)
        {
            return SaveDnDCallback?.Invoke(_filename, _deleteIfEmpty) ?? false;
        }

        /// <summary>
        /// Writes the code files the editor has open and changed (the project save does, before the project): a file a
        /// visual editor has open as the code its blocks make.
        /// </summary>
        public static void SaveCodeFiles()
        {
            foreach (var file in System.Linq.Enumerable.ToList(OpenCodeFiles?.Invoke() ?? Array.Empty<string>()))
            {
                if (SolbeTec.DnD.DnDManager.FindModule(file) != null || SolbeTec.DnD.DnDManager.FindModule(SolbeTec.Core.Utils.MacroExpansion.Expand(file)) != null)
                    SaveDnDFile(file);
                else
                    SaveCodeFile(file);
            }
        }
    }
}
