/*
 * Wraps a loaded GMXFile and the format that produced it as an IProject. Its path comes from the
 * global project-path macro rather than from the file object. Closing shuts down the global MVC
 * project and file system. Saving is not supported and always reports false.
 */
using System.IO.Compression;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.GMX;

namespace ProjectTool {
    public class GMXProject : IProject {
        readonly GMXFile mProject;
        readonly GMXFormat mFormat;
        public GMXProject(GMXFormat _format, GMXFile _project) {
            mProject = _project;
            mFormat = _format;
        }
        public string GetPath() => SolbeTec.DefaultMacros.ProjectFullFilePath;
        public bool IsValid() => mProject != null;
        /// <summary>
        /// Shuts down process-wide state, not just this object, so the global project and file
        /// system are gone afterwards.
        /// </summary>
        public bool Close() {
            SolbeTec.IDE.CloseMVCProject();
            SolbeTec.FileAPI.FileSystem.Quit();
            return true;
        }
        public bool Save(string _path) {
            return false;
        }
        public IProjectFormat Format() {
            return mFormat;
        }
        public GMXFile Project() { return mProject; }
    }

}
