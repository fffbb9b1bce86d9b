using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    public abstract partial class ResourceBase
    {
        /// <summary>Whether the resource belongs to a prefab library's project (not the game's own).</summary>
        public bool IsInPrefabProject() => project?.IsPrefabProject() ?? false;

        /// <summary>
        /// What the inspector lets the user change of the resource: a prefab library's resource only its prefab
        /// properties; the game's own resources anything (no restriction).
        /// </summary>
        public InspectableEditKind GetInspectableEditKind() => IsInPrefabProject() ? InspectableEditKind.ExclusivelyPrefabProperties : InspectableEditKind.None;
    }
}
