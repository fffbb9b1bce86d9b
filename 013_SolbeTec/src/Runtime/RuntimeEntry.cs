using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Runtime
{
    /// <summary>
    /// A runtime the IDE builds games with (no file declares the class; written from its callers): its version and
    /// the folder it is installed in, whose sub-folders are its platform modules (runtimeLocation/PLATFORM holds the
    /// platform's runner). Active is the one in use: the one activated, else the IDE's runtime, the macros
    /// ${runtime_location} (the build's ${runtimeLocation} names it too) and ${runtime_version}.
    /// </summary>
    public class RuntimeEntry
    {
        private static RuntimeEntry ms_active;

        public static RuntimeEntry Active
        {
            get
            {
                if (ms_active != null)
                    return ms_active;
                string folder = MacroExpansion.Expand("${runtime_location}");
                if (string.IsNullOrEmpty(folder) || folder.Contains("${"))
                    folder = MacroExpansion.Expand("${runtimeLocation}");
                if (string.IsNullOrEmpty(folder) || folder.Contains("${") || !Directory.Exists(folder))
                    return null;
                return new RuntimeEntry(BuildVersion.Parse(MacroExpansion.Expand("${runtime_version}")), folder);
            }
        }

        public BuildVersion Version { get; }
        public string InstallFolder { get; }
        public DateTime PublicationDate { get; }

        public RuntimeEntry(BuildVersion _version, string _installFolder, DateTime _publicationDate = default)
        {
            Version = _version;
            InstallFolder = _installFolder;
            PublicationDate = _publicationDate;
        }

        /// <summary>Makes the runtime the one in use: ${runtimeLocation} and ${runtime_version} name it.</summary>
        public static void Activate(RuntimeEntry _entry)
        {
            ms_active = _entry;
            if (_entry != null)
            {
                MacroExpansion.SetMacro("runtime_location", _entry.InstallFolder);
                MacroExpansion.SetMacro("runtimeLocation", _entry.InstallFolder);
                MacroExpansion.SetMacro("runtime_version", _entry.Version.ToString());
            }
        }

        /// <summary>The platform modules installed with the runtime (its sub-folders, lower case).</summary>
        public IEnumerable<string> GetInstalledModules()
        {
            if (string.IsNullOrEmpty(InstallFolder) || !Directory.Exists(InstallFolder))
                return Enumerable.Empty<string>();
            return Directory.GetDirectories(InstallFolder).Select(d => Path.GetFileName(d).ToLowerInvariant());
        }
    }
}
