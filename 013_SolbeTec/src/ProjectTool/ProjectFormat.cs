/*
 * Defines three load-only project formats and the project wrapper for one of them. GMXFormat
 * converts a .gmx or .gmz project into a fresh MVC .yyp project under the conversion root. It
 * initialises global subsystems, creates an empty project, then calls GMXFile.LoadGMX.
 * LegacyFormat only recognises older extensions and always refuses to load them. MVCFormat opens
 * an existing .yyp through the IDE, or reuses the project already set in the global project-path
 * macro. In this file every Create, Import, Save and Export returns null or false.
 */
using System;
using System.Linq;
using System.IO;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace ProjectTool
{
    /// <summary>
    /// Reads GMX projects only as a conversion source; all write and create operations below are
    /// refused.
    /// </summary>
    public class GMXFormat : IProjectFormat {
        public string FormatName() => "GMX";
        public int FormatVersion() => 9;

        public bool CanImport(PackageInfo _pInfo) {
            return false;
        }

        /// <summary>
        /// The comparison is case-insensitive through ToUpper, so "Game.project.gmx" matches on
        /// ".GMX".
        /// </summary>
        public bool CanLoad(string _filepath) {
            string extension = Path.GetExtension(_filepath).ToUpper();
            return ".GMX" == extension || ".GMZ" == extension;
        }

        public bool CanConvertTo(string _format) => false;
        public bool CanEdit() => false;
        public bool CanSave() => false;
        /// <summary>
        /// The global subsystems must be initialised before any project is created. Each call to
        /// Load re-initialises them and starts a new conversion.
        /// </summary>
        public LoadResult Load(string _path) {
            SolbeTec.FileAPI.FileSystem.Initialise(new SolbeTec.FileAPI.FileSystem_Local(new SolbeTec.FileAPI.AsyncQueue(8)));
            SolbeTec.MVC.ResourceManager.Initialise();
            SolbeTec.MVC.ModelBase.Initialise();
            SolbeTec.TextEditorManager.Initialise();
            SolbeTec.Core.Utils.MacroExpansion.Initialise();
            SolbeTec.Core.Utils.Language.Initialise();
            SolbeTec.Core.Utils.Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
            SolbeTec.Core.Utils.Language.Select("English");

            // Strips a second ".project" extension, so "Game.project.gmx" yields the base name
            // "Game".
            var baseName = Path.GetFileNameWithoutExtension(_path);
            if (".PROJECT" == Path.GetExtension(baseName).ToUpper()) {
                baseName = Path.GetFileNameWithoutExtension(baseName);
            }
            // Output goes to "<ConvRoot>/<source dir, less its root>/mvc/<base>.yyp".
            var target = Path.Combine(Commands.FormatsCommand.ConvRoot, Path.GetDirectoryName(_path).Substring(Path.GetPathRoot(_path).Length), Path.Combine("mvc", baseName + ".yyp"));
            // For "C:\src\Game\Game.project.gmx", the root "C:\" is removed and dir becomes
            // ConvRoot\src\Game\mvc, holding Game.yyp.
            var dir = Path.GetDirectoryName(target);
            // Any earlier output at this location is deleted recursively, so each conversion
            // starts from an empty folder.
            if (Directory.Exists(dir)) {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);

            var gmx = new SolbeTec.GMX.GMXFile();
            SolbeTec.DefaultMacros.ProjectDir = dir;
            SolbeTec.DefaultMacros.ProjectFullFilePath = target;

            // Creates and wires up an empty GML project, which LoadGMX then fills.
            SolbeTec.MVC.ResourceManager.CreateNewProject(SolbeTec.MVC.eNewProjectFlags.GameMakerLanguage, "", "");
            SolbeTec.MVC.ResourceManager.InitialiseViews();
            SolbeTec.MVC.ResourceManager.ConnectUpFolderResources();
            SolbeTec.MVC.ResourceManager.PushInheritedConfigs();

            // Assigned again after the setup calls, so LoadGMX runs with these paths whatever
            // those calls left in them.
            SolbeTec.DefaultMacros.ProjectDir = dir;
            SolbeTec.DefaultMacros.ProjectFullFilePath = target;

            // On success, a single project-loaded notification is sent and its listeners are then
            // cleared. The project path macro stays set to the new .yyp.
            if (gmx.LoadGMX(_path, target)) {
                SolbeTec.IDE.OnProjectLoaded.Throw(new SolbeTec.IDE.ProjectLoadedMessage(null));
                SolbeTec.IDE.OnProjectLoaded.ClearListeners();
                return LoadResult.ConvertedAndReloaded(new GMXProject(this, gmx));
            }

            return LoadResult.Failed("Failed to reload GMX project");
        }

        public IProject Create(string _name, string _path)
        {
            return null;
        }

        public IProject Import(PackageInfo _pInfo, string _filepath)
        {
            return null;
        }

        public bool Save(IProject _project, string _path)
        {
            return false;
        }

        public bool Export(IProject _project, string _path, ProjectExportDetails _details)
        {
            return false;
        }
    }

    /// <summary>
    /// Recognises GameMaker legacy extensions so such files get a clear refusal instead of no
    /// matching format.
    /// </summary>
    public class LegacyFormat : IProjectFormat {
        public string FormatName() => "LEGACY";
        public int FormatVersion() => 8;

        public bool CanLoad(string _filepath) {
            string extension = Path.GetExtension(_filepath).ToUpper();
            return ".GMK" == extension || ".GM6" == extension || ".GM8" == extension || ".GMD" == extension;
        }

        /// <summary>
        /// Always fails; no legacy file is ever read.
        /// </summary>
        public LoadResult Load(string _path) {
            return LoadResult.Failed("Cannot load legacy formats.");
        }

        public bool CanEdit() {
            return false;
        }

        public bool CanImport(PackageInfo _pInfo)
        {
            return false;
        }

        public bool CanSave()
        {
            return false;
        }

        public bool CanConvertTo(string _format)
        {
            return false;
        }

        public IProject Create(string _name, string _path)
        {
            return null;
        }

        public IProject Import(PackageInfo _pInfo, string _filepath)
        {
            return null;
        }

        public bool Save(IProject _project, string _path)
        {
            return false;
        }

        public bool Export(IProject _project, string _path, ProjectExportDetails _details)
        {
            return false;
        }
    }

    /// <summary>
    /// Validity comes from the global ResourceManager's controller, not from anything held by this
    /// object.
    /// </summary>
    public class MVCProject : IProject {
        readonly MVCFormat mFormat;
        public MVCProject(MVCFormat _format) {
            mFormat = _format;
        }
        public string GetPath() => SolbeTec.DefaultMacros.ProjectFullFilePath;
        public bool IsValid() => SolbeTec.MVC.ResourceManager.ProjectController != null;
        /// <summary>
        /// Clearing the project path matters because MVCFormat.Load treats a non-blank path as a
        /// project that is already open.
        /// </summary>
        public bool Close() {
            SolbeTec.IDE.CloseMVCProject();
            SolbeTec.FileAPI.FileSystem.Quit();
            SolbeTec.DefaultMacros.ProjectFullFilePath = "";
            return true;
        }
        public bool Save(string _path) {
            return false;
        }
        public IProjectFormat Format() {
            return mFormat;
        }
    }

    public class MVCFormat : IProjectFormat {
        public string FormatName() => "MVC";
        public int FormatVersion() => 0;

        public bool CanImport(PackageInfo _pInfo) {
            return false;
        }

        public bool CanSave() {
            return false;
        }

        /// <summary>
        /// Only .yyp files that the IDE does not flag as the newer project format are accepted.
        /// Newer ones are left to other formats.
        /// </summary>
        public bool CanLoad(string _filepath) {
            string extension = Path.GetExtension(_filepath).ToUpper();
            return ".YYP" == extension &&
                    !SolbeTec.IDE.CheckForNewProjectFormat(_filepath);
        }

        /// <summary>
        /// A non-blank project path, such as the one GMXFormat.Load leaves after converting, is
        /// taken to mean the MVC project is already open. A wrapper is returned without opening
        /// anything.
        /// </summary>
        public LoadResult Load(string _path) {
            if (!string.IsNullOrWhiteSpace(SolbeTec.DefaultMacros.ProjectFullFilePath)) {
                return LoadResult.ConvertedAndReloaded(new MVCProject(this));
            }
            // This path initialises fewer subsystems than GMXFormat.Load; only the file system,
            // resource manager and language are set up before opening.
            SolbeTec.FileAPI.FileSystem.Initialise(new SolbeTec.FileAPI.FileSystem_Local(new SolbeTec.FileAPI.AsyncQueue(8)));
            SolbeTec.MVC.ResourceManager.Initialise();
            SolbeTec.Core.Utils.Language.Initialise();
            SolbeTec.Core.Utils.Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
            SolbeTec.Core.Utils.Language.Select("English");
            bool opened = SolbeTec.IDE.OpenProject(_path, false);
            if (!opened) {
                // A failed open is re-checked for the newer format so the two failure causes get
                // distinct messages.
                if (SolbeTec.IDE.CheckForNewProjectFormat(_path)) {
                    Console.WriteLine("Project in newer format already?");
                    return LoadResult.Failed("Project in newer format already?");
                }
                System.Console.WriteLine("MVC-based Project could not be loaded");
                return LoadResult.Failed("MVC-based Project could not be loaded");
            }
            SolbeTec.IDE.OnProjectLoaded.Throw(new SolbeTec.IDE.ProjectLoadedMessage(null));
            SolbeTec.IDE.OnProjectLoaded.ClearListeners();
            return LoadResult.ConvertedAndReloaded(new MVCProject(this));
        }

        public IProject Import(PackageInfo _pinfo, string _filepath)
        {
            return null;
        }

        public bool CanEdit() {
            return false;
        }

        public IProject Create(string _name, string _path)
        {
            return null;
        }

        public bool Save(IProject _project, string _path)
        {
            return false;
        }

        public bool Export(IProject _project, string _path, ProjectExportDetails _details)
        {
            return false;
        }

        public bool CanConvertTo(string _format)
        {
            return false;
        }
    }

}
