/*
 * Imports one or more .yy resource files, along with the resources they depend on, from the
 * projects that contain them into a destination project. The work is done by the resource library
 * selected by the global FORMAT argument. Execute checks the arguments, walks up from each source
 * path to the nearest folder holding a .yyp, and groups the resource names by that source project.
 * It also records for each project whether the file read last lacks a resourceVersion field or
 * fails to parse. It then makes sure a destination project is current, and either converts each
 * source project into a sibling '.converted' folder or loads it directly. The callback that
 * receives the source project copies the named resources into ProjectInfo.Current, closes that
 * project and calls Delete on it, and the per-format helpers block until that callback has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using GMTool.Commands;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using FileAPI = SolbeTec.FileAPI;
using Resources = SolbeTec.Resources;
using ResourcesLTS22 = SolbeTec.Resources;
using ResourcesJUN23 = SolbeTec.Resources;
using ResourcesAUG23 = SolbeTec.Resources;
using ResourcesNOV23 = SolbeTec.Resources;

namespace ProjectTool.Commands.Import
{
    /// <summary>
    /// Execute reads its inputs from the static mArgs table, so every instance of this command sees
    /// the same argument values.
    /// </summary>
    internal class ImportYYResource : ICommand
    {
        public string Description => "Import a resource .YY into the current or given project";
        public bool Parse(string[] _params) => false;
        public Dictionary<string, ICommand> Commands => null;
        /// <summary>
        /// Keys are matched ignoring case, so 'sources' and 'SOURCES' find the same entry. Only
        /// SOURCES is mandatory. DESTINATION may stay empty when a project is already current in
        /// the chosen format, and FOLDER picks the destination folder by its exact path string.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
        {
            { "SOURCES", CommandArg.Mandatory("Comma-separated paths to .YY files to import") },
            { "DESTINATION", CommandArg.Optional("Path to Project to Import into or omit for current Open project") },
            { "FOLDER", CommandArg.Optional("Folder Path to add resource to, or omit for root of project") }
        };
        /// <summary>
        /// Returns the same static table that Execute reads, so values set through Args are the
        /// ones Execute uses.
        /// </summary>
        public Dictionary<string, CommandArg> Args => mArgs;

        /// <summary>
        /// Runs synchronously and wraps its outcome in an already completed task: false as soon as
        /// a check fails, true once the loop over grouped projects finishes. Order matters here.
        /// Core resources are set up for the format before VerifyArgs inspects ProjectInfo.Current.
        /// The destination is also loaded before any source project, because the import callbacks
        /// write into ProjectInfo.Current.
        /// </summary>
        public Task<bool> Execute()
        {
            // arguments
            string folder = mArgs["FOLDER"].Value;
            // Entries are used exactly as split, without trimming, so 'a.yy,b.yy' gives two
            // sources. An empty SOURCES value gives one empty entry, which then fails the
            // extension check below.
            string[] sources = mArgs["SOURCES"].Value.Split(',');

            string targetYYP = mArgs["DESTINATION"].Value;
            // Uppercased so the switch statements and comparisons below match however the user
            // typed it; for example 'nov23' becomes 'NOV23'.
            string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
            
            // Must run before VerifyArgs, which reads ProjectInfo.Current for the chosen format.
            CoreResourcesSupport.SetupCoreResources(format);

            // Every source is checked for a .yy extension before any file is read, so one bad
            // entry stops the whole command with nothing imported. The comparison is uppercased,
            // so '.yy' passes as well.
            foreach (string source in sources)
            {
                if (Path.GetExtension(source).ToUpper() != ".YY")
                {
                    Console.WriteLine("Not a .YY file: " + source);
                    return Task.FromResult(false);
                }
            }

            // Continues only if a project is already current in the chosen format or a non-blank
            // DESTINATION was given.
            if (!VerifyArgs(format, targetYYP)) return Task.FromResult(false);

            // Maps each source project's full .yyp path to the resource names to import from it,
            // so several .yy files from one project share a single load.
            var projectsToOpen = new Dictionary<string, List<string>>();
            // Keyed by the same .yyp path. Each source overwrites its project's entry, so the file
            // processed last for a project decides whether that project goes through conversion.
            var requiresConversion = new Dictionary<string, bool>();

            foreach (string source in sources)
            {
                // The upward search starts at the folder holding the .yy file, and sourceRoot is
                // the point where it gives up.
                string projectPath = SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(source);
                string sourceRoot = SolbeTec.Core.Utils.FileAPIPath.GetPathRoot(source);

                // A missing file aborts the whole command, even if earlier sources were already
                // grouped.
                if (!File.Exists(source))
                {
                    Console.WriteLine("Resource does not exist: " + source);
                    return Task.FromResult(false);
                }

                DirectoryInfo di = new DirectoryInfo(projectPath);

                // keep popping a folder off the source path until we reach a directory containing a project file.
                while (!di.GetFiles("*.yyp").Any() && projectPath != sourceRoot)
                {
                    // For C:/Game/sprites/spr_a/spr_a.yy the walk checks C:/Game/sprites/spr_a,
                    // then C:/Game/sprites, then C:/Game, and stops at C:/Game if that folder
                    // holds a .yyp.
                    projectPath = SolbeTec.Core.Utils.FileAPIPath.GetDirectoryName(projectPath);
                    di = new DirectoryInfo(projectPath);
                }

                // Reaching the root counts as not found. Because the loop also stops there, a .yyp
                // sitting directly in the root folder is never accepted.
                if (sourceRoot == projectPath)
                {
                    Console.WriteLine("Could not find project YYP for " + source);
                    return Task.FromResult(false);
                }

                // From here on projectPath is the full path of the .yyp file rather than its
                // folder. If a folder holds several .yyp files, the first one enumerated is used.
                projectPath = di.GetFiles("*.yyp").First().FullName;
                Console.WriteLine("Found Project - " + projectPath + " - for resource - " + source);

                // load resources
                List<string> items = null;
                // Reuses the list already collected for this project, so names from several
                // sources accumulate under one key.
                if (!projectsToOpen.TryGetValue(projectPath, out items))
                {
                    items = new List<string>();
                }

                // Only the top-level name and resourceVersion keys of the resource JSON are used.
                string jsonText = File.ReadAllText(source);
                try
                {
                    // Deserialised into a plain dictionary, so the file is read without any of the
                    // format's resource classes.
                    Dictionary<string, object> jsonDictionary =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText);
                    // A missing name key throws and lands in the catch below. A name that is not a
                    // JSON string becomes null through the as cast.
                    items.Add(jsonDictionary["name"] as string);
                    // A file without a resourceVersion key marks its project as needing conversion
                    // before its resources can be read.
                    requiresConversion[projectPath] = !jsonDictionary.ContainsKey("resourceVersion");
                }
                catch (Exception ex)
                {
                    Log.WriteLine(eLog.Default, "Parse error loading " + source + " - " + ex.Message);
                    // A file that cannot be parsed adds no name, but it still forces conversion
                    // and still registers its project below, possibly with an empty name list.
                    requiresConversion[projectPath] = true;
                }

                projectsToOpen[projectPath] = items;
            }

            bool foundResources = projectsToOpen.Any();

            if (!foundResources)
            {
                Console.WriteLine("Could not find resources in found projects");
                return Task.FromResult(false);
            }

            // Loads the destination only when nothing is current for this format, so an already
            // open project takes priority over DESTINATION. VerifyArgs has made sure that at least
            // one of the two exists.
            switch (format)
            {
                case "LTS22":
                    if (ResourcesLTS22.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectLTS22(targetYYP);
                    }

                    break;

                case "JUN23":
                    if (ResourcesJUN23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectJUN23(targetYYP);
                    }

                    break;
                case "AUG23":
                    if (ResourcesAUG23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectAUG23(targetYYP);
                    }

                    break;
                case "NOV23":
                    if (ResourcesNOV23.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectNOV23(targetYYP);
                    }

                    break;
                case "VERSIONED":
                    if (Resources.ProjectInfo.Current == null)
                    {
                        CoreResourcesSupport.LoadProjectVERSIONED(targetYYP);
                    }

                    break;
            }

            // Each source project is handled in turn. A project that cannot be opened for
            // conversion returns false and leaves later projects unprocessed, while resources from
            // earlier projects have already been imported.
            foreach (var pair in projectsToOpen)
            {
                string targetPath = pair.Key;
                var resourceNames = pair.Value;

                // The conversion path opens the source through the IDE layer and writes a
                // converted copy. The other path loads the .yyp directly through the format's
                // ProjectInfo.
                if (requiresConversion[targetPath])
                {
                    // The output folder is named after the full .yyp path plus '.converted'. For
                    // C:/Game/Game.yyp that is C:/Game/Game.yyp.converted, and Begin below targets
                    // C:/Game/Game.yyp.converted/Game.yyp.
                    Directory.CreateDirectory(targetPath + ".converted");

                    // The file system, resource manager and language tables are initialised for
                    // every project that needs conversion. They are torn down with FileSystem.Quit
                    // after that project, so each conversion starts from a fresh set-up.
                    FileSystem.Initialise(new FileSystem_Local(new FileAPI.AsyncQueue(8)));
                    SolbeTec.MVC.ResourceManager.Initialise();
                    Language.Initialise();
                    // Language definitions are discovered in the Formats folder under the program
                    // path, and English is selected before the project is opened.
                    Language.DiscoverLanguages(System.IO.Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
                    SolbeTec.Core.Utils.Language.Select("English");

                    // Conversion starts only after OpenProject succeeds. Each format case hands
                    // Begin the output path and the matching local callback below, which captures
                    // resourceNames and folder from this iteration.
                    if (IDE.OpenProject(targetPath, false))
                    {
                        switch (format)
                        {
                            case "LTS22":
                                ResourcesLTS22.ProjectConversion.Begin(Path.Combine(targetPath + ".converted",
                                    Path.GetFileName(targetPath)), false, false,
                                    OnConvertComplete_LTS22);
                                break;
                            case "JUN23":
                                ResourcesJUN23.ProjectConversion.Begin(Path.Combine(targetPath + ".converted",
                                    Path.GetFileName(targetPath)), false, false,
                                    OnConvertComplete_JUN23);
                                break;                            
                            case "AUG23":
                                ResourcesAUG23.ProjectConversion.Begin(Path.Combine(targetPath + ".converted",
                                    Path.GetFileName(targetPath)), false, false,
                                    OnConvertComplete_AUG23);
                                break;
                            case "NOV23":
                                ResourcesNOV23.ProjectConversion.Begin(Path.Combine(targetPath + ".converted",
                                    Path.GetFileName(targetPath)), false, false,
                                    OnConvertComplete_NOV23);
                                break;
                            case "VERSIONED":
                                Resources.ProjectConversion.Begin(Path.Combine(targetPath + ".converted",
                                    Path.GetFileName(targetPath)), false, false,
                                    OnConvertComplete_VERSIONED);
                                break;
                        }

                        // Closes the source project in both the MVC resource manager and the IDE
                        // model manager after Begin has been called.
                        SolbeTec.MVC.ResourceManager.CloseProject();
                        // shutdown the resource manager
                        IDE.ms_ModelManager.CloseProject();
                    }
                    else
                    {
                        Console.WriteLine("Could not Open/Convert Project: " + targetPath);
                        // The failure path releases the IDE project and the file system before
                        // returning, the same teardown the success path does just below.
                        IDE.CloseMVCProject();
                        FileSystem.Quit();
                        return Task.FromResult(false);
                    }

                    IDE.CloseMVCProject();
                    FileSystem.Quit();

                    // Receives the converted source project and marks it read-only. It then
                    // collects the requested resources and their dependencies, imports them into
                    // ProjectInfo.Current under the FOLDER folder, and finally closes the source
                    // project and calls Delete on it. The other format callbacks repeat these
                    // steps with their own types.
                    void OnConvertComplete_LTS22(ResourcesLTS22.GMProject _project, bool _success)
                    {
                        _project.isReadOnly = true;
                        List<ResourcesLTS22.ResourceBase> itemsToImport = new List<ResourcesLTS22.ResourceBase>();
                        foreach (var resourceName in resourceNames)
                        {
                            // A name the converted project does not contain returns null and is
                            // skipped without a message.
                            ResourcesLTS22.ResourceBase resource = _project.FindResourceByName(resourceName);

                            // The Contains check keeps each resource once. A named resource that
                            // was already pulled in as a dependency of an earlier name is skipped
                            // here, and its own dependencies are not gathered again.
                            if (resource != null && !itemsToImport.Contains(resource))
                            {
                                itemsToImport.Add(resource);
                                // Only the dependencies returned for this named resource are
                                // added, without descending into theirs. Group resources
                                // (GMBaseGroup) are left out, so folders are not imported as
                                // items.
                                var deps = resource.GetDependentResources().ToList();
                                foreach (var dep in deps)
                                {
                                    if (!itemsToImport.Contains(dep) && !(dep is ResourcesLTS22.GMBaseGroup))
                                    {
                                        itemsToImport.Add(dep);
                                    }
                                }
                            }
                        }

                        // The destination is the first folder of Current whose GetPath equals
                        // FOLDER exactly. When none matches, target is null and is passed on
                        // unchanged.
                        var target = ResourcesLTS22.ProjectInfo.Current.Folders.Find(_x =>
                            _x.GetPath() == folder);
                        // When none of the names were found, nothing is imported, but the source
                        // project is still closed below.
                        if (itemsToImport.Any())
                        {
                            // The LTS22 ImportResources takes four arguments; the later formats
                            // pass an extra false.
                            ResourcesLTS22.ProjectInfo.Current.ImportResources(itemsToImport, _project, target, null);
                        }

                        ResourcesLTS22.ProjectInfo.CloseProject(_project);
                        _project.Delete();
                    }

                    // Same steps as the LTS22 callback, using the JUN23 types and the
                    // five-argument ImportResources.
                    void OnConvertComplete_JUN23(ResourcesJUN23.GMProject _project, bool _success)
                    {
                        _project.isReadOnly = true;
                        List<ResourcesJUN23.ResourceBase> itemsToImport = new List<ResourcesJUN23.ResourceBase>();
                        foreach (var resourceName in resourceNames)
                        {
                            ResourcesJUN23.ResourceBase resource = _project.FindResourceByName(resourceName);

                            if (resource != null && !itemsToImport.Contains(resource))
                            {
                                itemsToImport.Add(resource);
                                var deps = resource.GetDependentResources().ToList();
                                foreach (var dep in deps)
                                {
                                    if (!itemsToImport.Contains(dep) && !(dep is ResourcesJUN23.GMBaseGroup))
                                    {
                                        itemsToImport.Add(dep);
                                    }
                                }
                            }
                        }

                        var target = ResourcesJUN23.ProjectInfo.Current.Folders.Find(_x =>
                            _x.GetPath() == folder);
                        if (itemsToImport.Any())
                        {
                            ResourcesJUN23.ProjectInfo.Current.ImportResources(itemsToImport, _project, target, null,
                                false);
                        }

                        ResourcesJUN23.ProjectInfo.CloseProject(_project);
                        _project.Delete();
                    }

                    // Same steps as the LTS22 callback, using the AUG23 types.
                    void OnConvertComplete_AUG23(ResourcesAUG23.GMProject _project, bool _success)
                    {
                        _project.isReadOnly = true;
                        List<ResourcesAUG23.ResourceBase> itemsToImport = new List<ResourcesAUG23.ResourceBase>();
                        foreach (var resourceName in resourceNames)
                        {
                            ResourcesAUG23.ResourceBase resource = _project.FindResourceByName(resourceName);

                            if (resource != null && !itemsToImport.Contains(resource))
                            {
                                itemsToImport.Add(resource);
                                var deps = resource.GetDependentResources().ToList();
                                foreach (var dep in deps)
                                {
                                    if (!itemsToImport.Contains(dep) && !(dep is ResourcesAUG23.GMBaseGroup))
                                    {
                                        itemsToImport.Add(dep);
                                    }
                                }
                            }
                        }

                        var target = ResourcesAUG23.ProjectInfo.Current.Folders.Find(_x =>
                            _x.GetPath() == folder);
                        if (itemsToImport.Any())
                        {
                            ResourcesAUG23.ProjectInfo.Current.ImportResources(itemsToImport, _project, target, null,
                                false);
                        }

                        ResourcesAUG23.ProjectInfo.CloseProject(_project);
                        _project.Delete();
                    }

                    // Same steps as the LTS22 callback, using the NOV23 types.
                    void OnConvertComplete_NOV23(ResourcesNOV23.GMProject _project, bool _success)
                    {
                        _project.isReadOnly = true;
                        List<ResourcesNOV23.ResourceBase> itemsToImport = new List<ResourcesNOV23.ResourceBase>();
                        foreach (var resourceName in resourceNames)
                        {
                            ResourcesNOV23.ResourceBase resource = _project.FindResourceByName(resourceName);

                            if (resource != null && !itemsToImport.Contains(resource))
                            {
                                itemsToImport.Add(resource);
                                var deps = resource.GetDependentResources().ToList();
                                foreach (var dep in deps)
                                {
                                    if (!itemsToImport.Contains(dep) && !(dep is ResourcesNOV23.GMBaseGroup))
                                    {
                                        itemsToImport.Add(dep);
                                    }
                                }
                            }
                        }

                        var target = ResourcesNOV23.ProjectInfo.Current.Folders.Find(_x =>
                            _x.GetPath() == folder);
                        if (itemsToImport.Any())
                        {
                            ResourcesNOV23.ProjectInfo.Current.ImportResources(itemsToImport, _project, target, null,
                                false);
                        }

                        ResourcesNOV23.ProjectInfo.CloseProject(_project);
                        _project.Delete();
                    }

                    // Same steps as the LTS22 callback, using the base Resources types.
                    void OnConvertComplete_VERSIONED(Resources.GMProject _project, bool _success)
                    {
                        _project.isReadOnly = true;
                        List<Resources.ResourceBase> itemsToImport = new List<Resources.ResourceBase>();
                        foreach (var resourceName in resourceNames)
                        {
                            Resources.ResourceBase resource = _project.FindResourceByName(resourceName);

                            if (resource != null && !itemsToImport.Contains(resource))
                            {
                                itemsToImport.Add(resource);
                                var deps = resource.GetDependentResources().ToList();
                                foreach (var dep in deps)
                                {
                                    if (!itemsToImport.Contains(dep) && !(dep is Resources.GMBaseGroup))
                                    {
                                        itemsToImport.Add(dep);
                                    }
                                }
                            }
                        }

                        var target = Resources.ProjectInfo.Current.Folders.Find(_x =>
                            _x.GetPath() == folder);
                        if (itemsToImport.Any())
                        {
                            Resources.ProjectInfo.Current.ImportResources(itemsToImport, _project, target, null, false);
                        }

                        Resources.ProjectInfo.CloseProject(_project);
                        _project.Delete();
                    }
                }
                else
                {
                    // Projects that need no conversion are loaded straight from their .yyp by the
                    // format's helper, which returns only after its callback path ends. A format
                    // with no matching case does nothing here.
                    switch (format)
                    {
                        case "LTS22":
                            LoadProjectLTS22(folder, targetPath, resourceNames);
                            break;
                        case "JUN23":
                            LoadProjectJUN23(folder, targetPath, resourceNames);
                            break;
                        case "AUG23":
                            LoadProjectAUG23(folder, targetPath, resourceNames);
                            break;
                        case "NOV23":
                            LoadProjectNOV23(folder, targetPath, resourceNames);
                            break;
                        case "VERSIONED":
                            LoadProjectVERSIONED(folder, targetPath, resourceNames);
                            break;
                    }
                    
                }
            }

            // Reached once the loop finishes. A direct load that fails only prints a message
            // inside its helper and still ends here with true.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Loads the source project with ImportLoad set and imports the requested resources into
        /// ProjectInfo.Current from the success callback. It then polls once a second until either
        /// callback clears isWaiting. LoadProject's return value is stored in isWaiting, so a false
        /// return skips the wait and prints that the project could not be loaded.
        /// </summary>
        private static void LoadProjectLTS22(string _target, string projectYYP, List<string> resourceNames)
        {
            string targetDir = Path.GetDirectoryName(projectYYP);

            // ImportLoad is raised only for this load; both the success and the failure callback
            // reset it.
            ResourcesLTS22.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;

            // The third delegate argument of LoadProject is passed as null.
            isWaiting = ResourcesLTS22.ProjectInfo.LoadProject(projectYYP, false,
                new ResourcesLTS22.ResourceBase.OnLoadSaveSuccess(_project =>
                {
                    (_project as ResourcesLTS22.GMProject).isReadOnly = true;
                    ResourcesLTS22.ProjectInfo.ImportLoad = false;

                    List<ResourcesLTS22.ResourceBase> itemsToImport = new List<ResourcesLTS22.ResourceBase>();
                    foreach (var resourceName in resourceNames)
                    {
                        ResourcesLTS22.ResourceBase resource =
                            (_project as ResourcesLTS22.GMProject).FindResourceByName(resourceName);

                        if (resource != null && !itemsToImport.Contains(resource))
                        {
                            itemsToImport.Add(resource);
                            var deps = resource.GetDependentResources().ToList();
                            foreach (var dep in deps)
                            {
                                if (!itemsToImport.Contains(dep) && !(dep is ResourcesLTS22.GMBaseGroup))
                                {
                                    itemsToImport.Add(dep);
                                }
                            }
                        }
                    }

                    // _target holds the FOLDER argument and is matched with the same exact GetPath
                    // comparison the conversion callbacks use.
                    var target = ResourcesLTS22.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                    if (itemsToImport.Any())
                        ResourcesLTS22.ProjectInfo.Current.ImportResources(itemsToImport, _project as ResourcesLTS22.GMProject, target, null);

                    ResourcesLTS22.ProjectInfo.CloseProject(_project as ResourcesLTS22.GMProject);
                    _project.Delete();
                    // Clearing the flag releases the polling loop at the end of the method.
                    isWaiting = false;
                }),
                null,
                new ResourcesLTS22.ResourceBase.OnLoadSaveFailed(_project =>
                {
                    Console.WriteLine("ImportFromYY - project load failed");
                    ResourcesLTS22.ProjectInfo.ImportLoad = false;

                    // The failed callback may be given null, so it closes only a project it
                    // actually received.
                    if (_project != null)
                        ResourcesLTS22.ProjectInfo.CloseProject(_project as ResourcesLTS22.GMProject);

                    isWaiting = false;
                })
            );

            if (!isWaiting)
            {
                Console.WriteLine("Could not load project: " + projectYYP);
            }

            // Blocks the command's thread until one of the callbacks clears the flag; if neither
            // runs, this loop keeps sleeping.
            while (isWaiting)
                Thread.Sleep(1000);
        }


        /// <summary>
        /// Same flow as LoadProjectLTS22 with the JUN23 types, passing an extra false to
        /// ImportResources.
        /// </summary>
        private static void LoadProjectJUN23(string _target, string projectYYP, List<string> resourceNames)
        {
            string targetDir = Path.GetDirectoryName(projectYYP);

            ResourcesJUN23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;

            isWaiting = ResourcesJUN23.ProjectInfo.LoadProject(projectYYP, false,
                new ResourcesJUN23.ResourceBase.OnLoadSaveSuccess(_project =>
                {
                    (_project as ResourcesJUN23.GMProject).isReadOnly = true;
                    ResourcesJUN23.ProjectInfo.ImportLoad = false;
                    List<ResourcesJUN23.ResourceBase> itemsToImport = new List<ResourcesJUN23.ResourceBase>();
                    foreach (var resourceName in resourceNames)
                    {
                        ResourcesJUN23.ResourceBase resource =
                            (_project as ResourcesJUN23.GMProject).FindResourceByName(resourceName);

                        if (resource != null && !itemsToImport.Contains(resource))
                        {
                            itemsToImport.Add(resource);
                            var deps = resource.GetDependentResources().ToList();
                            foreach (var dep in deps)
                            {
                                if (!itemsToImport.Contains(dep) && !(dep is ResourcesJUN23.GMBaseGroup))
                                {
                                    itemsToImport.Add(dep);
                                }
                            }
                        }
                    }

                    var target = ResourcesJUN23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                    if (itemsToImport.Any())
                        ResourcesJUN23.ProjectInfo.Current.ImportResources(itemsToImport, _project as ResourcesJUN23.GMProject, target, null, false);

                    ResourcesJUN23.ProjectInfo.CloseProject(_project as ResourcesJUN23.GMProject);
                    _project.Delete();
                    isWaiting = false;
                }),
                null,
                new ResourcesJUN23.ResourceBase.OnLoadSaveFailed(_project =>
                {
                    Console.WriteLine("ImportFromYY - project load failed");
                    ResourcesJUN23.ProjectInfo.ImportLoad = false;

                    if (_project != null)
                        ResourcesJUN23.ProjectInfo.CloseProject(_project as ResourcesJUN23.GMProject);

                    isWaiting = false;
                })
            );

            if (!isWaiting)
            {
                Console.WriteLine("Could not load project: " + projectYYP);
            }

            while (isWaiting)
                Thread.Sleep(1000);
        }

        /// <summary>
        /// Same flow as LoadProjectLTS22 with the AUG23 types, passing an extra false to
        /// ImportResources.
        /// </summary>
        private static void LoadProjectAUG23(string _target, string projectYYP, List<string> resourceNames)
        {
            string targetDir = Path.GetDirectoryName(projectYYP);

            ResourcesAUG23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;

            isWaiting = ResourcesAUG23.ProjectInfo.LoadProject(projectYYP, false,
                new ResourcesAUG23.ResourceBase.OnLoadSaveSuccess(_project =>
                {
                    (_project as ResourcesAUG23.GMProject).isReadOnly = true;
                    ResourcesAUG23.ProjectInfo.ImportLoad = false;
                    List<ResourcesAUG23.ResourceBase> itemsToImport = new List<ResourcesAUG23.ResourceBase>();
                    foreach (var resourceName in resourceNames)
                    {
                        ResourcesAUG23.ResourceBase resource =
                            (_project as ResourcesAUG23.GMProject).FindResourceByName(resourceName);

                        if (resource != null && !itemsToImport.Contains(resource))
                        {
                            itemsToImport.Add(resource);
                            var deps = resource.GetDependentResources().ToList();
                            foreach (var dep in deps)
                            {
                                if (!itemsToImport.Contains(dep) && !(dep is ResourcesAUG23.GMBaseGroup))
                                {
                                    itemsToImport.Add(dep);
                                }
                            }
                        }
                    }

                    var target = ResourcesAUG23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                    if (itemsToImport.Any())
                        ResourcesAUG23.ProjectInfo.Current.ImportResources(itemsToImport, _project as ResourcesAUG23.GMProject, target, null, false);

                    ResourcesAUG23.ProjectInfo.CloseProject(_project as ResourcesAUG23.GMProject);
                    _project.Delete();
                    isWaiting = false;
                }),
                null,
                new ResourcesAUG23.ResourceBase.OnLoadSaveFailed(_project =>
                {
                    Console.WriteLine("ImportFromYY - project load failed");
                    ResourcesAUG23.ProjectInfo.ImportLoad = false;

                    if (_project != null)
                        ResourcesAUG23.ProjectInfo.CloseProject(_project as ResourcesAUG23.GMProject);

                    isWaiting = false;
                })
            );

            if (!isWaiting)
            {
                Console.WriteLine("Could not load project: " + projectYYP);
            }

            while (isWaiting)
                Thread.Sleep(1000);
        }

        /// <summary>
        /// Same flow as LoadProjectLTS22 with the NOV23 types, passing an extra false to
        /// ImportResources.
        /// </summary>
        private static void LoadProjectNOV23(string _target, string projectYYP, List<string> resourceNames)
        {
            string targetDir = Path.GetDirectoryName(projectYYP);

            ResourcesNOV23.ProjectInfo.ImportLoad = true;
            bool isWaiting = true;

            isWaiting = ResourcesNOV23.ProjectInfo.LoadProject(projectYYP, false,
                new ResourcesNOV23.ResourceBase.OnLoadSaveSuccess(_project =>
                {
                    (_project as ResourcesNOV23.GMProject).isReadOnly = true;
                    ResourcesNOV23.ProjectInfo.ImportLoad = false;
                    List<ResourcesNOV23.ResourceBase> itemsToImport = new List<ResourcesNOV23.ResourceBase>();
                    foreach (var resourceName in resourceNames)
                    {
                        ResourcesNOV23.ResourceBase resource =
                            (_project as ResourcesNOV23.GMProject).FindResourceByName(resourceName);

                        if (resource != null && !itemsToImport.Contains(resource))
                        {
                            itemsToImport.Add(resource);
                            var deps = resource.GetDependentResources().ToList();
                            foreach (var dep in deps)
                            {
                                if (!itemsToImport.Contains(dep) && !(dep is ResourcesNOV23.GMBaseGroup))
                                {
                                    itemsToImport.Add(dep);
                                }
                            }
                        }
                    }

                    var target = ResourcesNOV23.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                    if (itemsToImport.Any())
                        ResourcesNOV23.ProjectInfo.Current.ImportResources(itemsToImport, _project as ResourcesNOV23.GMProject, target, null, false);

                    ResourcesNOV23.ProjectInfo.CloseProject(_project as ResourcesNOV23.GMProject);
                    _project.Delete();
                    isWaiting = false;
                }),
                null,
                new ResourcesNOV23.ResourceBase.OnLoadSaveFailed(_project =>
                {
                    Console.WriteLine("ImportFromYY - project load failed");
                    ResourcesNOV23.ProjectInfo.ImportLoad = false;

                    if (_project != null)
                        ResourcesNOV23.ProjectInfo.CloseProject(_project as ResourcesNOV23.GMProject);

                    isWaiting = false;
                })
            );

            if (!isWaiting)
            {
                Console.WriteLine("Could not load project: " + projectYYP);
            }

            while (isWaiting)
                Thread.Sleep(1000);
        }
        /// <summary>
        /// Uses the task-based loader instead of a polling flag. LoadProjectOnTask gets serialiser
        /// settings, a progress callback that does nothing, and success and failure callbacks. Wait
        /// blocks until the returned task completes, and the success callback receives a wrapper
        /// whose Resource holds the loaded GMProject.
        /// </summary>
        private static void LoadProjectVERSIONED(string _target, string projectYYP, List<string> resourceNames)
        {
            string targetDir = Path.GetDirectoryName(projectYYP);

            Resources.ProjectInfo.ImportLoad = true;

            Resources.YYPSerialiser.SerialiserSettings ss = new Resources.YYPSerialiser.SerialiserSettings(true, false,
                null, false);
            Resources.ProjectInfo.LoadProjectOnTask(projectYYP, false, ss, false,
                new Resources.ResourceBase.OnLoadSuccess(_project =>
                {
                    Resources.GMProject project = _project.Resource as Resources.GMProject;
                    project.isReadOnly = true;
                    Resources.ProjectInfo.ImportLoad = false;
                    List<Resources.ResourceBase> itemsToImport = new List<Resources.ResourceBase>();
                    foreach (var resourceName in resourceNames)
                    {
                        Resources.ResourceBase resource =
                            project.FindResourceByName(resourceName);

                        if (resource != null && !itemsToImport.Contains(resource))
                        {
                            itemsToImport.Add(resource);
                            var deps = resource.GetDependentResources().ToList();
                            foreach (var dep in deps)
                            {
                                if (!itemsToImport.Contains(dep) && !(dep is Resources.GMBaseGroup))
                                {
                                    itemsToImport.Add(dep);
                                }
                            }
                        }
                    }

                    // The destination folder is chosen by the same exact path match as in the
                    // other formats, and target stays null when nothing matches.
                    var target = Resources.ProjectInfo.Current.Folders.Find(_x => _x.GetPath() == _target);
                    if (itemsToImport.Any())
                        Resources.ProjectInfo.Current.ImportResources(itemsToImport, project, target, null, false);

                    // No flag needs clearing here, because Wait returns once the task does.
                    Resources.ProjectInfo.CloseProject(project);
                    project.Delete();
                }),
                new Resources.ResourceBase.OnProgressBarUpdate(_progress => { }),
                new Resources.ResourceBase.OnLoadFailed(_failed =>
                {
                    // Reports the serialiser's exception message and resets ImportLoad; nothing is
                    // imported on this path.
                    Console.WriteLine("ImportFromYY - project load failed - " +
                                      _failed.SerialiseException.Message);
                    Resources.ProjectInfo.ImportLoad = false;
                })
            ).Wait();
        }

        /// <summary>
        /// Checks only that an import target exists for the selected format: either
        /// ProjectInfo.Current is already set or DESTINATION is non-blank. An empty or
        /// whitespace-only DESTINATION counts as missing, so for a format like LTS22 with no
        /// current project, a blank DESTINATION returns false.
        /// </summary>
        private bool VerifyArgs(string format, string targetYYP)
        {
            if (format == "VERSIONED")
            {
                if (Resources.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(targetYYP))
                {
                    Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                    return false;
                }
            }
            else if (format == "LTS22")
            {
                if (ResourcesLTS22.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(targetYYP))
                {
                    Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                    return false;
                }
            }
            else if (format == "JUN23")
            {
                if (ResourcesJUN23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(targetYYP))
                {
                    Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                    return false;
                }
            }
            else if (format == "AUG23")
            {
                if (ResourcesAUG23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(targetYYP))
                {
                    Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                    return false;
                }
            }
            else if (format == "NOV23")
            {
                if (ResourcesNOV23.ProjectInfo.Current == null && string.IsNullOrWhiteSpace(targetYYP))
                {
                    Console.WriteLine("Need a project to import to. Specify Destination or Open one first.");
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Format unrecognised: " + format);
            }

            return true;
        }
    }
}
