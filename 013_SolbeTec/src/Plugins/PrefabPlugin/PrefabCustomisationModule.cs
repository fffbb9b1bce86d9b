using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GMSCJsonTree;
using SerialisationCompiledCode;
using SolbeTec.Resources;
using SolbeTec.Resources.ExecutableCommandFramework;
using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;

namespace SolbeTec.Plugins.PrefabPlugin
{
    /// <summary>
    /// Customising prefabs ("ghosting"): resources the user picks from a prefab library are copied into their game
    /// project as ghosts they can change, each remembering the prefab resource it came from. What else is copied
    /// follows from the links: a resource the selection links to that links back into it (a shared node) has to be
    /// copied too, so the copies point at each other; anything else the selection reaches stays in the library and
    /// the copies link to it there (pass-through). A copy whose name the game already uses is renamed (C to C1).
    /// </summary>
    public class PrefabCustomisationModule
    {
        public const string GhostOriginFileName = "yy.ghost.origin";

        public enum HandlingAdvice
        {
            /// <summary>Copied into the user's project, under its own name or a new one where the game already has that name.</summary>
            RenameInUsersProject,
            /// <summary>Left in the library: links from the copies point at it there.</summary>
            MakePassThroughLinkOrRedirect,
        }

        /// <summary>What is done with one prefab resource the selection reaches.</summary>
        public sealed class ProcessingDecision
        {
            public ResourceBase PrefabInstance { get; }
            public HandlingAdvice HandlingAdvise { get; }

            /// <summary>Ghosts already in the game made from this resource (only for resources to be copied); null when none.</summary>
            public List<ResourceBase> ExistingGhostInstances { get; }

            public ProcessingDecision(ResourceBase _prefabInstance, HandlingAdvice _advice, List<ResourceBase> _existingGhosts)
            {
                PrefabInstance = _prefabInstance;
                HandlingAdvise = _advice;
                ExistingGhostInstances = _existingGhosts;
            }
        }

        /// <summary>The identity a copied resource gets in the game: its name and file path there.</summary>
        public sealed class NodeIdentity
        {
            public ResourceBase SourceInstance { get; }
            public ResourceSymbolicLink NewLink { get; }
            public string TargetFolder { get; }

            public NodeIdentity(ResourceBase _source, ResourceSymbolicLink _newLink, string _targetFolder)
            {
                SourceInstance = _source;
                NewLink = _newLink;
                TargetFolder = _targetFolder;
            }
        }

        /// <summary>
        /// The plan for ghosting a selection (prefab resource to the folder it goes to in the game): the decision for
        /// every resource the selection reaches and the new identities of those copied. CompleteItemGhosting carries
        /// it out and records the file operations and the files' contents.
        /// </summary>
        public sealed class CustomiseJob
        {
            public readonly List<ProcessingDecision> processingDecisionList = new List<ProcessingDecision>();
            public readonly List<NodeIdentity> nodeIdentitiesTable = new List<NodeIdentity>();
            public readonly List<IExecutableCommand> allFileSystemOperationCommands = new List<IExecutableCommand>();
            public readonly List<Tuple<ResourceBase, SerialiserFileIdAndContent>> updatedYYFileImagesWithLinkRedirections = new List<Tuple<ResourceBase, SerialiserFileIdAndContent>>();

            internal readonly GMProject GameProject;
            internal readonly Func<ResourceBase, byte[]> FileImageOf;
            internal readonly Dictionary<ResourceBase, List<ResourceBase>> OutwardLinks = new Dictionary<ResourceBase, List<ResourceBase>>();
            internal readonly Dictionary<ResourceBase, byte[]> FileImages = new Dictionary<ResourceBase, byte[]>();

            public CustomiseJob(Dictionary<ResourceBase, string> _selection, GMProject _gameProject, Func<ResourceBase, byte[]> _fileImageOf)
            {
                if (_selection == null || _selection.Count == 0) throw new ArgumentException("Nothing selected to customise");
                GameProject = _gameProject;
                FileImageOf = _fileImageOf;

                var selected = _selection.Keys.ToList();
                // Everything the selection reaches, in the order a depth-first walk meets it.
                var reached = new List<ResourceBase>();
                var seen = new HashSet<ResourceBase>(selected);
                foreach (var s in selected) Walk(s, reached, seen);

                // A reached resource that leads back into the selection is a shared node and is copied with it.
                var copied = new HashSet<ResourceBase>(selected.Concat(reached.Where(_r => LeadsInto(_r, selected))));

                var usedNames = new HashSet<string>(_gameProject.resources.Select(_w => _w.id?.name).Where(_n => _n != null), StringComparer.Ordinal);
                foreach (var res in selected.Concat(reached.Where(copied.Contains)))
                {
                    var ghosts = ExistingGhostsOf(res);
                    processingDecisionList.Add(new ProcessingDecision(res, HandlingAdvice.RenameInUsersProject, ghosts));
                    string newName = ghosts?[0].name ?? FreeName(res.name, usedNames);
                    usedNames.Add(newName);
                    string folder = _selection.TryGetValue(res, out string f) ? f : _selection[selected[0]];
                    nodeIdentitiesTable.Add(new NodeIdentity(res,
                        new ResourceSymbolicLink { name = newName, path = FileIO.PathCombine(res.GetDirectory(newName), newName + ".yy") }, folder));
                }
                foreach (var res in reached.Where(_r => !copied.Contains(_r)))
                    processingDecisionList.Add(new ProcessingDecision(res, HandlingAdvice.MakePassThroughLinkOrRedirect, null));
            }

