using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace SolbeTec.User
{
    /// <summary>The user's settings of the IDE kept in the user folder (no file declares the class; written from its callers).</summary>
    public partial class UserPrefs
    {
        /// <summary>What a window registered in the project's layout writes of itself under its node.</summary>
        public delegate void SaveProjectLayout(XmlDocument _doc, XmlElement _node);

        /// <summary>
        /// The window layout of a project: the windows open in it, kept as XML. Each window that can be restored
        /// registers with RegisterForSave (its restore command and what it writes of itself); the layout is written
        /// to the project's layout folder in the user folder when the project closes and read back when it opens,
        /// and the user can save it to a file, load one, or reset it.
        /// </summary>
        public static class ProjectLayout
        {
            /// <summary>True while a saved layout's windows are being opened again.</summary>
            public static bool RestoringDesktops { get; private set; }

            private class Entry
            {
                public GUIBase Window;
                public object Owner;
                public SaveProjectLayout Save;
                public string RestoreCommand;
            }

            private static readonly List<Entry> ms_entries = new List<Entry>();

            /// <summary>
            /// Keeps the window in the layout while it is open: _save writes its state under its node, and
            /// _restoreCommand (run with that node) opens it again.
            /// </summary>
            public static void RegisterForSave(GUIBase _window, object _owner, SaveProjectLayout _save, string _restoreCommand)
            {
                ms_entries.RemoveAll(_e => _e.Window == _window);
                ms_entries.Add(new Entry { Window = _window, Owner = _owner, Save = _save, RestoreCommand = _restoreCommand });
                _window?.OnDestroyed.DoOnce(_g => ms_entries.RemoveAll(_e => _e.Window == _g));
            }

            /// <summary>The module that registered the window (null when none did).</summary>
            public static object GetOwner(GUIBase _window) => ms_entries.FirstOrDefault(_e => _e.Window == _window)?.Owner;

            /// <summary>The folder of the project's layout in the user folder (one per project file).</summary>
            public static string GetLayoutDirectory(string _projectFile)
            {
                string full = Path.GetFullPath(_projectFile);
                string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(full))).Substring(0, 8).ToLowerInvariant();
                return Path.Combine(IDE.UserFolder ?? MacroExpansion.Expand("${user_directory}"), "Layouts", Path.GetFileNameWithoutExtension(full) + "." + hash);
            }

            /// <summary>The open project's layout file (null when no project is open).</summary>
            public static string LayoutFile
            {
                get
                {
                    var project = ProjectManager.Current;
                    return project == null ? null : Path.Combine(GetLayoutDirectory(ProjectInfo.GetProjectPath(project)), "layout.xml");
                }
            }

            /// <summary>The layout as XML: a Window node for each open window (its type, name, restore command and state).</summary>
            public static XmlDocument CreateLayoutDocument()
            {
                var doc = new XmlDocument();
                var root = doc.AppendChild(doc.CreateElement("ProjectLayout"));
                if (ProjectManager.Current != null)
                    ((XmlElement)root).SetAttribute("project", ProjectInfo.GetProjectPath(ProjectManager.Current));
                foreach (var window in IDE.WindowManager.Windows)
                {
                    var node = (XmlElement)root.AppendChild(doc.CreateElement("Window"));
                    node.SetAttribute("type", window.GetType().Name);
                    node.SetAttribute("name", window.LayoutID.Name);
                    node.SetAttribute("visible", window.Visible ? "true" : "false");
                    // A gadget registered inside the window (a workspace in its desktop tab) is written with it: its
                    // state under the window's node, its restore command on the element it wrote there.
                    foreach (var entry in ms_entries.Where(_e => _e.Window == window || window.Descendants().Contains(_e.Window)))
                    {
                        entry.Save?.Invoke(doc, node);
                        ((entry.Window == window ? node : node.LastChild) as XmlElement)?.SetAttribute("restore", entry.RestoreCommand ?? string.Empty);
                    }
                }
                foreach (var data in ms_moduleData)
                {
                    var node = (XmlElement)root.AppendChild(doc.CreateElement("ModuleData"));
                    node.SetAttribute("type", data.Key);
                    node.AppendChild(doc.ImportNode(data.Value, true));
                }
                return doc;
            }

            private static readonly Dictionary<string, XmlElement> ms_moduleData = new Dictionary<string, XmlElement>();

            /// <summary>A module's own data kept with the project's layout (e.g. the previews open), replacing what it kept.</summary>
            public static void RegisterModuleData(Type _module, XmlDocument _data)
            {
                if (_data?.DocumentElement == null)
                    ms_moduleData.Remove(_module.FullName);
                else
                    ms_moduleData[_module.FullName] = _data.DocumentElement;
            }

            /// <summary>The module's data kept with the layout (its element), or null.</summary>
            public static XmlElement RetrieveModuleData(Type _module) => ms_moduleData.TryGetValue(_module.FullName, out var data) ? data : null;

            public static void SaveAtPath(string _path)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(_path));
                Directory.CreateDirectory(folder);
                CreateLayoutDocument().Save(_path);
                StudioConsole.WriteLine("Saved layout to '" + _path + "'");
            }

            /// <summary>Writes the open project's layout to its layout folder.</summary>
            public static void Save()
            {
                if (LayoutFile != null)
                    SaveAtPath(LayoutFile);
            }

            /// <summary>
            /// Replaces the open windows with the layout of the file: the project's windows close, then each window
            /// of the file that has a restore command opens again (the command gets its node).
            /// </summary>
            public static void LoadLayoutFile(string _path)
            {
                var doc = new XmlDocument();
                doc.Load(_path);
                Command.execute("close_project_layout");
                Restore(doc);
                StudioConsole.WriteLine("Loaded layout from '" + _path + "'");
            }

            /// <summary>
            /// The windows of the default layout, by the commands that open them: the output dock's compile errors and
            /// syntax errors windows (those whose plugins are loaded).
            /// </summary>
            public static readonly string[] DefaultLayoutCommands = { "show_compile_errors", "show_syntax_errors" };

            /// <summary>Opens the open project's saved layout; a project without one gets the default layout.</summary>
            public static void Restore()
            {
                string file = LayoutFile;
                if (file == null || !File.Exists(file))
                {
                    RestoringDesktops = true;
                    try
                    {
                        foreach (string command in DefaultLayoutCommands.Where(Command.IsKnown))
                            Command.execute(command);
                    }
                    finally
                    {
                        RestoringDesktops = false;
                    }
                    return;
                }
                var doc = new XmlDocument();
                doc.Load(file);
                Restore(doc);
            }

            private static void Restore(XmlDocument _doc)
            {
                RestoringDesktops = true;
                try
                {
                    foreach (XmlElement node in _doc.SelectNodes("/ProjectLayout/ModuleData"))
                        if (node.FirstChild is XmlElement data)
                            ms_moduleData[node.GetAttribute("type")] = data;
                    // The windows first, then the gadgets registered in them (an editor's workspace finds the inspector open).
                    foreach (string path in new[] { "/ProjectLayout/Window", "/ProjectLayout/Window/*[@restore]" })
                    foreach (XmlElement node in _doc.SelectNodes(path))
                    {
                        string command = node.GetAttribute("restore");
                        if (!string.IsNullOrEmpty(command))
                            Command.execute(command, node);
                    }
                }
                finally
                {
                    RestoringDesktops = false;
                }
            }

            /// <summary>Back to the default layout: the project's saved layout is dropped and the default windows open.</summary>
            public static void ResetLayout()
            {
                string file = LayoutFile;
                if (file != null && File.Exists(file))
                    File.Delete(file);
                Restore();
                StudioConsole.WriteLine("Layout reset");
            }
        }
    }
}
