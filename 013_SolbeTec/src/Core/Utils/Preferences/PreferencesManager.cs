using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SolbeTec.Core.Utils.Preferences
{
	/// <summary>
	/// The IDE's preferences (no file declares the class; written from its callers): values under keys such as
	/// "machine.General Settings.Paths.IDE.MyProjectsFolder" or "cloud.General Settings.ShowIDEOnBoarding", kept in
	/// a JSON file in the user folder (Load at the start, Save writes it) and read back on the next start.
	/// </summary>
	public static class PreferencesManager
	{
		private static readonly Dictionary<string, JsonNode> ms_values = new Dictionary<string, JsonNode>();
		private static readonly Dictionary<string, JsonNode> ms_defaults = new Dictionary<string, JsonNode>();
		private static readonly Dictionary<string, Preference> ms_preferences = new Dictionary<string, Preference>();

		/// <summary>Declares a preference with the value it has until the user sets one.</summary>
		public static void Register(string _key, object _default)
		{
			ms_defaults[_key] = JsonSerializer.SerializeToNode(_default);
		}

		/// <summary>The file the preferences are kept in (set by Load).</summary>
		public static string FilePath { get; private set; }

		/// <summary>Raised after Set with the keys that changed.</summary>
		public static WeakEvent<Action<List<string>>> OnChange { get; } = new WeakEvent<Action<List<string>>>();

		/// <summary>Raised once the preferences file has been read.</summary>
		public static WeakEvent<Action> OnLoaded { get; } = new WeakEvent<Action>();

		/// <summary>Reads the preferences kept in the file (none yet when it is missing), then raises OnLoaded.</summary>
		public static void Load(string _path)
		{
			FilePath = _path;
			ms_values.Clear();
			if (File.Exists(_path))
			{
				var stored = JsonNode.Parse(File.ReadAllText(_path)) as JsonObject;
				foreach (var pair in stored ?? new JsonObject())
					ms_values[pair.Key] = pair.Value?.DeepClone();
			}
			OnLoaded.Throw();
		}

		/// <summary>Writes every preference to the file.</summary>
		public static void Save(bool _immediate = true)
		{
			if (string.IsNullOrEmpty(FilePath))
				return;
			var json = new JsonObject();
			foreach (var pair in ms_values)
				json[pair.Key] = pair.Value?.DeepClone();
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
		}

		/// <summary>The value under the key, or _default when none is kept.</summary>
		public static T Get<T>(string _key, T _default)
		{
			if ((!ms_values.TryGetValue(_key, out var node) || node == null) && !ms_defaults.TryGetValue(_key, out node))
				return _default;
			try
			{
				return node.Deserialize<T>();
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException)
			{
				return _default;
			}
		}

		/// <summary>The value under the key, or the type's default when none is kept.</summary>
		public static T Get<T>(string _key) => Get<T>(_key, default(T));

		/// <summary>As Get&lt;T&gt;(_key); the callers' flag (false) asks for nothing else.</summary>
		public static T Get<T>(string _key, bool _flag) => Get<T>(_key, default(T));

		public static T GetSetting<T>(string _key) => Get<T>(_key, default(T));

		/// <summary>Keeps the value under the key and raises OnChange when it changed.</summary>
		public static void Set<T>(string _key, T _value)
		{
			var node = JsonSerializer.SerializeToNode(_value);
			if (ms_values.TryGetValue(_key, out var old) && JsonNode.DeepEquals(old, node))
				return;
			ms_values[_key] = node;
			OnChange.Throw(new List<string> { _key });
		}
	
		/// <summary>
		/// The preferences kept or described whose key is the pattern (SearchExactMatch) or matches it from its
		/// start (a regular expression, e.g. "machine.*").
		/// </summary>
		public static List<KeyValuePair<string, Preference>> Find(string _pattern, PrefSearchOptions _options)
		{
			return ms_values.Keys.Union(ms_defaults.Keys).Union(ms_preferences.Keys)
				.Where(key => _options.HasFlag(PrefSearchOptions.SearchExactMatch) ? key == _pattern : Regex.IsMatch(key, "^(?:" + _pattern + ")"))
				.Select(key => new KeyValuePair<string, Preference>(key, GetPreference(key)))
				.ToList();
		}

		/// <summary>Keeps the value under the key (in the one file, whatever the zone) and returns its preference.</summary>
		public static Preference Add(string _key, string _value, ePrefZone _zone)
		{
			Set(_key, _value);
			return GetPreference(_key);
		}

		/// <summary>Describes the preference under the key for the settings pages.</summary>
		public static void AddPrefsAttributeToPreference(string _key, Prefs _attributes)
		{
			GetPreference(_key).Attributes = _attributes;
		}

		private static Preference GetPreference(string _key)
		{
			if (!ms_preferences.TryGetValue(_key, out var preference))
				ms_preferences[_key] = preference = new Preference(_key);
			return preference;
		}
}
}