            private void Walk(ResourceBase _from, List<ResourceBase> _reached, HashSet<ResourceBase> _seen)
            {
                foreach (var to in Links(_from))
                {
                    if (!_seen.Add(to)) continue;
                    _reached.Add(to);
                    Walk(to, _reached, _seen);
                }
            }

            private bool LeadsInto(ResourceBase _from, List<ResourceBase> _selected)
            {
                var seen = new HashSet<ResourceBase> { _from };
                var stack = new Stack<ResourceBase>(Links(_from));
                while (stack.Count > 0)
                {
                    var r = stack.Pop();
                    if (_selected.Contains(r)) return true;
                    if (seen.Add(r)) foreach (var n in Links(r)) stack.Push(n);
                }
                return false;
            }

            /// <summary>The prefab resource's links to other resources of its library, read from its file image.</summary>
            internal List<ResourceBase> Links(ResourceBase _res)
            {
                if (OutwardLinks.TryGetValue(_res, out var known)) return known;
                var image = ImageOf(_res);
                var prefab = _res.project;
                var links = new List<ResourceBase>();
                foreach (var rec in Records(GMNode.Parse(image)))
                {
                    var target = LinkTarget(prefab, rec);
                    if (target != null && target != _res && target.project == prefab && !(target is GMProject) && !(target is GMFolder) && !links.Contains(target))
                        links.Add(target);
                }
                OutwardLinks[_res] = links;
                return links;
            }

            internal byte[] ImageOf(ResourceBase _res)
            {
                if (!FileImages.TryGetValue(_res, out var image))
                    FileImages[_res] = image = FileImageOf(_res);
                return image;
            }

            private List<ResourceBase> ExistingGhostsOf(ResourceBase _prefabRes)
            {
                var origin = SerialiserFileId.Of(_prefabRes);
                var ghosts = GameProject.resources.Select(_w => _w.id)
                    .Where(_r => _r?.ResourceGhostInfo != null && _r.ResourceGhostInfo.BackLinkSerialiserFileId.Equals(origin)).ToList();
                return ghosts.Count > 0 ? ghosts : null;
            }

            private static string FreeName(string _name, HashSet<string> _used)
            {
                if (!_used.Contains(_name)) return _name;
                int n = 1;
                while (_used.Contains(_name + n)) n++;
                return _name + n;
            }
        }

        /// <summary>Every record of a tree that is a link (a "name" and a "path", and at most a "link" besides).</summary>
        internal static IEnumerable<GMRecord> Records(GMNode _node)
        {
            switch (_node)
            {
                case GMRecord r:
                    if (r["name"] is GMString && r["path"] is GMString && r.Fields.All(_f => _f.Key is "name" or "path" or "link")) yield return r;
                    foreach (var f in r.Fields)
                        foreach (var inner in Records(f.Value)) yield return inner;
                    break;
                case GMArray a:
                    foreach (var item in a.Items)
                        foreach (var inner in Records(item)) yield return inner;
                    break;
            }
        }

        /// <summary>The resource of the prefab project a link record names (the project itself included), or null.</summary>
        internal static ResourceBase LinkTarget(GMProject _prefab, GMRecord _link)
        {
            string name = ((GMString)_link["name"]).Value;
            string path = FileIO.ResourceReferencePath(((GMString)_link["path"]).Value);
            if (_prefab == null) return null;
            if (name == _prefab.name && path == FileIO.ResourceReferencePath(_prefab.path)) return _prefab;
            return _prefab.resources.Select(_w => _w.id).FirstOrDefault(_r => _r != null && _r.name == name && _r.GetHostedFilePath() == path)
                ?? _prefab.Folders.FirstOrDefault(_f => _f.name == name && FileIO.ResourceReferencePath(_f.path) == path);
        }

