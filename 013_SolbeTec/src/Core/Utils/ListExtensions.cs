using System.Collections.Generic;

namespace SolbeTec.Core.Utils
{
    /// <summary>String list helpers (no file declares the class; written from its callers).</summary>
    public static class ListExtensions
    {
        /// <summary>The strings joined with the separator between them.</summary>
        public static string StringJoin(this IEnumerable<string> _list, string _separator) => string.Join(_separator, _list);
    }
}
