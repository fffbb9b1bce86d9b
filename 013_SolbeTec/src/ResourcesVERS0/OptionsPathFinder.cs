/*
 * Derives the file and folder names for an options type from the type's name, and maps a list of
 * options types to paths by wrapping each type in a path source and handing it to
 * ResourceBase.FindPathFor, keeping the input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Utility class to find the path for options
    /// </summary>
    public sealed class OptionsPathFinder : IResourcePathSource
    {
        private readonly Type optionsType;

        internal OptionsPathFinder(Type optionsType)
        {
            this.optionsType = optionsType;
        }

        public string GetPath()
        {
            var optionsName = OptionsName;
            return $"options_{optionsName}.yy";

        }

        public string GetDirectory()
        {
            var optionsName = OptionsName;
            return FileIO.PathCombine("options", optionsName);
        }

        internal string OptionsName
        {
            // Every "GM" and "Options" anywhere in the type name is removed and the rest is
            // lowercased, so a type named GMWindowsOptions gives "windows", a path of
            // options_windows.yy and a directory combining "options" and "windows".
            get
            {
                return optionsType.Name
                    .Replace("GM", "")
                    .Replace("Options", "")
                    .ToLower();
            }
        }
    }

    public sealed class OptionsListPathFinder
    {
        public IList<string> FindOptionsPathsFor(IEnumerable<Type> optionsTypes)
        {
            return optionsTypes
                .Select(type => new OptionsPathFinder(type))
                .Select(ResourceBase.FindPathFor)
                .ToList();
        }
    }
}
