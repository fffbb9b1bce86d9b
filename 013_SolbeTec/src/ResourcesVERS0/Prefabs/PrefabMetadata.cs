using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    /// <summary>
    /// What a prefab library says about itself (its prefab.json beside the .yyp): who made it, its package ID and
    /// version, and the resources it offers (its exports).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrefabMetadata
    {
        [JsonProperty] public string PackageId { get; set; }
        [JsonProperty] public string Version { get; set; }
        [JsonProperty] public string DisplayName { get; set; }
        [JsonProperty] public string Author { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public List<PrefabExportMetadata> Exports { get; set; } = new List<PrefabExportMetadata>();

        /// <summary>The library's .yyp (not stored in prefab.json: it follows from where the file was found).</summary>
        public string PathToYYP { get; set; }

        /// <summary>Whether the metadata was changed since it was read (not stored in prefab.json).</summary>
        public bool IsModified { get; set; }

        /// <summary>The loaded library project, once loaded.</summary>
        public GMProject Project { get; set; }

        /// <summary>"com.dinosaurs-1.0", or null while the package ID or version is unset.</summary>
        public string PackageIdAndVersion =>
            string.IsNullOrEmpty(PackageId) || string.IsNullOrEmpty(Version) ? null : PackageId + "-" + Version;

        /// <summary>Points each export's asset at the resource of that name and path in the loaded library.</summary>
        public void FindExports(GMProject _project)
        {
            if (_project == null) return;
            foreach (var export in Exports)
            {
                var link = export.AssetLink;
                if (export.Asset == null && link.name != null && _project.GetResource(link.name, link.path, true, out ResourceBase res))
                    export.Asset = res;
            }
        }
    }

    /// <summary>One resource a prefab library offers, with the text shown for it and the folder it sits in.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrefabExportMetadata
    {
        private ResourceSymbolicLink mAssetLink;

        public ResourceBase Asset { get; set; }

        /// <summary>The asset as stored in prefab.json: a name/path link into the library.</summary>
        [JsonProperty("Asset")]
        public ResourceSymbolicLink AssetLink
        {
            get => Asset != null ? new ResourceSymbolicLink(Asset) : mAssetLink;
            set => mAssetLink = value;
        }

        [JsonProperty] public string DisplayName { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public string FolderPath { get; set; }

        /// <summary>Exported only as what another export needs.</summary>
        [JsonProperty] public bool IsDependency { get; set; }

        /// <summary>The assets chosen to go with this one beyond what it needs itself (kept while exporting, not stored).</summary>
        public List<ResourceBase> DependencyAssets { get; set; }
    }
}
