/*
 * Provides ordering and filtering functions over resource sequences, each taking and returning
 * IEnumerable<ResourceBase>, which callers pass as a strategy to GetResources and
 * GetProjectResources. All are lazy LINQ queries, so nothing runs until the result is enumerated.
 */
namespace SolbeTec.ResourcesLTS22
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
        public static IEnumerable<ResourceBase> AtoZFoldersFirst(IEnumerable<ResourceBase> _in)
        {
            // The key !(is GMFolder) is false for folders, and false sorts before true, so folders
            // come first, then names in order within each group.
            return _in.OrderBy(_res => !(_res is GMFolder)).ThenBy(_res => _res.name);
        }
        public static IEnumerable<ResourceBase> ZtoAFoldersFirst(IEnumerable<ResourceBase> _in)
        {
            return _in.OrderBy(_res => !(_res is GMFolder)).ThenByDescending(_res => _res.name);
        }
        public static IEnumerable<ResourceBase> None(IEnumerable<ResourceBase> _in)
        {
            return _in;
        }

        public static IEnumerable<ResourceBase> ChildContainerFilter(IEnumerable<ResourceBase> _in)
        {
            // Keeps only containers that report children; NonChildContainerFilter below is its
            // exact complement.
            return _in.Where(_res => (_res is IResourceContainer) && ((IResourceContainer)_res).ContainsChildren());
        }

        public static IEnumerable<ResourceBase> FoldersOnly(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => (_res is GMFolder));
        }

        public static IEnumerable<ResourceBase> NonChildContainerFilter(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => !(_res is IResourceContainer) || !((IResourceContainer)_res).ContainsChildren());
        }

        public static IEnumerable<ResourceBase> AudioTexGroupFilter(IEnumerable<ResourceBase> _in)
        {
            return _in.Where(_res => !(_res is GMAudioGroup) && !(_res is GMTextureGroup));
        }
        
        public static IEnumerable<ResourceBase> OfType<T>(IEnumerable<ResourceBase> _in)
        {
            // Matches the exact runtime type, so subclasses of T are left out.
            return _in.Where(_res => _res.GetType() == typeof(T));
        }
    }
}
