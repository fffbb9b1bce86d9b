/*
 * Each sibling format forwards every call except its name, version and CanEdit to its own
 * Format23Sibling. That helper does the work with a private AUG23Format and wraps each project
 * that comes back, so the project's Format() reports the sibling. Load, Create and Import wrap;
 * Save and Export unwrap first, so AUG23Format is only handed its own projects. The siblings
 * differ only in FormatName and FormatVersion, and CanLoad compares a project's version against
 * FormatVersion.
 */
using PackageInfo = SolbeTec.Plugins.MiscPlugins.MarketplacePackage.PackageInfo;

namespace ProjectTool {
    // The other 2023-era formats of the Formats list, as siblings of AUG23Format: each loads, saves and exports
    // through AUG23Format on the one resource model (SolbeTec.Resources), under its own name. FormatVersion is the
    // newest project version its CanLoad accepts (LTS22 1.6, the others 1.7). Each writes what AUG23 writes (project 1.7):
    // the model has one older form (JSONSerialiseInfo.Downgrade), so LTS22 cannot write the 1.6 form.
    // Like AUG23Format each derives from Format23 itself, which is how ProjectLoader tells the 2023 formats apart.

    public class NOV23Format : Format23 {
        /// <summary>
        /// Built in the constructor with this format, so the projects it returns report this
        /// format.
        /// </summary>
        readonly Format23Sibling mWork;
        public NOV23Format() { mWork = new Format23Sibling(this); }
        public override string FormatName() => "NOV23";
        public override int FormatVersion() => 17;
        public override bool CanEdit() => true;
        public override bool CanLoad(string _filepath) => mWork.CanLoad(_filepath);
        public override LoadResult Load(string _path) => mWork.Load(_path);
        public override IProject Create(string _name, string _path) => mWork.Create(_name, _path);
        public override IProject Import(PackageInfo _pInfo, string _filepath) => mWork.Import(_pInfo, _filepath);
        public override bool Save(IProject _project, string _path) => mWork.Save(_project, _path);
        public override bool Export(IProject _project, string _path, ProjectExportDetails _details) => mWork.Export(_project, _path, _details);
    }
    public class JUN23Format : Format23 {
        readonly Format23Sibling mWork;
        public JUN23Format() { mWork = new Format23Sibling(this); }
        public override string FormatName() => "JUN23";
        public override int FormatVersion() => 17;
        public override bool CanEdit() => true;
        public override bool CanLoad(string _filepath) => mWork.CanLoad(_filepath);
        public override LoadResult Load(string _path) => mWork.Load(_path);
        public override IProject Create(string _name, string _path) => mWork.Create(_name, _path);
        public override IProject Import(PackageInfo _pInfo, string _filepath) => mWork.Import(_pInfo, _filepath);
        public override bool Save(IProject _project, string _path) => mWork.Save(_project, _path);
        public override bool Export(IProject _project, string _path, ProjectExportDetails _details) => mWork.Export(_project, _path, _details);
    }
    public class LTS22Format : Format23 {
        readonly Format23Sibling mWork;
        public LTS22Format() { mWork = new Format23Sibling(this); }
        public override string FormatName() => "LTS22";
        /// <summary>
        /// The lowest bound among the siblings: here, a project whose ProjectVersion is above 16
        /// fails CanLoad.
        /// </summary>
        public override int FormatVersion() => 16;
        public override bool CanEdit() => true;
        public override bool CanLoad(string _filepath) => mWork.CanLoad(_filepath);
        public override LoadResult Load(string _path) => mWork.Load(_path);
        public override IProject Create(string _name, string _path) => mWork.Create(_name, _path);
        public override IProject Import(PackageInfo _pInfo, string _filepath) => mWork.Import(_pInfo, _filepath);
        public override bool Save(IProject _project, string _path) => mWork.Save(_project, _path);
        public override bool Export(IProject _project, string _path, ProjectExportDetails _details) => mWork.Export(_project, _path, _details);
    }

    /// <summary>AUG23Format's work done for a sibling format, its projects reported as the sibling's.</summary>
    public class Format23Sibling {
        readonly Format23 mFormat;
        /// <summary>
        /// Each sibling gets its own AUG23Format instance, so this field shares no state between
        /// siblings.
        /// </summary>
        readonly AUG23Format mModel = new AUG23Format();

        public Format23Sibling(Format23 _format) { mFormat = _format; }

        /// <summary>
        /// Rejects any file whose extension is not .yyp, in any letter case, since ToUpper makes
        /// .yyp and .YYP alike. It prints a console message and returns before reading the version.
        /// It then accepts versions from 10 up to FormatVersion. For LTS22 (16), a version of 12
        /// passes and 17 fails; for NOV23 or JUN23 (17), 17 passes.
        /// </summary>
        public bool CanLoad(string _filepath) {
            if (System.IO.Path.GetExtension(_filepath).ToUpper() != ".YYP") {
                System.Console.WriteLine("The project at '{0}' cannot be loaded as {1}", _filepath, mFormat.FormatName());
                return false;
            }
            int version = ProjectLoader.ProjectVersion(_filepath);
            return mFormat.FormatVersion() >= version && version >= 10;
        }

        /// <summary>
        /// Only a successful result is replaced, with ConvertedAndReloaded over the wrapped
        /// project; a failed one is returned exactly as AUG23Format gave it.
        /// </summary>
        public LoadResult Load(string _path) {
            var result = mModel.Load(_path);
            return result.Success ? LoadResult.ConvertedAndReloaded(Wrap(result.Project)) : result;
        }

        public IProject Create(string _name, string _path) => Wrap(mModel.Create(_name, _path));

        public IProject Import(PackageInfo _pInfo, string _filepath) => Wrap(mModel.Import(_pInfo, _filepath));

        public bool Save(IProject _project, string _path) => mModel.Save(Unwrap(_project), _path);

        public bool Export(IProject _project, string _path, ProjectExportDetails _details) => mModel.Export(Unwrap(_project), _path, _details);

        /// <summary>
        /// A null from AUG23Format stays null, so Create and Import never return a wrapper around
        /// nothing.
        /// </summary>
        IProject Wrap(IProject _project) => _project == null ? null : new Project(mFormat, _project);

        /// <summary>
        /// Takes Inner from a wrapper and passes any other project, or null, through unchanged, so
        /// Save and Export also accept an AUG23 project that was never wrapped.
        /// </summary>
        static IProject Unwrap(IProject _project) => (_project as Project)?.Inner ?? _project;

        /// <summary>An AUG23Project reported as the sibling format's.</summary>
        class Project : IProject {
            readonly Format23 mFormat;
            /// <summary>
            /// The AUG23 project itself. Path, Close and IsValid all go to it; only Format()
            /// answers with the sibling.
            /// </summary>
            public readonly IProject Inner;
            public Project(Format23 _format, IProject _inner) { mFormat = _format; Inner = _inner; }
            public IProjectFormat Format() => mFormat;
            public string GetPath() => Inner.GetPath();
            public bool Close() => Inner.Close();
            public bool IsValid() => Inner.IsValid();
        }
    }
}
