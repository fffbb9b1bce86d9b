using System;
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public partial class GMProject
    {
        /// <summary>A resource copied into this project (from a prefab library), and the folder it goes in.</summary>
        public sealed record DuplicationItem(ResourceBase OriginalResource, string TargetFolderPath);

        /// <summary>
        /// Raised when resources were copied into this project: the items, the copies that failed, and the map from
        /// the originals to the copies.
        /// </summary>
        public event Action<GMProject, IReadOnlyList<DuplicationItem>, IReadOnlyList<CopyInfo>, IReadOnlyDictionary<ResourceBase, ResourceBase>> OnDuplicatedInto;
    }
}
