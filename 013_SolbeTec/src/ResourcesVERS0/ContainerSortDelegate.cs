/*
 * Callback type that maps one resource sequence to another, passed as the sort to
 * IResourceContainer.GetResources.
 */
using System.Collections.Generic;

namespace SolbeTec.Resources
{
    public delegate IEnumerable<ResourceBase> ContainerSortDelegate(IEnumerable<ResourceBase> _in);
}