        /// <summary>
        /// Carries out the job in the game project: the copies' files are written with their links redirected (to the
        /// other copies, or into the library for pass-throughs), each with a yy.ghost.origin naming where it came
        /// from, while file watching is off. The game reads them as ghosts when it loads them.
        /// </summary>
        public static void CompleteItemGhosting(GMProject _gameProject, CustomiseJob _job, PrefabCentralPaths _centralPaths, SerialiserFileIORedirect _fileIO)
        {
            string gameFolder = _gameProject.pathToProjectFolder;
            var identities = _job.nodeIdentitiesTable.ToDictionary(_n => _n.SourceInstance);
            var files = new List<(NodeIdentity id, string folder, string yy, byte[] image, byte[] origin)>();

            foreach (var identity in _job.nodeIdentitiesTable)
            {
                var source = identity.SourceInstance;
                var prefab = source.project;
                GMNode tree = GMNode.Parse(_job.ImageOf(source));
                foreach (var rec in Records(tree).ToList())
                {
                    var target = LinkTarget(prefab, rec);
                    if (target == null) continue;
                    if (identities.TryGetValue(target, out var copy))
                    {
                        rec["name"] = GMString.Of(copy.NewLink.name);
                        rec["path"] = GMString.Of(copy.NewLink.path);
                    }
                    else if (target is GMProject || target is GMFolder)
                    {
                        // The library's folder or the library itself: the copy goes under the chosen folder of the game.
                        ResourceBase parent = _gameProject.Folders.FirstOrDefault(_f => _f.name == identity.TargetFolder) ?? (ResourceBase)_gameProject;
                        rec["name"] = GMString.Of(parent.name);
                        rec["path"] = GMString.Of(FileIO.ResourceReferencePath(parent.path));
                    }
                    else
                    {
                        rec["path"] = GMString.Of(PrefabLink.MakePath(prefab.PackageIdAndVersionLink, FileIO.ResourceReferencePath(target.path)));
                    }
                }
                if (tree is GMRecord root)
                {
                    if (root["%Name"] is GMString) root["%Name"] = GMString.Of(identity.NewLink.name);
                    if (root["name"] is GMString && root["path"] == null) root["name"] = GMString.Of(identity.NewLink.name);
                }

                byte[] image = tree.ToUtf8JsonFileImage();
                string yy = _fileIO.PathCombine(gameFolder, identity.NewLink.path);
                string folder = yy.Substring(0, yy.LastIndexOf('/'));
                _job.updatedYYFileImagesWithLinkRedirections.Add(Tuple.Create(source, new SerialiserFileIdAndContent(SerialiserFileId.RelPathInUsersGame(identity.NewLink.path), image)));
                files.Add((identity, folder, yy, image, OriginFileImage(source, _centralPaths)));
            }

            string watched = $"{_gameProject.name}: {FileIO.GetFileName(gameFolder)}";
            bool wasWatching = _gameProject.Watcher.Enabled;
            var commands = new List<IExecutableCommand>();
            commands.Add(ExecutableCommand.Of("Disable file watching on " + watched, () => _gameProject.Watcher.Enabled = false));
            foreach (var f in files)
                commands.Add(ExecutableCommand.Of("Create folder " + f.folder, () => { if (!_fileIO.CheckFolderExists(f.folder) && !_fileIO.CreateFolder(f.folder)) throw new System.IO.IOException("Cannot create " + f.folder); }));
            foreach (var f in files)
                commands.Add(ExecutableCommand.Of("Write binary file " + f.yy, () => { if (!_fileIO.WriteDataFile(f.yy, f.image)) throw new System.IO.IOException("Cannot write " + f.yy); }));
            foreach (var f in files)
            {
                string originFile = _fileIO.PathCombine(f.folder, GhostOriginFileName);
                commands.Add(ExecutableCommand.Of("Write binary file " + originFile, () => { if (!_fileIO.WriteDataFile(originFile, f.origin)) throw new System.IO.IOException("Cannot write " + originFile); }));
            }
            commands.Add(ExecutableCommand.Of("Enable file watching on " + watched, () => _gameProject.Watcher.Enabled = wasWatching));
            _job.allFileSystemOperationCommands.AddRange(commands);
            Runner.RunSequence(commands);
        }

        /// <summary>The back link a ghost keeps: the library, the prefab resource's path and name, and its file under the prefab folders.</summary>
        private static byte[] OriginFileImage(ResourceBase _source, PrefabCentralPaths _centralPaths)
        {
            var prefab = _source.project;
            string file = _source.FullPath();
            string central = _centralPaths?.EnvironmentPackagesFolderPath;
            if (!string.IsNullOrEmpty(central) && file != null && file.StartsWith(central + "/"))
                file = "${central_prefab_repo}" + file.Substring(central.Length);
            var r = new GMRecord();
            r.Add("packageIdAndVersion", GMString.Of(prefab.PackageIdAndVersionLink));
            r.Add("name", GMString.Of(_source.name));
            r.Add("path", GMString.Of(FileIO.ResourceReferencePath(_source.GetHostedFilePath())));
            r.Add("file", GMString.Of(file));
            return r.ToUtf8JsonFileImage();
        }

    }
}
