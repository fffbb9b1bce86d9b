using System;
using System.Collections.Generic;
using System.IO;

namespace WeldeNix.CodeLib
{
    /// <summary>A solution file (.sln) and the projects it lists.</summary>
    public class Solution
    {
        private string fileName;

        /// <summary>The project files of the solution, relative to its folder, as the solution names them.</summary>
        public List<string> ProjectsFiles = new List<string>();

        public static Solution Load(string fileName)
        {
            Solution sln = new Solution();
            sln.fileName = ProjectFile.LocalPath(fileName);
            // Project("{type}") = "Name", "Folder\Name.csproj", "{guid}"
            foreach (string line in File.ReadAllLines(sln.fileName))
            {
                if (!line.StartsWith("Project(")) continue;
                string[] parts = line.Split('"');
                if (parts.Length > 5 && parts[5].EndsWith("proj", StringComparison.OrdinalIgnoreCase))
                    sln.ProjectsFiles.Add(parts[5]);
            }
            return sln;
        }

        /// <summary>
        /// The solution file and the files of each of its projects, relative to the solution's
        /// folder, separated by '\'.
        /// </summary>
        public List<string> GetFileList()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            List<string> list = new List<string>();
            list.Add(Path.GetFileName(fileName));
            foreach (string projFile in ProjectsFiles)
            {
                string dir = Path.GetDirectoryName(projFile.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar));
                string prefix = dir == "" ? "" : dir.Replace(Path.DirectorySeparatorChar, '\\') + "\\";
                foreach (string f in Project.Load(Path.Combine(folder, projFile)).GetFileList())
                {
                    if (!list.Contains(prefix + f)) list.Add(prefix + f);
                }
            }
            return list;
        }
    }
}
