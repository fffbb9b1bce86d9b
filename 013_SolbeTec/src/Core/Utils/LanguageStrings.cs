using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The localised strings (no file declares the class; written from its callers). A key with no
    /// string for the current language stands for itself; arguments fill its {0}, {1}... places.
    /// A language file (handed in by AddLanguageFile, e.g. from the IDE's language bundles) is a JSON object of
    /// key: string.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> ms_strings = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, string>> ms_languageStrings = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The language whose strings are current.</summary>
        public static string Current { get; private set; }

        /// <summary>Raised when a language is made current.</summary>
        public static WeakEvent<EmptyCallback> OnLanguageUpdated { get; } = new WeakEvent<EmptyCallback>();

        /// <summary>
        /// The culture dates and numbers are shown in: the United States' when the user's "US customs" setting is on,
        /// else the machine's.
        /// </summary>
        public static System.Globalization.CultureInfo GetLanguageCulture(bool _usCustoms) =>
            _usCustoms ? System.Globalization.CultureInfo.GetCultureInfo("en-US") : System.Globalization.CultureInfo.CurrentCulture;

        /// <summary>The languages whose strings have been read.</summary>
        public static IReadOnlyDictionary<string, Dictionary<string, string>> Languages => ms_languageStrings;

        /// <summary>
        /// Reads a language file into the language's strings (a later file adds to them); the strings of the
        /// current language (or of the first language read) become current.
        /// </summary>
        public static void AddLanguageFile(string _language, string _path)
        {
            var strings = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(_path)) ?? new Dictionary<string, string>();
            lock (ms_strings)
            {
                if (!ms_languageStrings.TryGetValue(_language, out var existing))
                    ms_languageStrings[_language] = existing = new Dictionary<string, string>();
                foreach (var pair in strings)
                    existing[pair.Key] = pair.Value;
            }
            if (Current == null || Current == _language)
                Select(_language);
        }

        /// <summary>The string of the key in the language, or null when that language has none.</summary>
        public static string GetExactString(string _language, string _key)
        {
            lock (ms_strings)
            {
                return _language != null && _key != null && ms_languageStrings.TryGetValue(_language, out var strings) && strings.TryGetValue(_key, out var text) ? text : null;
            }
        }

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
        /// Makes a language current: its strings are the ones read for it (none when no file of it was read, and
        /// then every key stands for itself).
        /// </summary>
        public static void Select(string _language)
        {
            lock (ms_strings)
            {
                ms_strings.Clear();
                Current = _language;
                if (_language != null && ms_languageStrings.TryGetValue(_language, out var strings))
                    foreach (var pair in strings)
                        ms_strings[pair.Key] = pair.Value;
            }
            OnLanguageUpdated.Throw();
        }

        /// <summary>Whether the current language holds a string for the key.</summary>
        public static bool HasString(string _key)
        {
            lock (ms_strings)
            {
                return _key != null && ms_strings.ContainsKey(_key);
            }
        }

        /// <summary>The localised text of the key (the key itself when no language has it).</summary>
        public static string GetString(string _key) => GetString(_key, null);

        public static string GetString(string _key, params object[] _args)
        {
            string text;
            lock (ms_strings)
            {
                if (_key == null || !ms_strings.TryGetValue(_key, out text)) text = _key ?? string.Empty;
            }
            return (_args == null || _args.Length == 0) ? text : string.Format(text, _args);
        }

        /// <summary>The localised text of the key, as a format (not filled in).</summary>
        public static string GetLocalisedFormat(string _key) => GetString(_key);

        /// <summary>The parameters with each string that is a localisation key replaced by its text.</summary>
        public static object[] GetLocalisedParameters(object[] _parameters) =>
            _parameters?.Select(p => p is string key && HasString(key) ? GetString(key) : p).ToArray() ?? Array.Empty<object>();
    }
}
