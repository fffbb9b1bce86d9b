namespace SolbeTec.Resources.Prefabs
{
    /// <summary>
    /// The central prefab repository: the folder that holds one folder per installed prefab library, each named by
    /// its package ID and version and holding that library's .yyp and prefab.json.
    /// </summary>
    public class PrefabCentralPaths
    {
        public string EnvironmentPackagesFolderPath { get; }

        public PrefabCentralPaths(string _root)
        {
            EnvironmentPackagesFolderPath = _root;
        }
    }

    /// <summary>
    /// Where a project's prefab libraries are looked for: first the project's own "prefabs" folder (local
    /// libraries), then the central repository.
    /// </summary>
    public class PrefabSearchPaths
    {
        public PrefabCentralPaths Central { get; }
        public string LocalPrefabsFolder { get; }

        public PrefabSearchPaths(PrefabCentralPaths _central, string _localPrefabsFolder)
        {
            Central = _central;
            LocalPrefabsFolder = _localPrefabsFolder;
        }

        /// <summary>The .yyp of the library, or null when neither folder holds it.</summary>
        public string FindLibraryYYP(string _packageIdAndVersion)
        {
            foreach (string root in new[] { LocalPrefabsFolder, Central?.EnvironmentPackagesFolderPath })
            {
                if (string.IsNullOrWhiteSpace(root)) continue;
                string yyp = FileIO.PathCombine(root, _packageIdAndVersion, _packageIdAndVersion + ".yyp");
                if (FileIO.CheckFileExists(yyp)) return yyp;
            }
            return null;
        }
    }
}
