using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The localised strings (no file declares the class; written from its callers). A key with no
    /// string for the current language stands for itself; arguments fill its {0}, {1}... places.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> ms_strings = new Dictionary<string, string>();

        /// <summary>Starts with no localised strings: every key stands for itself.</summary>
        public static void Initialise()
        {
            lock (ms_strings)
            {
                ms_strings.Clear();
            }
        }

        /// <summary>The languages found by DiscoverLanguages: the names of the files in the languages folder.</summary>
        private static readonly List<string> ms_languages = new List<string>();

        /// <summary>Notes the languages whose files stand in the folder (none when it is missing).</summary>
        public static void DiscoverLanguages(string _folder)
        {
            lock (ms_strings)
            {
                ms_languages.Clear();
                if (System.IO.Directory.Exists(_folder))
                    ms_languages.AddRange(System.IO.Directory.GetFiles(_folder).Select(System.IO.Path.GetFileNameWithoutExtension));
            }
        }

        /// <summary>
        /// Makes a language current, starting from no strings: every key stands for itself (no language file ships
        /// with the tree).
        /// </summary>
        public static void Select(string _language)
        {
            lock (ms_strings)
            {
                ms_strings.Clear();
            }
        }

        /// <summary>Whether the current language holds a string for the key.</summary>
        public static bool HasString(string _key)
        {
            lock (ms_strings)
            {
                return _key != null && ms_strings.ContainsKey(_key);
            }
        }

        public static string GetString(string _key, params object[] _args)
        {
            string text;
            lock (ms_strings)
            {
                if (_key == null || !ms_strings.TryGetValue(_key, out text)) text = _key ?? string.Empty;
            }
            return (_args == null || _args.Length == 0) ? text : string.Format(text, _args);
        }
    }
}
