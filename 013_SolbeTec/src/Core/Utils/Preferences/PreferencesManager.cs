using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
		/// <summary>What OnChange hands its listeners: the keys that changed.</summary>
		public delegate void PreferenceChangeEvent(List<string> _changed);

		private static readonly Dictionary<string, JsonNode> ms_values = new Dictionary<string, JsonNode>();
		private static readonly Dictionary<string, JsonNode> ms_defaults = new Dictionary<string, JsonNode>();

		/// <summary>Declares a preference with the value it has until the user sets one.</summary>
		public static void Register(string _key, object _default)
		{
			ms_defaults[_key] = JsonSerializer.SerializeToNode(_default);
		}

		private static readonly Dictionary<Type, object> ms_instances = new Dictionary<Type, object>();

		/// <summary>
		/// Declares the preferences of a class: each property with a Prefs attribute is a preference under the
		/// attribute's name, whose default is the value a new instance holds. The instance (made now) takes the values
		/// kept and stays for as long as the IDE runs.
		/// </summary>
		public static void Register(Type _type)
		{
			object instance = Activator.CreateInstance(_type);
			foreach (PropertyInfo property in _type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Prefs pref = property.GetCustomAttribute<Prefs>();
				if (pref == null || !property.CanRead)
					continue;
				Register(pref.full_name, property.GetValue(instance));
				pref.ReturnType ??= property.PropertyType;
				ms_attributes[pref.full_name] = pref;
				if (pref.GadgetType == ePrefType.children && property.GetValue(instance) is object children)
					RegisterChildren(children, pref.full_name);
				if (property.CanWrite && ms_values.TryGetValue(pref.full_name, out JsonNode node) && node != null)
					property.SetValue(instance, node.Deserialize(property.PropertyType));
			}
			ms_instances[_type] = instance;
			if (!ms_classes.Contains(_type))
				ms_classes.Add(_type);
		}

		/// <summary>
		/// Declares the Prefs properties of the settings object a "children" preference holds, under its key (KEY.member's
		/// name, where Set keeps them), and theirs in turn: each a row of the preference's own page.
		/// </summary>
		private static void RegisterChildren(object _settings, string _key)
		{
			foreach (var (property, key) in PreferenceProperties(_settings.GetType(), _key))
			{
				Prefs pref = property.GetCustomAttributes(typeof(Prefs), true).OfType<Prefs>().First();
				pref.full_name = key;
				pref.ReturnType ??= property.PropertyType;
				Register(key, property.GetValue(_settings));
				ms_attributes[key] = pref;
				if (pref.GadgetType == ePrefType.children && property.GetValue(_settings) is object children)
					RegisterChildren(children, key);
			}
		}

		/// <summary>
		/// The preferences of a registered class as they are now: a new instance whose Prefs properties hold the values
		/// kept (or the defaults).
		/// </summary>
		public static T Get<T>()
		{
			object instance = Activator.CreateInstance(typeof(T), true);
			foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Prefs pref = property.GetCustomAttribute<Prefs>();
				if (pref == null || !property.CanWrite || pref.full_name == null)
					continue;
				if (ms_values.TryGetValue(pref.full_name, out JsonNode node) && node != null)
				{
					try
					{
						property.SetValue(instance, node.Deserialize(property.PropertyType));
					}
					catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException)
					{
					}
				}
			}
			ms_instances[typeof(T)] = instance;
			return (T)instance;
		}

		/// <summary>Declares the preference with the value it has until the user sets one (in the zone it is kept in).</summary>
		public static Preference Add(string _key, object _value, ePrefZone _zone = ePrefZone.GLOBAL)
		{
			Register(_key, _value);
			ms_attributes.TryGetValue(_key, out Prefs attributes);
			return new Preference(_key, null, Get<object>(_key), _zone, attributes);
		}

		/// <summary>Gives the preference its description (the Prefs a settings page shows it by).</summary>
		public static void AddPrefsAttributeToPreference(string _key, Prefs _attributes)
		{
			ms_attributes[_key] = _attributes;
		}

		/// <summary>Copies the property's value from _source to _target (a gadget keeps its edits on the preference's value).</summary>
		public static void SetValue(object _target, object _source, PropertyInfo _property)
		{
			if (_target != null && _source != null && _property.CanWrite)
				_property.SetValue(_target, _property.GetValue(_source));
		}

		private static readonly Dictionary<string, Prefs> ms_attributes = new Dictionary<string, Prefs>();

		/// <summary>The keys changed between UpdateBegin and UpdateEnd (OnChange is raised with them at the end).</summary>
		public static List<string> m_ChangedList { get; } = new List<string>();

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

		/// <summary>Writes every preference to the file (relocate: to the user's own, where they are read from).</summary>
		public static void Save(bool relocate = true)
		{
			if (relocate && IDE.UserFolder != null)
				FilePath = Path.Combine(IDE.UserFolder, "local_settings.json");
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
			var node = JsonSerializer.SerializeToNode(_value, _value?.GetType() ?? typeof(T));
			if (ms_values.TryGetValue(_key, out var old) && JsonNode.DeepEquals(old, node))
				return;
			ms_values[_key] = node;
			if (ms_pendingChanges != null)
				ms_pendingChanges.Add(_key);
			else
				OnChange.Throw(new List<string> { _key });
			// A value whose own members carry Prefs keeps them under its key too (KEY.member's name), where they are read.
			if (_value != null && !(_value is string))
				foreach (var (property, key) in PreferenceProperties(_value.GetType(), _key))
					Set(key, property.GetValue(_value));
		}

		// ------------------------------------------------------------------
		// Settings classes: a class whose properties carry [Prefs]/[HiddenPref] keys is read and written as a whole.
		// ------------------------------------------------------------------

		private static readonly List<Type> ms_classes = new List<Type>();
		private static List<string> ms_pendingChanges;

		/// <summary>Takes the settings class back, with the defaults Register declared (values the user set stay).</summary>
		public static void Unregister(Type _type)
		{
			ms_classes.Remove(_type);
			ms_instances.Remove(_type);
			foreach (var (_, key) in PreferenceProperties(_type, null))
				ms_defaults.Remove(key);
		}

		public static IReadOnlyList<Type> RegisteredClasses => ms_classes;

		/// <summary>Fills the settings object's properties from the values kept under their keys (under the namespace when they are relative).</summary>
		public static void InitClass(object _settings, string _namespace)
		{
			foreach (var (property, key) in PreferenceProperties(_settings.GetType(), _namespace))
			{
				if (!ms_values.TryGetValue(key, out var node) || node == null)
					continue;
				try
				{
					property.SetValue(_settings, node.Deserialize(property.PropertyType));
				}
				catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException || e is ArgumentException)
				{
				}
			}
		}

		/// <summary>Keeps every preference of the settings object.</summary>
		public static void Set(object _settings)
		{
			foreach (var (property, key) in PreferenceProperties(_settings.GetType(), null))
				Set(key, property.GetValue(_settings));
		}

		private static IEnumerable<(System.Reflection.PropertyInfo, string)> PreferenceProperties(Type _type, string _namespace)
		{
			foreach (var property in _type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite)
					continue;
				var name = property.GetCustomAttributes(typeof(Prefs), true).OfType<Prefs>().FirstOrDefault()?.full_name;
				if (name == null)
					continue;
				yield return (property, string.IsNullOrEmpty(_namespace) || name.StartsWith(_namespace) ? name : _namespace + "." + name);
			}
		}

		/// <summary>Gathers the changes of the sets until UpdateEnd, which raises OnChange once with all of them.</summary>
		public static void UpdateBegin() => ms_pendingChanges ??= new List<string>();

		public static void UpdateEnd()
		{
			var changed = ms_pendingChanges;
			ms_pendingChanges = null;
			if (m_ChangedList.Count > 0)
			{
				changed ??= new List<string>();
				changed.AddRange(m_ChangedList);
				m_ChangedList.Clear();
			}
			if (changed != null && changed.Count > 0)
				OnChange.Throw(changed.Distinct().ToList());
		}

		/// <summary>Writes the preferences to their file (the folder given is where the user's preferences are kept).</summary>
		public static void Save(string _folder, bool shouldSaveLocalPrefsOnly = true) => Save(true);

		/// <summary>
		/// The preferences whose keys match the pattern: "PATH.*" the described preferences (the registered settings
		/// classes') below PATH (only its direct ones unless eSearch_IncludeSubsettings); otherwise every preference known
		/// (declared, described or kept) whose key is matched by the pattern as a regular expression with UseRegex, is it
		/// with SearchExactMatch, else starts with it. Each with its description (whether other preferences group under
		/// it) and value, the described ones in their sort order.
		/// </summary>
		public static List<KeyValuePair<string, Preference>> Find(string _pattern, PrefSearchOptions _options = PrefSearchOptions.None)
		{
			foreach (var prefs in ms_attributes.Values)
				prefs.hasChild = ms_attributes.Keys.Any(k => k.StartsWith(prefs.full_name + ".", StringComparison.Ordinal));

			bool below = !_options.HasFlag(PrefSearchOptions.UseRegex) && !_options.HasFlag(PrefSearchOptions.SearchExactMatch) && _pattern.EndsWith(".*");
			string path = below ? _pattern.Substring(0, _pattern.Length - 1) : _pattern;
			var keys = new HashSet<string>(ms_attributes.Keys);
			if (!below)
			{
				keys.UnionWith(ms_defaults.Keys);
				keys.UnionWith(ms_values.Keys);
			}
			var found = new List<KeyValuePair<string, Preference>>();
			foreach (var key in keys.OrderBy(k => ms_attributes.TryGetValue(k, out var p) ? p.weighting : int.MaxValue).ThenBy(k => k, StringComparer.Ordinal))
			{
				bool match = _options.HasFlag(PrefSearchOptions.UseRegex) ? System.Text.RegularExpressions.Regex.IsMatch(key, _pattern)
					: _options.HasFlag(PrefSearchOptions.SearchExactMatch) ? key == _pattern
					: below ? key.StartsWith(path, StringComparison.Ordinal) && (_options.HasFlag(PrefSearchOptions.eSearch_IncludeSubsettings) || !key.Substring(path.Length).Contains('.'))
					: key.StartsWith(_pattern, StringComparison.Ordinal);
				if (!match)
					continue;
				ms_attributes.TryGetValue(key, out Prefs attributes);
				found.Add(new KeyValuePair<string, Preference>(key, new Preference(key, attributes, attributes?.ReturnType == null ? Get<object>(key) : ValueOf(key, attributes.ReturnType))));
			}
			return found;
		}

		/// <summary>The value kept under the key as the preference's type (null when none is kept or it does not read as one).</summary>
		private static object ValueOf(string _key, Type _type)
		{
			try
			{
				return Get<object>(_key) is JsonElement value ? value.Deserialize(_type) : null;
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException)
			{
				return null;
			}
		}

		/// <summary>Gives the preference its default value again (the value kept is forgotten).</summary>
		public static void Reset(string _key)
		{
			if (!ms_values.Remove(_key))
				return;
			if (ms_pendingChanges != null)
				ms_pendingChanges.Add(_key);
			else
				OnChange.Throw(new List<string> { _key });
		}
	}
}
