/*
 * Imports one or more .yy resource files, along with the resources they depend on, into a target
 * project, using whichever of five resource-model formats the global FORMAT argument selects.
 * Execute checks the comma-separated SOURCES, walks up from each file to the nearest directory
 * holding a .yyp, and groups resource names by that project file. For each project file it also
 * records whether the last file read lacked a resourceVersion key. It loads the DESTINATION
 * project only when no project of that format is already open. Each source project is then either
 * opened and converted into a sibling copy, or loaded directly through the matching LoadProject
 * helper. Both routes end the same way: collect the named resources and their dependents, import
 * them into ProjectInfo.Current under the FOLDER path, then close the source project and call
 * Delete on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using GMTool;
using GMTool.Commands;
using SolbeTec;
using FileIO;

using Console = System.Console;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using Newtonsoft.Json;

using Projects = SolbeTec.ResourcesLTS22;
using SolbeTec.ResourcesLTS22;
using ResourcesAUG23 = SolbeTec.ResourcesAUG23;
using ResourcesJUN23 = SolbeTec.ResourcesJUN23;
using ResourcesNOV23 = SolbeTec.ResourcesNOV23;
using Resources = SolbeTec.Resources;

namespace ProjectTool.Commands.Import
{
    /// <summary>
    /// Import a resource .YY into the current or given project
    /// </summary>
    internal class ImportYYResource : ICommand
    {
        #region ICommand

        public string Description
        {
            get { return "Import a resource .YY into the current or given project"; }
        }

        /// <summary>
        /// Returns false for any input and never touches mArgs; Execute reads its inputs only from
        /// the mArgs table.
        /// </summary>
        public bool Parse(string[] _params)
        {
            return false;
        }

        public Dictionary<string, ICommand> Commands
        {
            // Null here means this command has no subcommands of its own.
            get { return null; }
        }

        public Dictionary<string, CommandArg> Args
        {
            // Exposes the shared static table, so any values set through it are exactly the ones
            // Execute reads.
            get { return mArgs; }
        }

        /// <summary>
        /// Runs the whole import and returns false at the first failed check, or at the first
        /// project that cannot be opened for conversion; projects already imported by then are not
        /// undone. All extension and destination checks run before any file is read, and every
        /// existence check runs before any project is loaded.
        /// </summary>
        public bool Execute()
        {
            string sources = mArgs["SOURCES"].Value;
            string destination = mArgs["DESTINATION"].Value;
            // FOLDER is only ever used in exact, case-sensitive comparisons with each folder's
            // GetPath() result.
            var folder = mArgs["FOLDER"].Value;
            // Upper-casing makes the format case-insensitive, so lts22 and LTS22 select the same
            // branch in every switch below.
            string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
            CoreResourcesSupport.SetupCoreResources(format);

            // Split keeps entries exactly as written, so in "a.yy, b.yy" the second path keeps its
            // leading space; an empty SOURCES gives one empty entry, which then fails the
            // extension check.
            string[] sourcesArray = sources.Split(',');
            foreach (var src in sourcesArray)
            {
                var ext = Path.GetExtension(src);
                // The comparison is case-insensitive through ToUpper: spr.yy gives .yy and passes,
                // while game.yyp gives .YYP and rejects the whole command before any file is read.
                if (ext.ToUpper() != ".YY")
                {
                    Console.WriteLine("Not a .YY file: " + src);
                    return false;
                }
            }
            // Each known format needs either an open project in that format's ProjectInfo or a
            // DESTINATION; a blank or whitespace-only DESTINATION counts as missing.
            switch (format)
            {
                case "LTS22":
                    if(Projects.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(destination))
                    {
                        Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                        return false;
                    }
                    break;
                case "JUN23":
                    if (ResourcesJUN23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(destination))
                    {
                        Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                        return false;
                    }
                    break;
                case "AUG23":
                    if (ResourcesAUG23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(destination))
                    {
                        Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                        return false;
                    }
                    break;
                case "NOV23":
                    if (ResourcesNOV23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(destination))
                    {
                        Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                        return false;
                    }
                    break;
                case "VERSIONED":
                    if (Resources.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(destination))
                    {
                        Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                        return false;
                    }
                    break;
                // An unrecognised format only prints a message and does not return, so the method
                // carries on; none of the later switches has a matching case, so nothing gets
                // imported for it.
                default:
                    Console.WriteLine("Format unrecognised: " + format);
                    break;
            }

            // Maps each source project's .yyp path to the resource names read from its .yy files;
            // several sources inside one project share a single entry and a single import pass.
            Dictionary<string, List<string>> _project_resources = new Dictionary<string, List<string>>();
            // Per .yyp path, true when the last .yy read for it had no resourceVersion key or
            // failed to parse, which sends the project down the open-and-convert route; false
            // sends it to the direct LoadProject route.
            Dictionary<string, bool> _project_formats = new Dictionary<string, bool>();

            foreach (var src in sourcesArray)
            {
                // yydir starts as the resource's directory, serves as the cursor for the upward
                // search, and finally holds the .yyp path.
                var yydir = FileAPIPath.GetDirectoryName(src);
                var root = FileAPIPath.GetPathRoot(src);
                // A missing file stops the command here, before any project has been loaded.
                if (!File.Exists(src))
                {
                    Console.WriteLine("Resource does not exist: " + src);
                    return false;
                }

                DirectoryInfo di = new DirectoryInfo(yydir);
                // Moves up one directory at a time until one holds a .yyp or the path root is
                // reached. For example, for C:\Games\MyGame\sprites\spr_a\spr_a.yy it checks
                // spr_a, then sprites, then C:\Games\MyGame, and stops there if MyGame.yyp exists.
                while (!di.GetFiles("*.yyp").Any() && yydir != root)
                {
                    yydir = FileAPIPath.GetDirectoryName(yydir);
                    di = new DirectoryInfo(yydir);
                }
                // Ending at the root counts as not found, and the whole command fails.
                if(root == yydir)
                {
                    Console.WriteLine("Could not find project YYP for " + src);
                    return false;
                }

                // When a directory holds several .yyp files, the first one GetFiles returns is
                // used; its full path becomes the key for both dictionaries.
                yydir = di.GetFiles("*.yyp").First().FullName;
                Console.WriteLine("Found Project - " + yydir + " - for resource - " + src);

                List<string> _resource_list = null;
                // TryGetValue reuses the list from an earlier source in the same project, so names
                // accumulate per project.
                if (!_project_resources.TryGetValue(yydir, out _resource_list))
                {
                    _resource_list = new List<string>();
                }

                var jsonPayload = File.ReadAllText(src);

                try
                {
                    // The .yy is read as loose JSON rather than a typed model. A missing "name"
                    // key throws and lands in the catch below, while a non-string name is added to
                    // the list as null.
                    Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonPayload);
                    _resource_list.Add(dictionary["name"] as string);
                    // This is assigned per file, so when one project has several sources, the last
                    // one read decides which route that project takes.
                    _project_formats[yydir] = !dictionary.ContainsKey("resourceVersion");
                }
                catch (Exception e)
                {
                    // A parse failure adds no name but still marks the project for conversion, and
                    // its list is still stored below, so the project is processed even when that
                    // list is empty.
                    Log.WriteLine(eLog.Default, "Parse error loading " + src + " - " + e.Message);
                    _project_formats[yydir] = true;
                }

                _project_resources[yydir] = _resource_list;
            }

            if (!_project_resources.Any())
            {
                Console.WriteLine("Could not find resources in found projects");
                return false;
            }

            // The destination is loaded only when no project of this format is open; an open
            // project takes precedence, and DESTINATION is then not used. Every import below
            // targets ProjectInfo.Current, which this step sets up.
            switch (format)
            {
                case "LTS22":
                    if (Projects.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectLTS22(destination);
                    }
                    break;
                case "JUN23":
                    if (ResourcesJUN23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectJUN23(destination);
                    }
                    break;
                case "AUG23":
                    if (ResourcesAUG23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectAUG23(destination);
                    }
                    break;
                case "NOV23":
                    if (ResourcesNOV23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectNOV23(destination);
                    }
                    break;
                case "VERSIONED":
                    if (Resources.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectVERSIONED(destination);
                    }
                    break;
            }

            // Source projects are handled one at a time with their collected names; a failure to
            // open one for conversion returns false and leaves the rest unprocessed.
            foreach (var pair in _project_resources)
            {
                string yydir = pair.Key;
                List<string> resourceNames = pair.Value;


                // Conversion route: the file system, resource manager and language set are
                // initialised for each such project and torn down with FileSystem.Quit after it,
                // so consecutive conversion-route projects each start their own setup.
                if (_project_formats[yydir])
                {
                    // The converted copy lives under a directory named after the .yyp path plus
                    // ".converted": MyGame.yyp gives MyGame.yyp.converted, and the copy's own path
                    // is MyGame.yyp.converted\MyGame.yyp.
                    Directory.CreateDirectory(yydir + ".converted");
                    FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
                    ResourceManager.Initialise();
                    Language.Initialise();
                    // Language definitions are discovered from the Formats directory under the
                    // program path, and English is selected before the project is opened.
                    Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
                    Language.Select("English");

                    // The source .yyp is opened first; conversion begins only if that open
                    // succeeds.
                    if (IDE.OpenProject(yydir, false))
                    {
                        switch (format)
                        {
                            case "LTS22":
                                // The callback receives the converted project, marks it read-only,
                                // copies the named resources and their dependents into
                                // ProjectInfo.Current, and then closes it and calls Delete on it.
                                // The other four format cases repeat these steps with their own
                                // namespace's types.
                                Projects.ProjectConversion.Begin(Path.Combine(yydir + ".converted", Path.GetFileName(yydir)), false, false, (_project, _success) =>
                                {
                                    _project.isReadOnly = true;

                                    // Collects each named resource found in the project, then
                                    // every dependent GetDependentResources reports for it,
                                    // skipping duplicates and base groups. For example, names
                                    // [obj_b, spr_a], where obj_b depends on spr_a, give [obj_b,
                                    // spr_a], and spr_a is then skipped as a name because it is
                                    // already listed. Names that match nothing are skipped
                                    // silently.
                                    List<ResourceBase> List = new List<ResourceBase>();
                                    foreach (var resourceName in resourceNames)
                                    {
                                        var resource = _project.FindResourceByName(resourceName);
                                        if (resource != null && !List.Contains(resource))
                                        {
                                            List.Add(resource);
                                            foreach (var depRes in resource.GetDependentResources().ToList())
                                            {
                                                if (!List.Contains(depRes) && !(depRes is GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                                    List.Add(depRes);
                                            }
                                        }
                                    }
                                    // Compares each folder's full path exactly with FOLDER; an
                                    // omitted FOLDER or one with no exact match leaves
                                    // targetFolder null, and it is passed on as is.
                                    GMFolder targetFolder = Projects.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == folder);
                                    // An empty list means none of the names was found, so
                                    // ImportResources is skipped, but the source project is still
                                    // closed.
                                    if (List.Any())
                                    {
                                        Projects.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                                    }

                                    // Close and Delete come after the import because
                                    // ImportResources reads from _project.
                                    Projects.ProjectInfo.CloseProject(_project);
                                    _project.Delete();
                                });
                                break;
                            case "JUN23":
                                ResourcesJUN23.ProjectConversion.Begin(Path.Combine(yydir + ".converted", Path.GetFileName(yydir)), false, false, (_project, _success) =>
                                {
                                    _project.isReadOnly = true;

                                    List<ResourcesJUN23.ResourceBase> List = new List<ResourcesJUN23.ResourceBase>();
                                    foreach (var resourceName in resourceNames)
                                    {
                                        var resource = _project.FindResourceByName(resourceName);
                                        if (resource != null && !List.Contains(resource))
                                        {
                                            List.Add(resource);
                                            foreach (var depRes in resource.GetDependentResources().ToList())
                                            {
                                                // Same filter as the LTS22 case, tested against this
                                                // namespace's own GMBaseGroup type.
                                                if (!List.Contains(depRes) && !(depRes is ResourcesJUN23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                                    List.Add(depRes);
                                            }
                                        }
                                    }
                                    ResourcesJUN23.GMFolder targetFolder = ResourcesJUN23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == folder);
                                    if (List.Any())
                                    {
                                        ResourcesJUN23.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                                    }

                                    ResourcesJUN23.ProjectInfo.CloseProject(_project);
                                    _project.Delete();
                                });
                                break;
                            case "AUG23":
                                ResourcesAUG23.ProjectConversion.Begin(Path.Combine(yydir + ".converted", Path.GetFileName(yydir)), false, false, (_project, _success) =>
                                {
                                    _project.isReadOnly = true;

                                    List<ResourcesAUG23.ResourceBase> List = new List<ResourcesAUG23.ResourceBase>();
                                    foreach (var resourceName in resourceNames)
                                    {
                                        var resource = _project.FindResourceByName(resourceName);
                                        if (resource != null && !List.Contains(resource))
                                        {
                                            List.Add(resource);
                                            foreach (var depRes in resource.GetDependentResources().ToList())
                                            {
                                                if (!List.Contains(depRes) && !(depRes is ResourcesAUG23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                                    List.Add(depRes);
                                            }
                                        }
                                    }
                                    ResourcesAUG23.GMFolder targetFolder = ResourcesAUG23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == folder);
                                    if (List.Any())
                                    {
                                        ResourcesAUG23.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                                    }

                                    ResourcesAUG23.ProjectInfo.CloseProject(_project);
                                    _project.Delete();
                                });
                                break;
                            case "NOV23":
                                ResourcesNOV23.ProjectConversion.Begin(Path.Combine(yydir + ".converted", Path.GetFileName(yydir)), false, false, (_project, _success) =>
                                {
                                    _project.isReadOnly = true;

                                    List<ResourcesNOV23.ResourceBase> List = new List<ResourcesNOV23.ResourceBase>();
                                    foreach (var resourceName in resourceNames)
                                    {
                                        var resource = _project.FindResourceByName(resourceName);
                                        if (resource != null && !List.Contains(resource))
                                        {
                                            List.Add(resource);
                                            foreach (var depRes in resource.GetDependentResources().ToList())
                                            {
                                                if (!List.Contains(depRes) && !(depRes is ResourcesNOV23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                                    List.Add(depRes);
                                            }
                                        }
                                    }
                                    ResourcesNOV23.GMFolder targetFolder = ResourcesNOV23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == folder);
                                    if (List.Any())
                                    {
                                        ResourcesNOV23.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                                    }

                                    ResourcesNOV23.ProjectInfo.CloseProject(_project);
                                    _project.Delete();
                                });
                                break;
                            case "VERSIONED":
                                // The VERSIONED case still converts through
                                // ProjectConversion.Begin here, whereas its direct route uses
                                // LoadProjectOnTask.
                                Resources.ProjectConversion.Begin(Path.Combine(yydir + ".converted", Path.GetFileName(yydir)), false, false, (_project, _success) =>
                                {
                                    _project.isReadOnly = true;

                                    List<Resources.ResourceBase> List = new List<Resources.ResourceBase>();
                                    foreach (var resourceName in resourceNames)
                                    {
                                        var resource = _project.FindResourceByName(resourceName);
                                        if (resource != null && !List.Contains(resource))
                                        {
                                            List.Add(resource);
                                            foreach (var depRes in resource.GetDependentResources().ToList())
                                            {
                                                if (!List.Contains(depRes) && !(depRes is Resources.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                                    List.Add(depRes);
                                            }
                                        }
                                    }
                                    Resources.GMFolder targetFolder = Resources.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == folder);
                                    if (List.Any())
                                    {
                                        Resources.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                                    }

                                    Resources.ProjectInfo.CloseProject(_project);
                                    _project.Delete();
                                });
                                break;
                        }

                        // Both close calls run once Begin has returned for whichever format case
                        // was taken.
                        ResourceManager.CloseProject();
                        IDE.ms_ModelManager.CloseProject();
                    }
                    else
                    {
                        Console.WriteLine("Could not Open/Convert Project: " + yydir);
                        // On a failed open, the MVC project and file system are shut down before
                        // returning false, matching the teardown after a successful pass.
                        IDE.CloseMVCProject();
                        FileSystem.Quit();
                        return false;
                    }
                    IDE.CloseMVCProject();
                    FileSystem.Quit();
                }
                else
                {
                    // Direct route: each helper loads the source .yyp and blocks until its
                    // callbacks have run, so projects are processed strictly one after another.
                    switch (format)
                    {
                        case "LTS22":
                            LoadProjectLTS22(folder, yydir, resourceNames);
                            break;
                        case "JUN23":
                            LoadProjectJUN23(folder, yydir, resourceNames);
                            break;
                        case "AUG23":
                            LoadProjectAUG23(folder, yydir, resourceNames);
                            break;
                        case "NOV23":
                            LoadProjectNOV23(folder, yydir, resourceNames);
                            break;
                        case "VERSIONED":
                            LoadProjectVERSIONED(folder, yydir, resourceNames);
                            break;
                    }
                }
            }
            // Returns true even when some names were not found or nothing was imported; only the
            // checks and open failure above return false.
            return true;
        }

        /// <summary>
        /// Loads the source project with ImportLoad set, imports the named resources and their
        /// dependents into ProjectInfo.Current under the _target folder path, and blocks the
        /// calling thread until a callback reports the outcome. The success callback clears
        /// ImportLoad, imports, closes the source and calls Delete; the failure callback clears
        /// ImportLoad and closes any project it was given.
        /// </summary>
        private static void LoadProjectLTS22(string _target, string projectYYP, List<string> resourceNames)
        {
            var projectDir = Path.GetDirectoryName(projectYYP);

            // ImportLoad is raised before the load starts and is lowered by whichever of the two
            // callbacks runs.
            ProjectInfo.ImportLoad = true;
            bool isWaiting = true;
            // LoadProject's return value seeds isWaiting: false means no wait happens and a
            // message is printed below, while true means one of the callbacks is expected to clear
            // it.
            isWaiting = ProjectInfo.LoadProject(projectYYP, false, (ResourceBase _project) =>
            {
                (_project as GMProject).isReadOnly = true;
                ProjectInfo.ImportLoad = false;
                List<ResourceBase> List = new List<ResourceBase>();
                foreach (var resourceName in resourceNames)
                {
                    var resource = (_project as GMProject).FindResourceByName(resourceName);
                    if (resource != null && !List.Contains(resource))
                    {
                        List.Add(resource);
                        foreach (var depRes in resource.GetDependentResources().ToList())
                        {
                            if (!List.Contains(depRes) && !(depRes is GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                List.Add(depRes);
                        }
                    }
                }
                // _target is compared exactly with each folder's GetPath(); no match yields a null
                // folder for ImportResources.
                GMFolder targetFolder = Projects.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                if (List.Any())
                {
                    Projects.ProjectInfo.Current.ImportResources(List, _project as GMProject, targetFolder);
                }

                Projects.ProjectInfo.CloseProject(_project as GMProject);
                (_project as GMProject).Delete();
                // Clearing isWaiting last releases the poll loop only after the import, close and
                // Delete have all finished.
                isWaiting = false;
            }, null, (ResourceBase _project) =>
            {
                Console.WriteLine("ImportFromYY - project load failed");
                ProjectInfo.ImportLoad = false;
                // The failure callback may receive null, so closing is guarded.
                if (_project != null)
                {
                    Projects.ProjectInfo.CloseProject(_project as GMProject);
                }
                isWaiting = false;
            });
            if (!isWaiting)
                Console.WriteLine("Could not load project: " + projectYYP);

            // Polls once a second with no upper bound; the loop ends only when a callback clears
            // isWaiting.
            while (isWaiting)
            {
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Same steps as LoadProjectLTS22, applied to the JUN23 namespace's ProjectInfo, GMProject
        /// and folder types.
        /// </summary>
        private static void LoadProjectJUN23(string _target, string projectYYP, List<string> resourceNames)
        {
            var projectDir = Path.GetDirectoryName(projectYYP);

            ResourcesJUN23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;
            isWaiting = ResourcesJUN23.ProjectInfo.LoadProject(projectYYP, false, (ResourcesJUN23.ResourceBase _project) =>
            {
                (_project as ResourcesJUN23.GMProject).isReadOnly = true;
                ResourcesJUN23.ProjectInfo.ImportLoad = false;
                List<ResourcesJUN23.ResourceBase> List = new List<ResourcesJUN23.ResourceBase>();
                foreach (var resourceName in resourceNames)
                {
                    var resource = (_project as ResourcesJUN23.GMProject).FindResourceByName(resourceName);
                    // A named resource already collected as a dependent of an earlier name is
                    // skipped here, so its own dependents are not walked, and name order can
                    // change what gets imported.
                    if (resource != null && !List.Contains(resource))
                    {
                        List.Add(resource);
                        foreach (var depRes in resource.GetDependentResources().ToList())
                        {
                            if (!List.Contains(depRes) && !(depRes is ResourcesJUN23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                List.Add(depRes);
                        }
                    }
                }
                ResourcesJUN23.GMFolder targetFolder = ResourcesJUN23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                if (List.Any())
                {
                    ResourcesJUN23.ProjectInfo.Current.ImportResources(List, _project as ResourcesJUN23.GMProject, targetFolder);
                }

                ResourcesJUN23.ProjectInfo.CloseProject(_project as ResourcesJUN23.GMProject);
                (_project as ResourcesJUN23.GMProject).Delete();
                isWaiting = false;
            }, null, (ResourcesJUN23.ResourceBase _project) =>
            {
                Console.WriteLine("ImportFromYY - project load failed");
                ResourcesJUN23.ProjectInfo.ImportLoad = false;
                if (_project != null)
                {
                    ResourcesJUN23.ProjectInfo.CloseProject(_project as ResourcesJUN23.GMProject);
                }
                isWaiting = false;
            });
            if (!isWaiting)
                Console.WriteLine("Could not load project: " + projectYYP);

            while (isWaiting)
            {
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Same steps as LoadProjectLTS22, applied to the AUG23 namespace's types, with the same
        /// one-second polling wait.
        /// </summary>
        private static void LoadProjectAUG23(string _target, string projectYYP, List<string> resourceNames)
        {
            var projectDir = Path.GetDirectoryName(projectYYP);

            ResourcesAUG23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;
            isWaiting = ResourcesAUG23.ProjectInfo.LoadProject(projectYYP, false, (ResourcesAUG23.ResourceBase _project) =>
            {
                (_project as ResourcesAUG23.GMProject).isReadOnly = true;
                ResourcesAUG23.ProjectInfo.ImportLoad = false;
                List<ResourcesAUG23.ResourceBase> List = new List<ResourcesAUG23.ResourceBase>();
                foreach (var resourceName in resourceNames)
                {
                    var resource = (_project as ResourcesAUG23.GMProject).FindResourceByName(resourceName);
                    if (resource != null && !List.Contains(resource))
                    {
                        List.Add(resource);
                        foreach (var depRes in resource.GetDependentResources().ToList())
                        {
                            if (!List.Contains(depRes) && !(depRes is ResourcesAUG23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                List.Add(depRes);
                        }
                    }
                }
                ResourcesAUG23.GMFolder targetFolder = ResourcesAUG23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                if (List.Any())
                {
                    ResourcesAUG23.ProjectInfo.Current.ImportResources(List, _project as ResourcesAUG23.GMProject, targetFolder);
                }

                ResourcesAUG23.ProjectInfo.CloseProject(_project as ResourcesAUG23.GMProject);
                (_project as ResourcesAUG23.GMProject).Delete();
                isWaiting = false;
            }, null, (ResourcesAUG23.ResourceBase _project) =>
            {
                Console.WriteLine("ImportFromYY - project load failed");
                ResourcesAUG23.ProjectInfo.ImportLoad = false;
                if (_project != null)
                {
                    ResourcesAUG23.ProjectInfo.CloseProject(_project as ResourcesAUG23.GMProject);
                }
                isWaiting = false;
            });
            // Printed only when LoadProject returned false; in that case the poll loop below is
            // skipped entirely.
            if (!isWaiting)
                Console.WriteLine("Could not load project: " + projectYYP);

            while (isWaiting)
            {
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Same steps as LoadProjectLTS22, applied to the NOV23 namespace's types and its own
        /// ImportLoad flag.
        /// </summary>
        private static void LoadProjectNOV23(string _target, string projectYYP, List<string> resourceNames)
        {
            var projectDir = Path.GetDirectoryName(projectYYP);

            ResourcesNOV23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;
            isWaiting = ResourcesNOV23.ProjectInfo.LoadProject(projectYYP, false, (ResourcesNOV23.ResourceBase _project) =>
            {
                (_project as ResourcesNOV23.GMProject).isReadOnly = true;
                ResourcesNOV23.ProjectInfo.ImportLoad = false;
                List<ResourcesNOV23.ResourceBase> List = new List<ResourcesNOV23.ResourceBase>();
                foreach (var resourceName in resourceNames)
                {
                    var resource = (_project as ResourcesNOV23.GMProject).FindResourceByName(resourceName);
                    if (resource != null && !List.Contains(resource))
                    {
                        List.Add(resource);
                        foreach (var depRes in resource.GetDependentResources().ToList())
                        {
                            if (!List.Contains(depRes) && !(depRes is ResourcesNOV23.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                List.Add(depRes);
                        }
                    }
                }
                ResourcesNOV23.GMFolder targetFolder = ResourcesNOV23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                if (List.Any())
                {
                    ResourcesNOV23.ProjectInfo.Current.ImportResources(List, _project as ResourcesNOV23.GMProject, targetFolder);
                }

                // The source project is closed through the NOV23 ProjectInfo, the same one whose
                // Current receives the import.
                ResourcesNOV23.ProjectInfo.CloseProject(_project as ResourcesNOV23.GMProject);
                (_project as ResourcesNOV23.GMProject).Delete();
                isWaiting = false;
            }, null, (ResourcesNOV23.ResourceBase _project) =>
            {
                Console.WriteLine("ImportFromYY - project load failed");
                ResourcesNOV23.ProjectInfo.ImportLoad = false;
                if (_project != null)
                {
                    ResourcesNOV23.ProjectInfo.CloseProject(_project as ResourcesNOV23.GMProject);
                }
                isWaiting = false;
            });
            if (!isWaiting)
                Console.WriteLine("Could not load project: " + projectYYP);

            while (isWaiting)
            {
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Loads through LoadProjectOnTask and blocks on the returned task with Wait, instead of
        /// polling a flag like the other helpers. The success callback does the same read-only
        /// marking, collection, import, close and Delete, while the failure callback prints the
        /// serialiser exception message and clears ImportLoad without closing anything.
        /// </summary>
        private static void LoadProjectVERSIONED(string _target, string projectYYP, List<string> resourceNames)
        {
            var projectDir = Path.GetDirectoryName(projectYYP);

            SolbeTec.Resources.ProjectInfo.ImportLoad = true;
            var settings = new Resources.YYPSerialiser.SerialiserSettings(true, false, null);
            Resources.ProjectInfo.LoadProjectOnTask(projectYYP, false, settings, false, (_onSuccess) =>
            {
                // The loaded project arrives as the success result's Resource and is cast to
                // GMProject before use.
                Resources.GMProject _project = _onSuccess.Resource as Resources.GMProject;
                _project.isReadOnly = true;
                Resources.ProjectInfo.ImportLoad = false;
                List<Resources.ResourceBase> List = new List<Resources.ResourceBase>();
                foreach (var resourceName in resourceNames)
                {
                    var resource = _project.FindResourceByName(resourceName, null);
                    if (resource != null && !List.Contains(resource))
                    {
                        List.Add(resource);
                        foreach (var depRes in resource.GetDependentResources().ToList())
                        {
                            if (!List.Contains(depRes) && !(depRes is Resources.GMBaseGroup)) // metadata groups will have some ancestors that must already be in project and will confuse paths
                                List.Add(depRes);
                        }
                    }
                }

                Resources.GMFolder targetFolder = Resources.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                if (List.Any())
                {
                    Resources.ProjectInfo.Current.ImportResources(List, _project, targetFolder);
                }

                Resources.ProjectInfo.CloseProject(_project);
                _project.Delete();
            }, (_progress) =>
            {
            }, (_onFailed) =>
            {
                // The message includes the exception carried by the failure result, which the
                // other helpers do not report.
                Console.WriteLine("ImportFromYY - project load failed - " + _onFailed.SerialiseException.Message);
                Resources.ProjectInfo.ImportLoad = false;
            }).Wait();
        }

        #endregion

        #region Private

        /// <summary>
        /// Keys are compared case-insensitively, so sources and SOURCES both match. The table is
        /// static, so every instance of this command shares the same argument values. Only SOURCES
        /// is mandatory.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
        {
            { "SOURCES", CommandArg.Mandatory("Comma-separated paths to .YY files to import") },
            { "DESTINATION", CommandArg.Optional("Path to Project to Import into or omit for current Open project") },
            { "FOLDER", CommandArg.Optional("Folder Path to add resource to, or omit for root of project") },
        };

        #endregion
    }
}
