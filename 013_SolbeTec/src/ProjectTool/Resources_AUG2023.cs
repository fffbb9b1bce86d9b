/*
 * Implements the AUG23 project format and its IProject wrapper on top of Format23. The format
 * accepts .yyp files whose recorded version lies from 10 up to its own version 17. Before loading,
 * creating or importing, it runs one-time setup of the resource library's file, message and
 * resource registries and switches JSON output to the downgraded form. Loading, saving and
 * creating go through ProjectInfo and GMProject, with asynchronous loads and saves turned into
 * blocking calls by polling flags set in callbacks. Export produces either a marketplace package
 * or a zipped .yyz copy of the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using PackageInfo = SolbeTec.Plugins.MiscPlugins.MarketplacePackage.PackageInfo;
using ResourceBase = SolbeTec.Resources.ResourceBase;

namespace ProjectTool {
    /// <summary>
    /// Behaves the same as JUN23Project, but is tied to AUG23Format so Save and Format() match this
    /// format.
    /// </summary>
    public class AUG23Project : IProject {
        readonly SolbeTec.Resources.GMProject mProject;
        readonly AUG23Format mFormat;
        public AUG23Project(AUG23Format _format, SolbeTec.Resources.GMProject _project) {
            this.mProject = _project;
            this.mFormat = _format;
        }
        public string GetPath() => SolbeTec.Resources.ProjectInfo.GetProjectPath(mProject);
        public bool IsValid() => mProject != null;
        public bool Close() {
            if (SolbeTec.Resources.ProjectInfo.Current != null) {
                mProject.Watcher.StopWatching();
                SolbeTec.Resources.ProjectInfo.CloseProject(mProject);
                SolbeTec.Resources.ProjectInfo.Current.Delete();
                SolbeTec.Resources.ProjectInfo.Current = null;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves and renames the project when given a new path, then blocks on FullSave until its
        /// success or failure callback fires. Returns true only on the success callback.
        /// </summary>
        public bool Save(string _path) {
            bool isSaved = false;
            bool success = false;
            if (!string.IsNullOrWhiteSpace(_path) && _path != GetPath()) {
                string baseName = Path.GetFileNameWithoutExtension(_path);
                this.mProject.SaveAs(Path.GetDirectoryName(_path), null);
                SolbeTec.Resources.ProjectInfo.ChangeProjectPath(mProject, _path);
                if (!string.Equals(baseName, mProject.name, StringComparison.OrdinalIgnoreCase)) {
                    var orderFile = Path.Combine(Path.GetDirectoryName(_path), mProject.name + ".resource_order");
                    if (File.Exists(orderFile)) {
                        File.Delete(orderFile);
                    }
                }
                mProject.name = baseName;
            }
            Console.Write("Saving...");
            this.mProject.FullSave(
                (ResourceBase _res) => {
                    Console.WriteLine("Success");
                    isSaved = true;
                    success = true;
                },
                (ResourceBase _res, float _progress) => {
                    Console.Write(".");
                },
                (ResourceBase _res) => {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            while (!isSaved) {
                System.Threading.Thread.Sleep(1);
            }
            return success;
        }
        public IProjectFormat Format() {
            return mFormat;
        }
        public GMProject Project() { return mProject; }
    }

    public class AUG23Format : Format23 {
        /// <summary>
        /// Records that the one-time registry setup in Setup has already run for this instance.
        /// </summary>
        bool IsSetup = false;
        public override string FormatName() => "AUG23";
        public override int FormatVersion() => 17;

        /// <summary>
        /// Non-.yyp paths are rejected with a console note. A .yyp with recorded version 12 loads,
        /// while 9 or 18 does not.
        /// </summary>
        public override bool CanLoad(string _filepath) {
            if (!base.CanLoad(_filepath)) {
                Console.WriteLine("The project at '{0}' cannot be loaded as AUG-23", _filepath);
                return false;
            }
            var format = ProjectLoader.ProjectVersion(_filepath);
            return this.FormatVersion() >= format && format >= 10;
        }

        public override bool CanEdit() => true;
        /// <summary>
        /// Setup must come first because base.Load ends in LoadYYP, which needs the resource
        /// registries.
        /// </summary>
        public override LoadResult Load(string _path) {
            Setup();
            // A non-blank project path, as left by an earlier MVC or GMX load, starts a project
            // conversion before the load.
            if (!string.IsNullOrWhiteSpace(SolbeTec.DefaultMacros.ProjectFullFilePath)) {
                ProjectConversion.Begin(_path, true);
            }
            return base.Load(_path);
        }

        /// <summary>
        /// Blocks until the asynchronous load reports back. Returns null when loading does not
        /// start, fails, or yields something that is not a GMProject.
        /// </summary>
        public override IProject LoadYYP(string _path) {
            SolbeTec.Resources.GMProject project = null;
            bool isLoaded = false;
            Console.Write("Loading...");
            if (SolbeTec.Resources.ProjectInfo.LoadProject(_path, true,
                    (ResourceBase _res) => {
                        Console.WriteLine("Success");
                        // The as-cast leaves project null for any other resource type, which
                        // becomes a null return below.
                        project = _res as GMProject;
                        isLoaded = true;
                    },
                    (ResourceBase _res, float _progress) => {
                        Console.Write(".");
                    },
                    (ResourceBase _res) => {
                        Console.WriteLine("Failed");
                        isLoaded = true;
                    })) {
                // Waiting happens only if LoadProject reported that loading started; otherwise no
                // callback is awaited.
                while (!isLoaded) {
                    System.Threading.Thread.Sleep(1);
                }
            }
            if (project != null) return new AUG23Project(this, project);
            return null;
        }
        /// <summary>
        /// Builds the project only in memory and registers it as current with the given path;
        /// nothing is written to disk here.
        /// </summary>
        public override IProject Create(string _name, string _path) {
            Setup();
            var project = new GMProject();
            project.name = _name;
            // The project refers to itself as its owning project.
            project.project = project;
            // Each new project gets a "Default" texture group and an "audiogroup_default" audio
            // group, both added as resources and placed in storage.
            var defTexGroup = new GMTextureGroup() { name = "Default" };
            project.AddResource(defTexGroup);
            project.AddResourceToStorage(defTexGroup, true);
            var defAudGroup = new GMAudioGroup() { name = "audiogroup_default" };
            project.AddResource(defAudGroup);
            project.AddResourceToStorage(defAudGroup, true);
            SolbeTec.Resources.ProjectInfo.AddProject(project);
            SolbeTec.Resources.ProjectInfo.AddProjectPath(project, _path);
            SolbeTec.Resources.ProjectInfo.SetProjectAsCurrent(project);
            return new AUG23Project(this, project);
        }
        /// <summary>
        /// Imports the package through the MVC package importer, then shuts down the MVC project
        /// and file system it set up. The returned wrapper holds whatever ProjectInfo.Current is
        /// after the import.
        /// </summary>
        public override IProject Import(PackageInfo _pInfo, string _filepath) {
            Setup();
            SolbeTec.FileAPI.FileSystem.Initialise(new SolbeTec.FileAPI.FileSystem_Local(new SolbeTec.FileAPI.AsyncQueue(8)));
            SolbeTec.MVC.ResourceManager.Initialise();
            SolbeTec.MVC.ModelBase.Initialise();
            SolbeTec.TextEditorManager.Initialise();
            SolbeTec.Core.Utils.MacroExpansion.Initialise();
            SolbeTec.Core.Utils.Language.Initialise();
            // A null ProgramPath is replaced by an empty string so Path.Combine does not throw.
            SolbeTec.Core.Utils.Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats"));
            SolbeTec.Core.Utils.Language.Select("English");
            var importer = new PackageImporter();
            importer.ImportPackage(_pInfo, true, null, _filepath, true);
            SolbeTec.IDE.CloseMVCProject();
            SolbeTec.FileAPI.FileSystem.Quit();
            // If the import left no current project, the wrapper's IsValid reports false.
            return new AUG23Project(this, SolbeTec.Resources.ProjectInfo.Current);
        }
        /// <summary>
        /// Any project not created by this format is refused with false.
        /// </summary>
        public override bool Save(IProject _project, string _path) {
            return (_project as AUG23Project)?.Save(_path) ?? false;
        }
        public override bool Export(IProject _project, string _path, ProjectExportDetails _details) {
            PackageExporter packageCompiler = new PackageExporter();
            packageCompiler.SelectResources(_details);

            switch (_details.packageType) {
                case ProjectExportDetails.ExportType.Package:
                    // The output path keeps its name but takes the marketplace package extension.
                    _path = Path.ChangeExtension(_path, MarketplacePackageModule.kPackageExtension);
                    packageCompiler.SetPackagePath(_path);
                    packageCompiler.SaveAndCreateAssetPackage(_details);
                    break;

                case ProjectExportDetails.ExportType.Project:
                    // The project is saved into a "yyp" subfolder beside the target. For
                    // "out/Game.yyp" that is "out/yyp/Game.yyp", and the zip becomes
                    // "out/Game.yyz".
                    var dpath = Path.Combine(Path.GetDirectoryName(_path) ?? "", "yyp", Path.GetFileName(_path));
                    if (!Save(_project, dpath)) {
                        Console.WriteLine("Could not export project to: " + dpath);
                        return false;
                    }
                    var zpath = Path.ChangeExtension(_path, ".yyz");
                    // An existing .yyz is removed first because CreateFromDirectory will not
                    // overwrite it.
                    if (File.Exists(zpath)) {
                        File.Delete(zpath);
                    }
                    dpath = Path.GetDirectoryName(dpath);
                    if(!string.IsNullOrWhiteSpace(dpath)) {
                        System.IO.Compression.ZipFile.CreateFromDirectory(dpath, zpath);
                        // The temporary yyp folder is deleted once zipped, leaving only the .yyz.
                        Directory.Delete(dpath, true);
                    }
                    break;
                // Any other export type is reported and refused.
                default:
                    Console.WriteLine(typeof(AUG23Format).Name + " does not support export as: " + _details.packageType.ToString());
                    return false;
            }

            return true;
        }

        private void Setup() {
            // Registry setup runs once per instance. The downgrade flag below is set again on
            // every call.
            if (!IsSetup) {
                Console.WriteLine(SettingUpCoreResourcesMessage);
                FileIO.SetDefaultFileFunctions();
                MessageIO.SetDefaultMessageFunctions();
                ResourceInfo.FindAllResources();
                GMProject.LicenseModules = new AllOptionsList();
                IsSetup = true;
            }
            // AUG23 writes the older (1.7) form of each class, as VERS0Format does in its downgrade mode.
            JSONSerialiseInfo.Downgrade = true;
        }
        /// <summary>
        /// Supplies GMProject with the list of license module names, computed by reflection each
        /// time Modules is read.
        /// </summary>
        public class AllOptionsList : ILicenseModulesSource {
            public IEnumerable<string> Modules {
                get { return GetAllOptions(); }
            }

            private List<string> GetAllOptions() {
                var allTypes = new List<Type>();

                // Searches every assembly loaded in the current AppDomain for concrete subclasses
                // of GMOptionsBase.
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                    var current = assembly.GetTypes().Where(
                        type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
                    allTypes.AddRange(current);
                }
                // Each type name loses its first two characters and every "Options" substring, so
                // a class named "GMWindowsOptions" yields "Windows".
                return allTypes.Select(x => x.Name)
                    .Select(x => x.Remove(0, 2))
                    .Select(x => x.Replace("Options", ""))
                    .ToList();
            }
        }
    }
}
