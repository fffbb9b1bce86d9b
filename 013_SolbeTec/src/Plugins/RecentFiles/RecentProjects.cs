using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.RecentFiles
{
    /// <summary>A project the user opened: its name, its file and when it was last opened.</summary>
    public class ProjectFileInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>DateTime.MinValue when it is not known.</summary>
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;
    }

    /// <summary>
    /// The projects the user opened, the last one first (no class declares it; written from its callers): the IDE adds
    /// each project it opens, and the list is kept in recent_projects.json in the user's folder and read back on the
    /// next start. OnLoadRecentProjects gets the paths each time the list is read or changes.
    /// </summary>
    public static class RecentProjects
    {
        /// <summary>How many projects the list keeps.</summary>
        public const int MaxProjects = 20;

        private static string ms_file;

        public static IList<ProjectFileInfo> List { get; private set; } = new List<ProjectFileInfo>();

        public static WeakEvent<Action<IList<string>>> OnLoadRecentProjects { get; } = new WeakEvent<Action<IList<string>>>();

        /// <summary>Reads the list kept in the folder (none yet when its file is missing).</summary>
        public static void Load(string _folder)
        {
            ms_file = System.IO.Path.Combine(_folder, "recent_projects.json");
            List = File.Exists(ms_file) ? JsonSerializer.Deserialize<List<ProjectFileInfo>>(File.ReadAllText(ms_file)) ?? new List<ProjectFileInfo>() : new List<ProjectFileInfo>();
            Changed();
        }

        /// <summary>Puts the project at the top of the list (once), opened now, and keeps the list.</summary>
        public static void Add(string _projectPath, string _name)
        {
            var list = List.Where(p => !string.Equals(p.Path, _projectPath, StringComparison.Ordinal)).ToList();
            list.Insert(0, new ProjectFileInfo { Name = _name, Path = _projectPath, TimeStamp = DateTime.Now });
            List = list.Take(MaxProjects).ToList();
            if (ms_file != null)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ms_file));
                File.WriteAllText(ms_file, JsonSerializer.Serialize(List, new JsonSerializerOptions { WriteIndented = true }));
            }
            Changed();
        }

        private static void Changed() => OnLoadRecentProjects.Throw(List.Select(p => p.Path).ToList());
    }
}
