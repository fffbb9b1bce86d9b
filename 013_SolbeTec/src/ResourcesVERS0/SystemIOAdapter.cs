/*
 * Concrete ISystemIO over System.IO, used by the shared finder in CaseInsensitiveDecoration.
 */
using System.IO;
using System.Linq;

namespace SolbeTec.Resources
{

    public sealed class SystemIOAdapter : ISystemIO
    {
        public bool EntryExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Returns bare entry names rather than full paths, with directories listed before files.
        /// </summary>
        public string[] GetEntriesNames(string path)
        {
            string[] directories = Directory.GetDirectories(path);
            string[] files = Directory.GetFiles(path);

            return directories.Concat(files)
                .Select(entryName => Path.GetFileName(entryName))
                .ToArray();
        }
    }

}
