using System.IO;

namespace WeldeNix.CodeLib
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Brings the destination folder up to date with the source: each file of the source (and its
        /// subfolders) that the destination lacks, or holds with an older last-write time, is copied
        /// over with its time. Times within two seconds count as equal, since file systems keep
        /// them at different precisions (FAT to two seconds). Files only in the destination stay.
        /// </summary>
        public static void SynchronizeTwoFolders(string folderA, string folderB, TextBoxLogger logger)
        {
            string src = Path.GetFullPath(ProjectFile.LocalPath(folderA)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string dest = ProjectFile.LocalPath(folderB);
            int copied = 0;
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string rel = file.Substring(src.Length);
                string target = Path.Combine(dest, rel);
                bool exists = File.Exists(target);
                if (exists && File.GetLastWriteTimeUtc(file) <= File.GetLastWriteTimeUtc(target).AddSeconds(2)) continue;

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
                logger.WriteLine((exists ? "updated: " : "new: ") + rel);
                copied++;
            }
            logger.WriteLine(copied + " file(s) copied from " + folderA + " to " + folderB);
        }
    }
}
