using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WeldeNix.CodeLib
{
    /// <summary>A project file (.csproj) and the files it holds.</summary>
    public class Project
    {
        // Item types whose Include names a file of the project.
        private static readonly string[] FileItemTypes =
            { "Compile", "Content", "None", "EmbeddedResource", "Page", "Resource", "ApplicationDefinition" };

        private readonly List<string> files = new List<string>();

        public static Project Load(string fileName)
        {
            fileName = ProjectFile.LocalPath(fileName);
            Project project = new Project();
            project.files.Add(Path.GetFileName(fileName));

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            if (root.HasAttribute("Sdk"))
            {
                // An SDK-style project compiles every .cs file below it but for bin and obj.
                string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
                foreach (string f in ProjectFile.GetCodeFiles(folder))
                {
                    string top = f.Split('\\')[0];
                    if (f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && top != "bin" && top != "obj")
                        project.Add(f);
                }
            }
            foreach (XmlNode group in root.ChildNodes)
            {
                if (group.LocalName != "ItemGroup") continue;
                foreach (XmlNode item in group.ChildNodes)
                {
                    XmlElement e = item as XmlElement;
                    if (e == null || Array.IndexOf(FileItemTypes, e.LocalName) < 0) continue;
                    string include = e.GetAttribute("Include");
                    if (include != "" && include.IndexOf('*') < 0) project.Add(include.Replace('/', '\\'));
                }
            }
            return project;
        }

        private void Add(string file)
        {
            if (!files.Contains(file)) files.Add(file);
        }

        /// <summary>The project file and its files, relative to its folder, separated by '\'.</summary>
        public List<string> GetFileList()
        {
            return files;
        }
    }
}
