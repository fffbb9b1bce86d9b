using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WeldeNix.CodeLib
{
    /// <summary>The jobs on project and solution files: list, back up, count and build.</summary>
    public static class ProjectFile
    {
        private static readonly string[] CodeExtensions = { ".cs", ".vb", ".c", ".cpp", ".h" };

        /// <summary>The names (without extension) of the project files in the folder.</summary>
        public static List<string> LoadProjectList(string folder)
        {
            return ListFiles(folder, "*.csproj");
        }

        /// <summary>The names (without extension) of the solution files in the folder.</summary>
        public static List<string> LoadSolutionList(string folder)
        {
            return ListFiles(folder, "*.sln");
        }

        private static List<string> ListFiles(string folder, string pattern)
        {
            List<string> list = new List<string>();
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                list.Add(Path.GetFileNameWithoutExtension(file));
            }
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list;
        }

        /// <summary>The code files below the folder, relative to it, separated by '\'.</summary>
        public static List<string> GetCodeFiles(string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            List<string> list = new List<string>();
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                if (IsCodeFile(file))
                    list.Add(file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '\\'));
            }
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list;
        }

        private static bool IsCodeFile(string file)
        {
            return Array.IndexOf(CodeExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        }

        /// <summary>The path with '\' turned into this system's separator.</summary>
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Lines and characters (line breaks not counted) of each code file among the files.</summary>
        public static List<FileItem> CountCodeFiles(string folder, IEnumerable<string> files)
        {
            List<FileItem> list = new List<FileItem>();
            foreach (string f in files)
            {
                string path = LocalPath(Path.Combine(folder, f));
                if (!IsCodeFile(f) || !File.Exists(path)) continue;

                FileItem item = new FileItem();
                item.FileName = f;
                foreach (string line in File.ReadAllLines(path))
                {
                    item.Lines++;
                    item.Chars += line.Length;
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>Full backup: every file of the list into a new zip file.</summary>
        public static void Backup(string backupFile, string srcFolder, List<string> files)
        {
            Backup(backupFile, srcFolder, files, DateTime.MinValue);
        }

        /// <summary>
        /// Differential backup: the files of the list last written on or after the base date into a
        /// new zip file, under their paths relative to the source folder.
        /// </summary>
        public static void Backup(string backupFile, string srcFolder, List<string> files, DateTime baseDate)
        {
            backupFile = LocalPath(backupFile);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(backupFile)));
            using (ZipArchive zip = ZipFile.Open(backupFile, ZipArchiveMode.Create))
            {
                foreach (string f in files)
                {
                    string path = LocalPath(Path.Combine(srcFolder, f));
                    if (File.Exists(path) && File.GetLastWriteTime(path) >= baseDate)
                        zip.CreateEntryFromFile(path, f.Replace('\\', '/'));
                }
            }
        }

        /// <summary>
        /// Builds the project with the MSBuild of the framework folder (MSBuild.exe, or Mono's
        /// xbuild.exe) and tells how it went: "succeeded", or "failed" with the error lines.
        /// </summary>
        public static string BuildProject(string framework, string projectFile)
        {
            string tool = null;
            foreach (string name in new string[] { "MSBuild.exe", "msbuild.exe", "xbuild.exe" })
            {
                string path = Path.Combine(LocalPath(framework), name);
                if (File.Exists(path))
                {
                    tool = path;
                    break;
                }
            }
            if (tool == null) return "failed: no MSBuild.exe in " + framework;

            ProcessStartInfo psi = new ProcessStartInfo(tool, "/nologo \"" + LocalPath(projectFile) + "\"");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(LocalPath(projectFile)));
            using (Process p = Process.Start(psi))
            {
                StringBuilder errors = new StringBuilder();
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    if (line.Contains(": error ") && errors.ToString().IndexOf(line.Trim()) < 0)
                        errors.Append("\r\n  ").Append(line.Trim());
                }
                p.WaitForExit();
                return p.ExitCode == 0 ? "succeeded" : "failed" + errors;
            }
        }
    }
}
