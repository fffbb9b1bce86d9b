using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace SolbeTec.Resources
{
    // What the IDE's package and prefab tools ask of a resource and its project,
    // on the model's own references (m_refPatchList: what a resource points at).

    /// <summary>A resource that can be exported as a prefab.</summary>
    public interface IAmPrefabbable
    {
        bool isPrefabSelectable { get; }
    }

    public abstract partial class ResourceBase : IAmPrefabbable
    {
        /// <summary>Whether the resource may be chosen as a prefab export: the project's own primary resources.</summary>
        public virtual bool isPrefabSelectable => IsPrimary && HasOwnDirectory();

        /// <summary>The resources this one points at, and those they point at, each once, without itself.</summary>
        public IEnumerable<ResourceBase> ResourcesTransitivelyNeeded() => GetDependentResources();

        private IEnumerable<ResourceBase> DirectlyNeeded() =>
            m_refPatchList?.Select(_r => _r.resource).Where(_r => _r != null) ?? Enumerable.Empty<ResourceBase>();

        /// <summary>What an export of this resource must take along: all it needs (_transitive), or what it points at.</summary>
        public ImmutableArray<ResourceBase> GetExportDependencies(bool _transitive)
        {
            return (_transitive ? ResourcesTransitivelyNeeded() : DirectlyNeeded().Where(_r => _r != this).Distinct()).ToImmutableArray();
        }

        /// <summary>Copies the resource's files from one project folder to another (see GMProject.CopyResourceFiles).</summary>
        public bool CopyResourceFiles(string _srcProjectDir, string _destProjectDir, string _origName = null)
        {
            return GMProject.CopyResourceFiles(this, _srcProjectDir, _destProjectDir, _origName);
        }
    }

    public partial class GMRoom
    {
        /// <summary>The room's place in its project's room order, or null.</summary>
        public GMRoomOrderNode FindRoomOrderNode()
        {
            return project?.RoomOrderNodes.FirstOrDefault(_node => _node.roomId == this);
        }
    }

    public static class ResourceContainerExtensions
    {
        /// <summary>The container's own resources (not those of containers in it).</summary>
        public static IEnumerable<ResourceBase> GetResources(this IResourceContainer _container, ContainerSortDelegate _sort) =>
            _container.GetResources(_sort, false);

        public static IEnumerable<ResourceBase> GetProjectResources(this GMProject _project, ContainerSortDelegate _sort) =>
            _project.GetProjectResources(_sort, false);

        /// <summary>The container's own resources; this model has no hidden containers, so none is left out.</summary>
        public static IEnumerable<ResourceBase> GetResources(this IResourceContainer _container, ContainerSortDelegate _sort, bool editableHiddenContainersOnly) =>
            _container.GetResources(_sort, false);

        /// <summary>
        /// The folder's children (as _getChildren lists them) that match the predicate, and the folders among them that
        /// lead to such a resource.
        /// </summary>
        public static List<ResourceBase> GetChildrenIfLeadsToResourceThatMatchesPredicate(this GMFolder _folder, System.Func<ResourceBase, bool> _predicate,
            System.Func<GMFolder, List<ResourceBase>> _getChildren)
        {
            return _getChildren(_folder).Where(_child => _child is GMFolder folder
                ? folder.GetChildrenIfLeadsToResourceThatMatchesPredicate(_predicate, _getChildren).Any()
                : _predicate(_child)).ToList();
        }
    }
}
