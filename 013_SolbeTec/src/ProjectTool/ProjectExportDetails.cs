/*
 * Plain data that describes an export: the kind of output, the package identity and version,
 * marketplace signing details, include and exclude lists for files and folders, prefab selection,
 * options and an icon. It has no behaviour, so callers fill the public fields directly.
 */
using Newtonsoft.Json.Linq;

namespace ProjectTool
{
    public class ProjectExportDetails
    {
        public enum ExportType
        {
            Package,
            Prefab,
            Project,
            Archive,
        }
        public ExportType packageType;

        public String packageId;
        public String packageName;
        public String packageVersion;

        public String marketplaceCertificateFile;
        public String marketplaceCertificatePass;
        public String publisherName;

        public List<String> includes;
        public List<String> excludes;
        public List<String> includedFolders;
        public List<String> excludedFolders;
        public List<String> prefabs;
        public List<String> removals;
        public List<String> options;

        public bool localPrefabs;
        public bool bundleAllPrefabs;
        public String iconFile;
    }
}
