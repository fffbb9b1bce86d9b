/*
 * Identifies a registry by its URL and search path. Equality and hashing both ignore letter case,
 * so two registries that differ only in case count as the same key in dictionaries and sets.
 */
using System.Diagnostics;

namespace SolbeTec.Plugins.PackageManager
{
    [DebuggerDisplay("{Url,nq}")]
    public class Registry
    {
        public string Url { get; }
        public string UrlSearchPath { get; }

        public Registry(string url, string urlSearchPath)
        {
            Url = url;
            UrlSearchPath = urlSearchPath;
        }

        public override int GetHashCode()
        {
            // Hashed case-insensitively to match Equals, so registries that differ only in
            // case hash the same.
            return HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(Url), StringComparer.OrdinalIgnoreCase.GetHashCode(UrlSearchPath));
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;
            // Registry does not overload ==, so with an object operand this is a reference check
            // that handles the same-instance case quickly.
            if (this == obj)
                return true;
            // An exact type match is required, so an instance of a derived type never equals a
            // base Registry.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((Registry)obj);
        }

        private bool Equals(Registry other)
        {
            return string.Equals(Url, other.Url, StringComparison.OrdinalIgnoreCase)
                && string.Equals(UrlSearchPath, other.UrlSearchPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
