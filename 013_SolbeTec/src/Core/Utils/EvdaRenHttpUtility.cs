using System;
using System.Collections.Generic;

namespace SolbeTec.Core.Utils
{
    /// <summary>The IDE's URL helpers (no file declares the class; written from its callers).</summary>
    public static class EvdaRenHttpUtility
    {
        /// <summary>The names and values of a URL's query ("?a=1&amp;b=x%20y"), decoded; a later repeat of a name wins.</summary>
        public static Dictionary<string, string> ParseQueryString(string _query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in (_query ?? string.Empty).TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                string name = equals < 0 ? part : part.Substring(0, equals);
                string value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                result[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }
    }
}
