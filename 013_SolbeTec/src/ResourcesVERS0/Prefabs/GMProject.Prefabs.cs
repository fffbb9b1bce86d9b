using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.ExceptionTypes;

namespace SolbeTec.Resources
{
    // A project's links into prefab libraries: the libraries are found through the prefab search paths, loaded beside
    // the project, and the links resolved to their resources; the links the project holds are tabled for the LINKS
    // commands and the exporter.
    public partial class GMProject
    {
        /// <summary>Set for a prefab library (read from its prefab.json); null for a game project.</summary>
        public PrefabMetadata mPrefabMetadata;

        /// <summary>True for a library loaded because another project links to it: links into it are written with its package.</summary>
        public bool IsLinkedLibrary { get; internal set; }

        /// <summary>The libraries this project's links were resolved into.</summary>
        public readonly List<GMProject> LinkedPrefabProjects = new List<GMProject>();

        /// <summary>Libraries the project asks for without linking to them (e.g. a restored effect package).</summary>
        public ResourceList<ResourceBase> ForcedPrefabProjectReferences { get; } = new ResourceList<ResourceBase>();

        /// <summary>Every link read from the project's files: who holds it and the name and path it points at.</summary>
        private readonly List<(ResourceLocator source, string name, string path)> mLinkRecords = new List<(ResourceLocator, string, string)>();

        public string pathToPrefabJson => FileIO.PathCombine(pathToProjectFolder, "prefab.json");

        /// <summary>The project's own prefab libraries folder ("prefabs" beside the .yyp).</summary>
        public string LocalPrefabsPath => FileIO.PathCombine(pathToProjectFolder, "prefabs");

        public bool IsPrefabProject() => mPrefabMetadata != null;

        public string PackageIdAndVersionLink => mPrefabMetadata?.PackageIdAndVersion;

        public string PrefabPackageId() => mPrefabMetadata?.PackageId;

        public IEnumerable<GMProject> PrefabProjects() =>
            LinkedPrefabProjects.Concat(ForcedPrefabProjectReferences.OfType<GMProject>()).Distinct();

        /// <summary>The libraries the project itself links or is given (not those the libraries need).</summary>
        public IEnumerable<GMProject> PrefabsDirectlyNeeded() => PrefabProjects();

        public void AddForcedPrefabReference(GMProject _library)
        {
            if (_library != null && !ForcedPrefabProjectReferences.Contains(_library))
                ForcedPrefabProjectReferences.Add(_library);
        }

        /// <summary>Adds a resource to the project's storage; with _doAssertNoExisting a resource of that name and path already stored is refused.</summary>
        public bool AddResourceToStorage(ResourceBase _resource, bool doAssertNoExisting, bool @explicit)
        {
            if (doAssertNoExisting && resources.Any(_w => _w.id.name == _resource.name && _w.id.GetHostedFilePath() == _resource.GetHostedFilePath()))
                throw new InvalidOperationException($"Resource '{_resource.name}' is already in project '{name}'");
            return AddResourceToStorage(_resource, !@explicit);
        }

        private void RecordLink(ResourceLocator _source, string _name, string _path) => mLinkRecords.Add((_source, _name, _path));

        /// <summary>The resource a link of this project points at (in the project or in one of its libraries), or null.</summary>
        private ResourceBase ResolveLink(string _name, string _path)
        {
            if (PrefabLink.TryParse(_path, out string pkg, out string rel))
                return PrefabProjects().FirstOrDefault(_p => _p.PackageIdAndVersionLink == pkg)?.FindResource(_name, rel);
            return FindResource(_name, _path);
        }

        /// <summary>Every resolved link: the resource holding it and the resource it points at.</summary>
        public IEnumerable<(ResourceBase referrer, ResourceBase target)> Links()
        {
            foreach (var (source, linkName, linkPath) in mLinkRecords)
            {
                var target = ResolveLink(linkName, linkPath);
                if (target != null)
                    yield return (source.GetResource(), target);
            }
        }

        /// <summary>Each link target that lives in another project (a prefab library), once per link.</summary>
        public List<ResourceBase> FindRemoteResources() => Links().Select(_l => _l.target).Where(_t => _t.project != this).ToList();

