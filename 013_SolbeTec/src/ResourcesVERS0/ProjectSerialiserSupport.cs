using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeTec.Resources.YYPSerialiser;

namespace SolbeTec.Resources
{
    // The project-level load/save entry points that ProjectTool and the other tools call (path of the .yyp, load on a
    // task with serialiser settings, save parameters), over the model's own LoadProject/FullSave/SaveAs.

    /// <summary>What a successful load hands back.</summary>
    public class ResourceBaseLoadSuccess
    {
        public ResourceBase Resource { get; }

        public ResourceBaseLoadSuccess(ResourceBase _resource) { Resource = _resource; }
    }

    /// <summary>What a failed load hands back.</summary>
    public class ResourceBaseLoadFailed
    {
        public ResourceBase Resource { get; }

        public Exception SerialiseException { get; }

        public ResourceBaseLoadFailed(ResourceBase _resource, Exception _exception)
        {
            Resource = _resource;
            SerialiseException = _exception;
        }
    }

    /// <summary>
    /// Whether a load may change the version of the project it reads. The one model has a single version, so no load
    /// changes one whatever the answer.
    /// </summary>
    public delegate bool VersionChangePermission(GMProject _project);

    public abstract partial class ResourceBase
    {
        /// <summary>Takes the resource out of its project (storage, its folder) and deletes it.</summary>
        public void RemoveResourceFromProject() => ProjectManager.RemoveResourceFromProject(this);

        public delegate void OnLoadSuccess(ResourceBaseLoadSuccess _success);
        public delegate void OnProgressBarUpdate(float _progress);
        public delegate void OnLoadFailed(ResourceBaseLoadFailed _failure);

        /// <summary>The callbacks of a save.</summary>
        public class SaveParameters
        {
            public readonly Action<ResourceBase> SuccessSaving;
            public readonly Action<float> ProgressUpdate;
            public readonly Action<ResourceBase, Exception> FailedSaving;

            public SaveParameters(Action<ResourceBase> _successSaving = null, Action<float> _progressUpdate = null, Action<ResourceBase, Exception> _failedSaving = null)
            {
                SuccessSaving = _successSaving;
                ProgressUpdate = _progressUpdate;
                FailedSaving = _failedSaving;
            }
        }
    }

    public partial class GMProject
    {
        /// <summary>
        /// Copies the files of the project's resources, options, included files and emitters from the project folder
        /// _srcDir into this project's folder, as SaveAs does, so a save to a new place finds them there.
        /// </summary>
        public void CopyResourceFilesFrom(string _srcDir)
        {
            string destDir = pathToProjectFolder;
            foreach (ResourceWeight w in resources.Where(x => x.id.link == null))
            {
                CopyResourceFiles(w.id, _srcDir, destDir);
            }
            foreach (GMOptionsBase option in Options)
            {
                CopyResourceFiles(option, _srcDir, destDir);
            }
            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                CopyResourceFiles(incFile, _srcDir, destDir);
            }
            foreach (GMPSEmitter emitter in LibraryEmitters)
            {
                CopyResourceFiles(emitter, _srcDir, destDir);
            }
        }

        /// <summary>Adds the resource to the project (under _parent, when given); false when it is in it already.</summary>
        public bool AddResourceToProject(ResourceBase _resource, IResourceContainer _parent, bool _isNewResource = true)
            => ProjectManager.AddResourceToProject(this, _resource, _parent, _isNewResource);

        /// <summary>The same, _isRandom: whether it is given the next sort place in its list (as a new resource is).</summary>
        public bool AddResourceToProject(ResourceBase _resource, IResourceContainer _parent, bool _isNewResource, bool _isRandom)
            => ProjectManager.AddResourceToProject(this, _resource, _parent, _isNewResource, _isRandom);

        /// <summary>Copies the project's folder (its files and resources) into _folder: a package of it.</summary>
        public void Slim(string _folder) => FileIO.CopyFolder(pathToProjectFolder, _folder);

        /// <summary>Saves the project's changes, reporting through the parameters' callbacks.</summary>
        public void Save(SaveParameters _parameters)
        {
            Save(
                _res => _parameters.SuccessSaving?.Invoke(_res),
                (_res, _progress) => _parameters.ProgressUpdate?.Invoke(_progress),
                _res => _parameters.FailedSaving?.Invoke(_res, new IOException($"Failed to save project '{name}' to '{pathToYYP}'")));
        }

