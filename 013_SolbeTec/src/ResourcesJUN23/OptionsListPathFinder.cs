using System;
using System.Linq;
using System.Collections.Generic;

namespace SolbeTec.ResourcesJUN23
{
    // iterate over a bunch of types, which we would usually just FindPathFor on each in turn
    public sealed class OptionsListPathFinder
    {
        /// <summary>
        /// Builds an OptionsPathFinder for each type and returns the paths from
        /// ResourceBase.FindPathFor in the same order as the input types.
        /// </summary>
        public IList<String> FindOptionsPathsFor(IEnumerable<Type> optionsTypes)
        {
            var items = optionsTypes
                .Select((type) => {
                    return new OptionsPathFinder(type);
                })
                .Select(ResourceBase.FindPathFor)
            ;
            return items.ToList<string>();
        }
    }
}