        /// <summary>How many links point at each resource, most used first; only resources of other projects unless _includeOwn.</summary>
        public IEnumerable<KeyValuePair<ResourceBase, int>> ResourceUsageFrequencyTable(bool _includeOwn)
        {
            return Links().Select(_l => _l.target)
                .Where(_t => _includeOwn || _t.project != this)
                .GroupBy(_t => _t)
                .Select(_g => new KeyValuePair<ResourceBase, int>(_g.Key, _g.Count()))
                .OrderByDescending(_p => _p.Value);
        }

        /// <summary>The libraries the project needs, and the libraries those need, each once.</summary>
        public IEnumerable<GMProject> PrefabsTransitivelyNeeded()
        {
            var seen = new HashSet<GMProject>();
            var queue = new Queue<GMProject>(PrefabProjects());
            while (queue.Count > 0)
            {
                var lib = queue.Dequeue();
                if (!seen.Add(lib)) continue;
                yield return lib;
                foreach (var next in lib.PrefabProjects()) queue.Enqueue(next);
            }
        }

        /// <summary>
        /// Loads a project and the prefab libraries it links to (from its "prefabs" folder or the central folder
        /// ProjectInfo.PrefabCentralPaths names) and waits for it; any failure is thrown. _setActive makes it the
        /// current project.
        /// </summary>
        public static GMProject LoadProjectBasic(string _path, bool _setActive)
        {
            return ProjectInfo.LoadProjectWithPrefabs(_path, _setActive, new SerialiserSettings()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Resolves the links the loader left open because they point into prefab libraries: each library is
        /// loaded once, each link set to its resource. A link that cannot be resolved goes to the settings'
        /// decision: set to null, or a PrefabLocatorException, all of which fail the load together.
        /// </summary>
        internal void ResolvePrefabLinks(SerialiserSettings _settings, PrefabSearchPaths _search)
        {
            var failures = new List<Exception>();
            foreach (string key in PatchupReferences.Keys.Where(PrefabLink.IsPrefabPath).ToList())
            {
                PrefabLink.TryParse(key, out string pkg, out string rel);
                GMProject lib = LinkedPrefabProjects.FirstOrDefault(_p => _p.PackageIdAndVersionLink == pkg);
                IReadOnlyList<Exception> libraryFailures = null;
                if (lib == null)
                {
                    try
                    {
                        lib = ProjectInfo.LoadPrefabLibrary(pkg, _search, _settings);
                        if (lib != null) LinkedPrefabProjects.Add(lib);
                    }
                    catch (YYPSerialiserLoadingAggregateException e)
                    {
                        libraryFailures = e.Exceptions;
                    }
                }
                foreach (var pair in PatchupReferences[key])
                {
                    ResourceBase target = lib?.FindResource(pair.Key, rel);
                    if (target != null)
                    {
                        PatchInnerRefs(target, new Dictionary<string, List<ResourceLocator>> { { target.name, pair.Value } });
                        continue;
                    }
                    foreach (var locator in pair.Value)
                    {
                        var link = new ResourceSymbolicLink { name = pair.Key, path = key };
                        var referrer = locator.GetResource();
                        var message = new LookupFailDecisionMessage(link, referrer != null ? SerialiserFileId.Of(referrer) : SerialiserFileId.RelPathInUsersGame(pathToYYP));
                        if (_settings.ShouldThrow(message))
                        {
                            if (libraryFailures != null) failures.AddRange(libraryFailures);
                            else failures.Add(new PrefabLocatorException(pkg, $"Cannot find {link.UIString} in prefab library '{pkg}'"));
                        }
                    }
                }
                PatchupReferences.Remove(key);
            }
            if (failures.Count > 0)
            {
                var distinct = failures.GroupBy(_e => _e.Message).Select(_g => _g.First()).ToList();
                throw new YYPSerialiserLoadingAggregateException($"Loading project '{name}' failed", distinct);
            }
        }
    }

    public partial class GMProject
    {
        /// <summary>Marks the resources that are ghosts: those with a yy.ghost.origin beside their file naming the prefab resource they came from.</summary>
        internal void ReadGhostOrigins()
        {
            foreach (var res in resources.Select(_w => _w.id).Where(_r => _r != null && _r.HasOwnDirectory()))
            {
                string origin = FileIO.PathCombine(pathToProjectFolder, res.GetDirectory(), "yy.ghost.origin");
                if (!FileIO.CheckFileExists(origin)) continue;
                try
                {
                    var json = Newtonsoft.Json.Linq.JObject.Parse(FileIO.ReadTextFile(origin));
                    res.ResourceGhostInfo = new ResourceGhostInfo(SerialiserFileId.InPrefab((string)json["packageIdAndVersion"], (string)json["path"]), (string)json["name"]);
                }
                catch (Newtonsoft.Json.JsonException e)
                {
                    MessageIO.ShowWarning($"Unreadable {origin}: {e.Message}");
                }
            }
        }
    }

    public abstract partial class ResourceBase
    {
        /// <summary>The path a link to this resource is written with: its file's path, prefixed with its library when it lives in a linked prefab library.</summary>
        internal string LinkPath()
        {
            string rel = FileIO.ResourceReferencePath(GetHostedFilePath());
            var owner = this is GMProject p ? p : project;
            return owner != null && owner.IsLinkedLibrary && owner.PackageIdAndVersionLink != null
                ? PrefabLink.MakePath(owner.PackageIdAndVersionLink, rel)
                : rel;
        }

        /// <summary>The absolute path of the resource's file.</summary>
        public string FullPath() => FileIO.PathCombine(project?.pathToProjectFolder, path);

        /// <summary>The path of the folder the resource sits in, or "" at the top of the project.</summary>
        public string GetFolderPath() => parent is GMFolder folder ? folder.path : string.Empty;

        /// <summary>Set on a resource of a game project that is a customised copy (a ghost) of a prefab resource.</summary>
        public ResourceGhostInfo ResourceGhostInfo { get; set; }

        public bool IsGhost() => ResourceGhostInfo != null;
    }

    /// <summary>Where a ghost came from: the prefab resource's file (library and path), as written in the ghost's yy.ghost.origin.</summary>
    public sealed class ResourceGhostInfo
    {
        public SerialiserFileId BackLinkSerialiserFileId { get; }
        public string OriginalName { get; }

        public ResourceGhostInfo(SerialiserFileId _backLink, string _originalName)
        {
            BackLinkSerialiserFileId = _backLink;
            OriginalName = _originalName;
        }
    }

    public static partial class ProjectInfo
    {
        /// <summary>The central prefab repository the loads look in.</summary>
        public static PrefabCentralPaths PrefabCentralPaths { get; set; } = new PrefabCentralPaths(null);

        /// <summary>The user's (game) project.</summary>
        public static GMProject UserProject => Current;

        /// <summary>Libraries already loaded, by package ID and version.</summary>
        private static readonly Dictionary<string, GMProject> sPrefabLibraries = new Dictionary<string, GMProject>();

        /// <summary>Loads a project through the model's loader, waits for it, then resolves its prefab links.</summary>
        public static async Task<GMProject> LoadProjectWithPrefabs(string _path, bool _setActive, SerialiserSettings _settings, PrefabSearchPaths _search = null)
        {
            if (!FileIO.CheckFileExists(_path))
                throw new System.IO.FileNotFoundException("Project file not found: " + _path, _path);
            var done = new TaskCompletionSource<GMProject>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool started = LoadProject(_path, _setActive,
                _res => done.TrySetResult(_res as GMProject),
                (_res, _progress) => { },
                _res => done.TrySetException(new System.IO.InvalidDataException("Failed to load project: " + _path)));
            if (!started)
                throw new System.IO.InvalidDataException("Could not read project: " + _path);
            GMProject project = await done.Task.ConfigureAwait(false);
            // The loader hands the project over before it clears its loading state; libraries load after that.
            SpinWait.SpinUntil(() => Loading == null, 10000);
            try
            {
                project.ResolvePrefabLinks(_settings, _search ?? new PrefabSearchPaths(PrefabCentralPaths, project.LocalPrefabsPath));
            }
            catch
            {
                CloseProject(project);
                throw;
            }
            project.ReadGhostOrigins();
            return project;
        }

        /// <summary>Loads (once) the library with this package ID and version from the search paths; throws when it cannot be found or loaded.</summary>
        internal static GMProject LoadPrefabLibrary(string _packageIdAndVersion, PrefabSearchPaths _search, SerialiserSettings _settings, bool _forceReload = false)
        {
            lock (sPrefabLibraries)
            {
                if (!_forceReload && sPrefabLibraries.TryGetValue(_packageIdAndVersion, out var known))
                    return known;
            }
            string yyp = _search?.FindLibraryYYP(_packageIdAndVersion);
            if (yyp == null)
                throw new YYPSerialiserLoadingAggregateException("Missing prefab library", new Exception[] { new PrefabLocatorException(_packageIdAndVersion) });

            var meta = Service.LoadPrefabMetadataFile(FileIO.PathCombine(FileIO.FolderName(yyp), "prefab.json"), true, _settings);
            GMProject lib;
            try
            {
                lib = LoadProjectWithPrefabs(yyp, false, _settings, new PrefabSearchPaths(_search.Central, FileIO.PathCombine(FileIO.FolderName(yyp), "prefabs"))).GetAwaiter().GetResult();
            }
            catch (YYPSerialiserLoadingAggregateException) { throw; }
            catch (Exception e)
            {
                throw new YYPSerialiserLoadingAggregateException("Broken prefab library", new Exception[] { new PrefabLocatorException(_packageIdAndVersion, $"Cannot load prefab library '{_packageIdAndVersion}': {e.Message}") });
            }
            meta ??= PrefabMetadataFromName(_packageIdAndVersion);
            meta.PathToYYP = yyp;
            meta.Project = lib;
            meta.FindExports(lib);
            lib.mPrefabMetadata = meta;
            lib.IsLinkedLibrary = true;
            lock (sPrefabLibraries)
            {
                sPrefabLibraries[_packageIdAndVersion] = lib;
            }
            return lib;
        }

        private static PrefabMetadata PrefabMetadataFromName(string _packageIdAndVersion)
        {
            var pav = PackageIdAndVersion.Parse(_packageIdAndVersion);
            return new PrefabMetadata { PackageId = pav.PackageID, Version = pav.Version };
        }
    }
}

namespace SolbeTec.Resources.YYPSerialiser
{
    /// <summary>The serialiser's entry points for prefab libraries and their metadata.</summary>
    public static class Service
    {
        /// <summary>A load's answer that it may not change the project's version.</summary>
        public static readonly VersionChangePermission VersionChangePermissionDenied = _project => false;