        /// <summary>Saves the whole project, reporting through the parameters' callbacks.</summary>
        public void FullSave(SaveParameters _parameters)
        {
            FullSave(
                _res => _parameters.SuccessSaving?.Invoke(_res),
                (_res, _progress) => _parameters.ProgressUpdate?.Invoke(_progress),
                _res => _parameters.FailedSaving?.Invoke(_res, new IOException($"Failed to save project '{name}' to '{pathToYYP}'")));
        }
    }

    public static partial class ProjectInfo
    {
        /// <summary>True when the model runs inside a tool that edits projects as the IDE does.</summary>
        public static bool IsIDE { get; set; }

        /// <summary>The developers' leniency setting of the serialiser, set before a load.</summary>
        public static bool SerialiserDeveloperLeniencyMode { get; set; }

        /// <summary>
        /// As the load with settings (default ones), for a caller that also says whether the load may change the
        /// project's version and whether ProjectTool may do it (the one model has no other version to change to).
        /// </summary>
        public static Task LoadProjectOnTask(string fileName, bool versioned, ResourceBase.OnLoadSuccess onLoadSuccess, ResourceBase.OnProgressBarUpdate onProgress,
            ResourceBase.OnLoadFailed onLoadFailed, bool keepOpen, VersionChangePermission versionChange, VersionChangePermission projectToolVersionChange)
            => LoadProjectOnTask(fileName, versioned, null, keepOpen, onLoadSuccess, onProgress, onLoadFailed);

        /// <summary>Sets the central prefab libraries folder the loads look in.</summary>
        public static void Init(string _prefabLibraryPath)
        {
            PrefabCentralPaths = new Prefabs.PrefabCentralPaths(_prefabLibraryPath);
        }

        /// <summary>
        /// Loads a project and completes the returned task once the success or failure callback has run. A versioned
        /// load is the user's project and becomes the current one; otherwise the project is loaded beside it (e.g. the
        /// source of an import).
        /// </summary>
        public static Task LoadProjectOnTask(string fileName, bool versioned, SerialiserSettings settings, bool keepOpen,
            ResourceBase.OnLoadSuccess onLoadSuccess, ResourceBase.OnProgressBarUpdate onProgress, ResourceBase.OnLoadFailed onLoadFailed)
        {
            // The project's links into prefab libraries are resolved as the settings say before the callbacks run.
            return Task.Run(async () =>
            {
                GMProject project;
                try
                {
                    project = await LoadProjectWithPrefabs(fileName, versioned, settings ?? new SerialiserSettings()).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    onLoadFailed?.Invoke(new ResourceBaseLoadFailed(null, e));
                    return;
                }
                onProgress?.Invoke(1.0f);
                onLoadSuccess?.Invoke(new ResourceBaseLoadSuccess(project));
            });
        }
    }
}

namespace SolbeTec.Resources
{
    public static partial class FileIO
    {
        /// <summary>
        /// Wraps the current file functions so that a path that does not exist as written is looked up again, one
        /// part at a time, ignoring case (a project made on a case-insensitive file system opened on Linux).
        /// </summary>
        public static void SetCaseInsensitiveFileIOFunctions()
        {
            var fileExists = onFileExists;
            var folderExists = onFolderExists;
            var readText = onReadTextFile;
            var readLines = onReadAllLines;
            var readData = onReadDataFile;
            var copyFile = onCopyFile;
            var getFiles = onGetFileNamesFromFolder;
            var getFolders = onGetFolderNamesFromFolder;

            onFileExists = _path => fileExists(Resolve(_path));
            onFolderExists = _path => folderExists(Resolve(_path));
            onReadTextFile = _path => readText(Resolve(_path));
            onReadAllLines = _path => readLines(Resolve(_path));
            onReadDataFile = _path => readData(Resolve(_path));
            onCopyFile = (_from, _to) => copyFile(Resolve(_from), _to);
            if (getFiles != null) onGetFileNamesFromFolder = _path => getFiles(Resolve(_path));
            if (getFolders != null) onGetFolderNamesFromFolder = _path => getFolders(Resolve(_path));
        }

        /// <summary>The existing path that matches _path ignoring case, or _path itself when there is none.</summary>
        private static string Resolve(string _path)
        {
            if (string.IsNullOrEmpty(_path) || File.Exists(_path) || Directory.Exists(_path))
                return _path;

            string full = Path.GetFullPath(_path);
            string root = Path.GetPathRoot(full);
            string current = root;
            foreach (string part in full.Substring(root.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                string exact = Path.Combine(current, part);
                if (File.Exists(exact) || Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                if (!Directory.Exists(current))
                    return _path;
                string match = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(_e => string.Equals(Path.GetFileName(_e), part, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                    return _path;
                current = match;
            }
            return current;
        }
    }
}

namespace SolbeTec.Resources
{
    // The full paths of the code files beside a resource's .yy, in its project's folder.

    public partial class GMScript
    {
        public string GetFullScriptPath() => FileIO.PathCombine(project?.pathToProjectFolder ?? "", GetDirectory(), GetScriptPath());
    }

    public partial class GMRoom
    {
        public string GetFullCreationCodePath(string _projectFolder, string _name = null) => FileIO.PathCombine(_projectFolder ?? "", GetDirectory(_name), GetCreationCodePath(_name));
    }

    public partial class GMRInstance
    {
        public string GetFullCreationCodePath(string _projectFolder, string _name = null) => FileIO.PathCombine(_projectFolder ?? "", FileIO.FolderName(GetHostedFilePath()), GetCodePath(_name));
    }

    public partial class GMEvent
    {
        public string GetFullCodePath() => FileIO.PathCombine(project?.pathToProjectFolder ?? "", GetDirectory(), GetCodePath());
    }
}
