/*
 * Maps each options type to a path by wrapping it in an OptionsPathFinder and passing it to
 * ResourceBase.FindPathFor. The results come back in the same order as the input types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesLTS22
{
    public sealed class OptionsListPathFinder
    {
        public IList<string> FindOptionsPathsFor(IEnumerable<Type> optionsTypes)
        {
            var pathFinders = optionsTypes.Select(type => new OptionsPathFinder(type));
            // ToList runs the lazy Select chain once, right here, so each finder is created and
            // resolved a single time.
            return pathFinders.Select(ResourceBase.FindPathFor).ToList();
        }
    }
}
