using System;
using SolbeTec.Resources.Prefabs;

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>A project's .yyp and the folder that holds it.</summary>
    public class PathToFolderAndYYP
    {
        public string Folder { get; }

        public string YYP { get; }

        private PathToFolderAndYYP(string _folder, string _yyp)
        {
            Folder = _folder;
            YYP = _yyp;
        }

        public static PathToFolderAndYYP From(string _pathToYYP) => new PathToFolderAndYYP(FileIO.FolderName(_pathToYYP), _pathToYYP);
    }

    /// <summary>Where a project's files are: its folder and .yyp, the prefab libraries it may link to, and the file functions.</summary>
    public class SerialiserFilePathProvider
    {
        public PathToFolderAndYYP Project { get; }

        public PrefabSearchPaths Prefabs { get; }

        public SerialiserFileIORedirect FileIO { get; }

        public SerialiserFilePathProvider(PathToFolderAndYYP _project, PrefabSearchPaths _prefabs, SerialiserFileIORedirect _fileIO)
        {
            Project = _project;
            Prefabs = _prefabs;
            FileIO = _fileIO;
        }
    }
}
