/*
 * Caches, for each package name, the set of versions a Registry offers for that package. Each
 * Entry keeps its own version set and refresh time. The outer dictionary is concurrent, and an
 * Entry's refresh replaces its set only when the versions differ.
 */
using System.Collections.Concurrent;
using Semver;

namespace SolbeTec.Plugins.PackageManager;

public class AvailableVersionsCache
{
    public class Entry
    {
        public PackageInfo Package { get; }

        private HashSet<SemVersion> Cache { get; set; }
        
        /// <summary>
        /// Hands out a copy, so callers cannot change the cached set.
        /// </summary>
        public IReadOnlySet<SemVersion> AvailableVersions => new HashSet<SemVersion>(Cache);

        public DateTime LastUpdated { get; private set; }

        public Entry(PackageInfo package, IEnumerable<SemVersion> availableVersions)
        {
            Package = package;
            Cache = new HashSet<SemVersion>(availableVersions);
            LastUpdated = DateTime.Now;
        }

        public bool UpdateCache(IEnumerable<SemVersion> versions)
        {
            // This is stamped even when the versions are unchanged and the method returns false.
            LastUpdated = DateTime.Now;
            var versionsCache = new HashSet<SemVersion>(versions);
        
            // Skip update if the cache is identical
            if (AvailableVersions.SetEquals(versionsCache)) return false;
        
            Cache = versionsCache;
            return true;
        }
    }
    
    public Registry Registry { get; }
    
    public ConcurrentDictionary<PackageName, Entry> Entries { get; }

    public AvailableVersionsCache(Registry registry, params Entry[] entries)
    {
        Registry = registry;
        // ToDictionary throws ArgumentException if two entries share a PackageName. Passing no
        // entries gives an empty dictionary.
        Entries = new ConcurrentDictionary<PackageName, Entry>(entries.ToDictionary(key => key.Package.PackageName, value => value));
    }
}
