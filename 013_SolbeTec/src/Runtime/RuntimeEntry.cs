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
    /// platform's runner). Active is the one in use; the shell activates the one in ${runtimeLocation} at its start.
    /// </summary>
    public class RuntimeEntry
    {
        /// <summary>The runtime in use (null when none is installed).</summary>
        public static RuntimeEntry Active { get; private set; }

        public Version Version { get; }
        public string InstallFolder { get; }
        public DateTime PublicationDate { get; }

        public RuntimeEntry(Version _version, string _installFolder, DateTime _publicationDate = default)
        {
            Version = _version;
            InstallFolder = _installFolder;
            PublicationDate = _publicationDate;
        }

        /// <summary>Makes the runtime the one in use: ${runtimeLocation} points at its folder.</summary>
        public static void Activate(RuntimeEntry _entry)
        {
            Active = _entry;
            if (_entry != null)
                MacroExpansion.SetMacro("runtimeLocation", _entry.InstallFolder);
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
