/*
 * Lists package versions across the configured package sources, keeping only those that pass every
 * registered source, package and version filter. The With methods append predicates to three lists
 * and return the same finder, so calls can be chained before Find or Filter runs. Find queries
 * PackageMan source by source and package by package, awaiting each request in turn. Filter
 * applies the same predicates to results already in hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Semver;

namespace SolbeTec.Plugins.PackageManager
{
    public class PackageFinder
    {
        /// <summary>
        /// One match: the source it came from, the package entry and one specific version.
        /// </summary>
        public class Result
        {
            public PackageSource Source { get; }
            public PackageInfo Package { get; }
            public SemVersion Version { get; }
            
            public Result(PackageSource source, PackageInfo package, SemVersion version)
            {
                Source = source;
                Package = package;
                Version = version;
            }
        }
        
        public delegate bool PackageFilter(PackageInfo package);
        public delegate bool SourceFilter(PackageSource source);
        public delegate bool VersionFilter(SemVersion version);
        
        /// <summary>
        /// An item passes only if every predicate in the list returns true. An empty list lets
        /// everything through, because All over no elements is true.
        /// </summary>
        public List<SourceFilter>  SourceFilters  { get; set; }
        public List<PackageFilter> PackageFilters { get; set; }
        public List<VersionFilter> VersionFilters { get; set; }
        
        public PackageFinder()
        {
            SourceFilters = new List<SourceFilter>();
            PackageFilters = new List<PackageFilter>();
            VersionFilters = new List<VersionFilter>();
        }

        public PackageFinder WithSourceFilter(SourceFilter sourceFilter)
        {
            SourceFilters.Add(sourceFilter);
            return this;
        }

        public PackageFinder WithPackageFilter(PackageFilter packageFilter)
        {
            PackageFilters.Add(packageFilter);
            return this;
        }

        public PackageFinder WithVersionFilter(VersionFilter versionFilter)
        {
            VersionFilters.Add(versionFilter);
            return this;
        }

        public async Task<IReadOnlyList<Result>> Find()
        {
            var results = new List<Result>();
            var sources = PackageMan.PackageSources.Where(source => SourceFilters.All(filter => filter(source))).ToList();
            foreach (var source in sources)
            {
                var packages = (await PackageMan.GetPackagesFromSource(source)).Where(package => PackageFilters.All(filter => filter(package))).ToList();
                foreach (var package in packages)
                {
                    // Versions are filtered before any result is built, so a package with no
                    // passing version adds nothing in this loop.
                    var versions = (await PackageMan.GetPackageVersionsFromSource(source, package)).Where(version => VersionFilters.All(filter => filter(version))).ToList();
                    foreach (var version in versions)
                    {
                        results.Add(new Result(source, package, version));
                    }

                    // The installed copy is checked only against the version filters, since the
                    // package filters were already applied to the source entry. When the installed
                    // version is also offered by the source, that version appears in two results,
                    // and the second one carries the installed PackageInfo.
                    var installedPackage = PackageMan.GetInstalledPackage(source, package.PackageName);
                    if (installedPackage != null && VersionFilters.All(filter => filter(installedPackage.Version)))
                    {
                        results.Add(new Result(source, installedPackage, installedPackage.Version));
                    }
                }
            }

            return results;
        }

        public IEnumerable<Result> Filter(IEnumerable<Result> results)
        {
            // Evaluated lazily: the predicates run only when the sequence is enumerated, so
            // filters added to the lists before then also apply.
            return results
                    .Where(result => SourceFilters.All(filter => filter(result.Source)))
                    .Where(result => PackageFilters.All(filter => filter(result.Package)))
                    .Where(result => VersionFilters.All(filter => filter(result.Version)));
        }
    }
}
