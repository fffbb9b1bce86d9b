/*
 * Holds the packages a Registry offers, deduplicated by package name, along with the time of the
 * last refresh. UpdateCache swaps in a new set only when its names differ from the current ones.
 * Result wraps a package list with a hit flag, and Failure carries an empty list with the flag
 * false.
 */
namespace SolbeTec.Plugins.PackageManager;

public class AvailablePackagesCache
{
    public class Result
    {
        public IReadOnlyList<PackageInfo> Packages { get; }
        
        /// <summary>
        /// True only from the public constructor; the Failure instance sets it false.
        /// </summary>
        public bool WasHit { get; }

        /// <summary>
        /// Builds a new instance on every access.
        /// </summary>
        public static Result Failure => new();

        public Result(IReadOnlyList<PackageInfo> packages)
        {
            Packages = packages;
            WasHit = true;
        }

        private Result()
        {
            Packages = new List<PackageInfo>();
            WasHit = false;
        }
    }
    
    public Registry Registry { get; }

    private HashSet<PackageInfo> Cache { get; set; }
    
    /// <summary>
    /// Returns a fresh copy using the same name-based comparer, so changes to the returned set do
    /// not reach Cache.
    /// </summary>
    public IReadOnlySet<PackageInfo> AvailablePackages => new HashSet<PackageInfo>(Cache, Comparer);

    public DateTime LastUpdated { get; private set; }

    /// <summary>
    /// Treats two packages as equal when they have the same runtime type and an equal PackageName,
    /// ignoring version and every other field. Two versions of one package therefore collapse to a
    /// single entry, and the first one added is kept.
    /// </summary>
    private class CacheEqualityComparer : IEqualityComparer<PackageInfo>
    {
        public bool Equals(PackageInfo? x, PackageInfo? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.PackageName.Equals(y.PackageName);
        }

        public int GetHashCode(PackageInfo obj)
        {
            return obj.PackageName.GetHashCode();
        }
    }

    private static CacheEqualityComparer Comparer { get; } = new();

    public AvailablePackagesCache(Registry registry, IEnumerable<PackageInfo> availablePackages)
    {
        Registry = registry;
        Cache = CreateHashSet(availablePackages);
        LastUpdated = DateTime.Now;
    }
    
    public AvailablePackagesCache(Registry registry, params PackageInfo[] availablePackages)
    {
        Registry = registry;
        Cache = CreateHashSet(availablePackages);
        LastUpdated = DateTime.Now;
    }

    public bool UpdateCache(IEnumerable<PackageInfo> packages)
    {
        // The timestamp moves forward even when the contents turn out unchanged and false is
        // returned.
        LastUpdated = DateTime.Now;
        // The comparison goes by name only. For example, if the cache holds foo 1.0 and the new
        // list holds foo 2.0, SetEquals is true, false is returned and foo 1.0 stays.
        var packageCache = CreateHashSet(packages);
        
        // Skip update if the cache is identical
        if (AvailablePackages.SetEquals(packageCache)) return false;
        
        Cache = packageCache;
        return true;
    }

    private static HashSet<PackageInfo> CreateHashSet(IEnumerable<PackageInfo> packages)
    {
        return new HashSet<PackageInfo>(packages, Comparer);
    }
}
