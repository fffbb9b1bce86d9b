/*
 * Sort and filter functions over resource sequences, passed by callers such as GetResources to
 * shape what a container returns. Each is deferred LINQ, so the input is only enumerated when the
 * result is.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Resources
{
    public static class ContainerSorting
    {


        public static IEnumerable<ResourceBase> A_to_Z(IEnumerable<ResourceBase> _in)
		{
            return _in.OrderBy(c => c.name);
		}
			
		public static IEnumerable<ResourceBase> Z_to_A(IEnumerable<ResourceBase> _in)
		{
            return _in.OrderByDescending(c => c.name);
		}


		/// <summary>
		/// false sorts before true, and folders have the key false, so folders come first; names
		/// are then sorted ascending within each group.
		/// </summary>
		public static IEnumerable<ResourceBase> AtoZFoldersFirst(IEnumerable<ResourceBase> _in)
		{
            return _in.OrderBy(_res => (_res is GMFolder) is false)
            .ThenBy(_res => _res.name);
		}

		public static IEnumerable<ResourceBase> ZtoAFoldersFirst(IEnumerable<ResourceBase> _in)
		{
            return _in.OrderBy(_res => (_res is GMFolder) is false)
            .ThenByDescending(_res => _res.name);
		}

        public static IEnumerable<ResourceBase> None(IEnumerable<ResourceBase> _in)
        {
            return _in;
        }

        public static IEnumerable<ResourceBase> ChildContainerFilter(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => { return _res is IResourceContainer container && container.ContainsChildren(); });
        }

        public static IEnumerable<ResourceBase> FoldersOnly(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => _res is GMFolder);
        }

        /// <summary>
        /// Complement of ChildContainerFilter: keeps non-containers as well as containers without
        /// children.
        /// </summary>
        public static IEnumerable<ResourceBase> NonChildContainerFilter(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => { return (_res is IResourceContainer container && container.ContainsChildren()) == false; });
        }

        public static IEnumerable<ResourceBase> PrimaryResOrFolder(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => {  return _res is GMFolder || _res.IsPrimary; });
        }

        /// <summary>
        /// Matches the exact runtime type only, so subclasses of T are excluded, unlike
        /// Enumerable.OfType.
        /// </summary>
        public static IEnumerable<ResourceBase> OfType<T>(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => _res.GetType() == typeof(T));
        }
    }
}
