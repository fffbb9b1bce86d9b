/*
 * Derives an options file name and folder from an options type name. For example, GMWindowsOptions
 * loses every 'GM' and 'Options' and is lowercased to 'windows'. That gives the file
 * 'options_windows.yy' and the directory 'options' combined with 'windows'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesAUG23
{
    public sealed class OptionsPathFinder : IResourcePathSource
    {
        private readonly Type optionsType;

        internal OptionsPathFinder(Type optionsType)
        {
            this.optionsType = optionsType;
        }

        public string GetPath() {
            string _optionsName = OptionsName;
            return $"options_{_optionsName}.yy";
        }

        public string GetDirectory() {
            string _optionsName = OptionsName;
            return FileIO.PathCombine("options", _optionsName);
        }

        internal string OptionsName => optionsType.Name.Replace("GM", "").Replace("Options", "").ToLower();
    }

    public sealed class OptionsListPathFinder
    {
        public IList<string> FindOptionsPathsFor(IEnumerable<Type> optionsTypes) {
            // Each type is wrapped in a finder and handed to ResourceBase.FindPathFor, keeping the
            // input order.
            return optionsTypes.Select(type => new OptionsPathFinder(type)).Select<OptionsPathFinder, string>(ResourceBase.FindPathFor).ToList();
        }
    }
}