        /// <summary>A load's answer that ProjectTool may not change the project's version.</summary>
        public static readonly VersionChangePermission NoVersionChangingWithProjectTool = _project => false;

        /// <summary>The disk, through FileIO.</summary>
        public static SerialiserFileIORedirect GetFileIOFunctions() => new FileIOSerialiserFileIO();

        /// <summary>
        /// Loads the prefab library (from the user project's "prefabs" folder or the central folder) and reports it
        /// through one of the callbacks; _forceReload reads it again even when already loaded.
        /// </summary>
        public static void AddPrefabProject(GMProject _userProject, string _packageIdAndVersion, PrefabCentralPaths _central, SerialiserSettings _settings, bool _forceReload,
            Action<SerialisationLoadSuccess<GMProject>> _onSuccess, Action<SerialisationLoadFailure> _onFailure)
        {
            GMProject lib;
            try
            {
                var search = new PrefabSearchPaths(_central, _userProject?.LocalPrefabsPath);
                lib = ProjectInfo.LoadPrefabLibrary(_packageIdAndVersion, search, _settings, _forceReload);
            }
            catch (Exception e)
            {
                _onFailure?.Invoke(new SerialisationLoadFailure(e));
                return;
            }
            _onSuccess?.Invoke(new SerialisationLoadSuccess<GMProject>(lib));
        }

        /// <summary>Reads a prefab.json; null when the file is absent and _nullIfMissing, otherwise a missing or bad file throws.</summary>
        public static PrefabMetadata LoadPrefabMetadataFile(string _path, bool _nullIfMissing, SerialiserSettings _settings)
        {
            if (!FileIO.CheckFileExists(_path))
            {
                if (_nullIfMissing) return null;
                throw new System.IO.FileNotFoundException("Prefab metadata not found: " + _path, _path);
            }
            string text = FileIO.ReadTextFile(_path);
            var meta = Newtonsoft.Json.JsonConvert.DeserializeObject<PrefabMetadata>(text);
            if (meta == null || string.IsNullOrEmpty(meta.PackageId) || string.IsNullOrEmpty(meta.Version))
                throw new System.IO.InvalidDataException("Prefab metadata without PackageId and Version: " + _path);
            return meta;
        }
    }
}
