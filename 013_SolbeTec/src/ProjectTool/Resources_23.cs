/*
 * Supplies Format23, a base format for 2.3-style .yyp projects, and JUN23Project, an IProject over
 * an in-memory GMProject. Format23.Load accepts only .yyp paths and delegates to LoadYYP. The base
 * LoadYYP returns null, so loading fails unless a subclass overrides it. JUN23Project saves
 * through GMProject.FullSave, whose outcome arrives by callbacks; Save blocks the calling thread
 * until one arrives. Saving to a new path moves the project there first and renames it after the
 * file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using GMProject = SolbeTec.Resources.GMProject;
using ResourceBase = SolbeTec.Resources.ResourceBase;
using PackageInfo = SolbeTec.Plugins.MiscPlugins.MarketplacePackage.PackageInfo;

namespace ProjectTool {
    /// <summary>
    /// Every member is virtual so dated formats such as AUG23Format can override only what differs.
    /// </summary>
    public class Format23: AllFormatsBase, IProjectFormat {

        public virtual string FormatName() => "2.3";
        public virtual int FormatVersion() => 10;

        public virtual bool CanSave() => true;

        public virtual bool CanEdit() => false;

        public virtual bool CanLoad(string _filepath) {
            string extension = Path.GetExtension(_filepath).ToUpper();
            return ".YYP" == extension;
        }

        /// <summary>
        /// A null package info compares unequal to Console and is therefore importable. Only
        /// console packages are refused.
        /// </summary>
        public virtual bool CanImport(PackageInfo _pInfo) {
            return PackageInfo.ePackageType.Console != _pInfo?.PackageType;
        }

        public virtual bool CanConvertTo(string _format) => false;

        public virtual IProject Create(string _name, string _path)
        {
            return null;
        }

        public virtual LoadResult Load(string _path) {
            var ext = Path.GetExtension(_path).ToUpper();
            // The extension is checked again here because Load can be called without CanLoad.
            if (".YYP" == ext) {
                var project = LoadYYP(_path);
                if (project == null) {
                    return LoadResult.Failed("Converted but failed to reload project");
                }
                // The result is reported as converted-and-reloaded even though nothing was
                // converted here.
                return LoadResult.ConvertedAndReloaded(project);
            }
            return LoadResult.Failed("Failed to load project");
        }

        public virtual IProject Import(PackageInfo _pInfo, string _filepath)
        {
            return null;
        }

        public virtual bool Save(IProject _project, string _path)
        {
            return false;
        }

        public virtual bool Export(IProject _project, string _path, ProjectExportDetails _details)
        {
            return false;
        }

        public virtual bool Package(IProject _project) {
            return false;
        }

        /// <summary>
        /// The base version has no loader and returns null, which makes Load report failure.
        /// </summary>
        public virtual IProject LoadYYP(string _path) {
            return null;
        }

        /// <summary>
        /// Zips the folder that contains the project file. ZipFile.CreateFromDirectory throws if a
        /// file already exists at _path.
        /// </summary>
        public virtual void SaveYYZ(IProject _project, string _path) {
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(_project.GetPath()), _path);
        }
    }

    public class JUN23Project : IProject {
        readonly SolbeTec.Resources.GMProject mProject;
        readonly JUN23Format mFormat;
        public JUN23Project(JUN23Format _format, SolbeTec.Resources.GMProject _project) {
            this.mProject = _project;
            this.mFormat = _format;
        }
        public string GetPath() => SolbeTec.Resources.ProjectInfo.GetProjectPath(mProject);
        public bool IsValid() => mProject != null;
        /// <summary>
        /// Closing needs a current project in ProjectInfo. Without one nothing is stopped and false
        /// is returned.
        /// </summary>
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
        public bool Save(string _path) {
            bool isSaved = false;
            bool success = false;
            // Relocation happens only for a non-blank path different from the current one. A blank
            // or identical path just saves in place.
            if (!string.IsNullOrWhiteSpace(_path) && _path != GetPath()) {
                string baseName = Path.GetFileNameWithoutExtension(_path);
                this.mProject.SaveAs(Path.GetDirectoryName(_path), null);
                SolbeTec.Resources.ProjectInfo.ChangeProjectPath(mProject, _path);
                // When the name changes, "<old name>.resource_order" is deleted from the new
                // folder. Example: saving project "Game" as "Demo.yyp" removes
                // "Game.resource_order" there.
                if (!string.Equals(baseName, mProject.name, StringComparison.OrdinalIgnoreCase)) {
                    var orderFile = Path.Combine(Path.GetDirectoryName(_path), mProject.name + ".resource_order");
                    if (File.Exists(orderFile)) {
                        File.Delete(orderFile);
                    }
                }
                mProject.name = baseName;
            }
            Console.Write("Saving...");
            // The success callback alone sets success. The failure callback ends the wait but
            // leaves success false. The progress callback only prints dots.
            this.mProject.FullSave(
                (SolbeTec.Resources.ResourceBase _res) => {
                    Console.WriteLine("Success");
                    isSaved = true;
                    success = true;
                },
                (SolbeTec.Resources.ResourceBase _res, float _progress) => {
                    Console.Write(".");
                },
                (SolbeTec.Resources.ResourceBase _res) => {
                    Console.WriteLine("Failed");
                    isSaved = true;
                }
            );
            // Polls every millisecond, so Save returns only after one of the completion callbacks
            // has run.
            while (!isSaved) {
                System.Threading.Thread.Sleep(1);
            }
            return success;
        }
        public IProjectFormat Format() {
            return mFormat;
        }
        public SolbeTec.Resources.GMProject Project() { return mProject; }
    }
}
