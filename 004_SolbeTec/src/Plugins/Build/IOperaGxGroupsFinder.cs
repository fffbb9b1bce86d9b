/*
 * Returns the groups as a list of id and name pairs.
 */
using System.Collections.Generic;

namespace SolbeTec.Plugins.Build
{
    public interface IOperaGxGroupsFinder
    {
        List<OperaGxIdNamePair> GXC_GetGroups();
    }
}
