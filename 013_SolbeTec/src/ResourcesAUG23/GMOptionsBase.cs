/*
 * Base for option resources whose files live under `${options_dir}/<OptionsName>`, with one
 * subfolder for each build config other than "Default". An `OptionsPathFinder` built from the
 * runtime type supplies the name, path and directory. Config rename and delete move or remove the
 * matching subfolder beside the project file. The path getters and setters only transform values
 * while `State` is `Active`; otherwise they pass values through. While active, setters store paths
 * relative to the config folder and getters rebuild full references, resolving per-config
 * overrides through the config parent chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using SolbeTec.ProjectTool.GarvaLix;


namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMOptionsBase : ResourceBase
{
	/// <summary>
	/// Built once from `GetType()`, so each derived type determines its own options name and
	/// location.
	/// </summary>
	private readonly OptionsPathFinder pathFinder;

	private string OptionsName => pathFinder.OptionsName;

	/// <summary>
	/// Sealed so derived types cannot change where the file lives; `_name` is ignored.
	/// </summary>
	public sealed override string GetPath(string _name = null)
	{
		return this.pathFinder.GetPath();
	}

	public sealed override string GetDirectory(string _name = null)
	{
		return this.pathFinder.GetDirectory();
	}

	/// <summary>
	/// With config "Debug" this gives `&lt;dir&gt;/Debug`; with null or "Default" it gives
	/// `&lt;dir&gt;` alone. An explicit `_configName` wins over the project's current config.
	/// </summary>
	private string GetConfigFolderPath(string _configName = null)
	{
		string text = _configName ?? project?.config;
		string text2 = GetDirectory();
		if (text != null && text != "Default")
		{
			text2 = FileIO.PathCombine(text2, text);
		}
		return FileIO.ResourceReferencePath(text2);
	}

	/// <summary>
	/// With `OptionsName` "X", project config "Debug" and `_path` "a.png", the result is
	/// `${options_dir}/X/Debug/a.png`. With config "Default" it is `${options_dir}/X/a.png`.
	/// </summary>
	public string GetConfigFilePath(string _path = null)
	{
		string text = FileIO.PathCombine("${options_dir}", OptionsName);
		string text2 = project?.config;
		if (text2 != null && text2 != "Default")
		{
			text = FileIO.PathCombine(text, text2);
		}
		if (_path != null)
		{
			text = FileIO.PathCombine(text, _path);
		}
		return FileIO.ResourceReferencePath(text);
	}

	/// <summary>
	/// The folder is resolved against the project file's folder and moved only if the old one
	/// exists. The base result is returned either way.
	/// </summary>
	internal override bool ConfigRenamed(string _oldName, string _newName)
	{
		bool result = base.ConfigRenamed(_oldName, _newName);
		string text = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
		string text2 = FileIO.PathCombine(text, GetConfigFolderPath(_oldName));
		if (FileIO.CheckFolderExists(text2))
		{
			string text3 = FileIO.PathCombine(text, GetConfigFolderPath(_newName));
			FileIO.MoveFolder(text2, text3);
		}
		return result;
	}

	internal override bool ConfigDeleted(string _configName)
	{
		bool result = base.ConfigDeleted(_configName);
		string text = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
		string text2 = FileIO.PathCombine(text, GetConfigFolderPath(_configName));
		if (FileIO.CheckFolderExists(text2))
		{
			FileIO.DeleteFolder(text2);
		}
		return result;
	}

	public bool SettingOption { get; private set; }

	/// <summary>
	/// While active, a value under this config's folder is cut back to the part after the
	/// separator. For example, `${options_dir}/X/Debug/a.png` with config "Debug" is stored as
	/// `a.png`. The length check keeps the separator index in range.
	/// </summary>
	protected void SetConfigOptionPath(string _value, ref string _toSet, [CallerMemberName] string _property = null)
	{
		if (ResourceState.Active != State)
		{
			_toSet = _value;
			return;
		}
		_value = FileIO.ResourceReferencePath(_value);
		if (_value.StartsWith("${options_dir}"))
		{
			string configFilePath = GetConfigFilePath();
			if (_value.Length > configFilePath.Length && _value.StartsWith(configFilePath) && (_value[configFilePath.Length] == '/' || _value[configFilePath.Length] == '\\'))
			{
				_value = _value.Substring(configFilePath.Length + 1);
			}
		}
		SettingOption = true;
		SetConfigValueAndThrowChange(_value, ref _toSet, hasChanged: true, _property);
		SettingOption = false;
	}

	/// <summary>
	/// Unlike `SetConfigOptionPath`, this setter normalises the path but strips no prefix, and does
	/// not go through the config value store.
	/// </summary>
	protected void SetOptionPath(string _value, ref string _toSet, [CallerMemberName] string _property = null)
	{
		if (ResourceState.Active != State)
		{
			_toSet = _value;
			return;
		}
		_value = FileIO.ResourceReferencePath(_value);
		SetValueAndThrowChange(_value, ref _toSet, _property);
	}

	/// <summary>
	/// A relative value gains the `${options_dir}/&lt;OptionsName&gt;/` prefix, so `a.png` becomes
	/// `${options_dir}/X/a.png`. Values already rooted at an options token are only normalised.
	/// </summary>
	protected string GetOptionPath(string _value, [CallerMemberName] string _property = null)
	{
		if (ResourceState.Active != State)
		{
			return _value == null ? string.Empty : FileIO.ResourceReferencePath(_value);
		}
		if (string.IsNullOrEmpty(_value) || _value.StartsWith("${base_options_dir}") || _value.StartsWith("${options_dir}"))
		{
			return FileIO.ResourceReferencePath(_value);
		}
		return FileIO.ResourceReferencePath("${options_dir}/" + OptionsName + "/" + _value);
	}

	/// <summary>
	/// When the project's current config equals this resource's `config`, `_value` is used.
	/// Otherwise the property is looked up in `ConfigValues`, starting at the current config and
	/// climbing `GetConfigParent` until the root config name.
	/// </summary>
	protected string GetConfigOptionPath(string _value, [CallerMemberName] string _property = null)
	{
		if (ResourceState.Active != State)
		{
			return _value == null ? string.Empty : FileIO.ResourceReferencePath(_value);
		}
		string text = null;
		string result = _value;
		if (ConfigValues != null)
		{
			string text2 = project?.config;
			if (text2 == config)
			{
				result = _value;
				text = config;
			}
			else
			{
				Dictionary<string, string> value;
				if (!ConfigValues.TryGetValue(text2, out value))
				{
					// The loop stops on reaching the root name without checking the root itself.
					for (; text2 != project.configs.name; text2 = project.GetConfigParent(text2))
					{
						if (ConfigValues.TryGetValue(text2, out value))
						{
							break;
						}
					}
				}
				if (value != null && value.TryGetValue(_property, out var value2))
				{
					// Wrapping the stored text as a JSON string and parsing it back undoes JSON
					// escapes, so a stored `a\\b` comes back as `a\b`.
					result = JToken.Parse("{\"" + _property + "\" : \"" + value2 + "\"}").Value<string>(_property);
					text = text2;
				}
				else
				{
					// The config found above lacks this property, so the parent chain is searched
					// again, this time for the property itself.
					while (text2 != project.configs.name)
					{
						if (ConfigValues.TryGetValue(text2, out var value3) && value3.TryGetValue(_property, out var value4))
						{
							result = JToken.Parse("{\"" + _property + "\" : \"" + value4 + "\"}").Value<string>(_property);
							text = text2;
							break;
						}
						text2 = project.GetConfigParent(text2);
					}
				}
			}
		}
		if (string.IsNullOrEmpty(result) || result.StartsWith("${base_options_dir}") || result.StartsWith("${options_dir}"))
		{
			return FileIO.ResourceReferencePath(result);
		}
		// The folder of the config the value came from is inserted. For example, `a.png` found in
		// "Debug" becomes `${options_dir}/X/Debug/a.png`.
		string text3 = "${options_dir}/" + OptionsName;
		if (!string.IsNullOrEmpty(text) && text != "Default")
		{
			text3 += $"/{text}";
		}
		text3 += $"/{result}";
		return FileIO.ResourceReferencePath(text3);
	}

	/// <summary>
	/// Keys are property names; values are read through each getter, so config lookups run for
	/// every `[DataMember]` property.
	/// </summary>
	public Dictionary<string, object> GetPropertyDict()
	{
		IEnumerable<PropertyInfo> source = from _prop in GetType().GetProperties()
			where _prop.IsDefined(typeof(DataMemberAttribute), inherit: false)
			select _prop;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		foreach (PropertyInfo item in source)
		{
			string name = item.Name;
			object value = item.GetMethod.Invoke(this, null);
			dictionary[name] = value;
		}
		return dictionary;
	}

	public override bool NameMustBeUnique()
	{
		return false;
	}

	/// <summary>
	/// If the loaded serialisation version differs from the one set in the constructor, the project
	/// is flagged through `SetDirty`.
	/// </summary>
	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		if (loadedVersion != version)
		{
			_project.SetDirty();
		}
	}

	public GMOptionsBase()
	{
		pathFinder = new OptionsPathFinder(GetType());
	}
}
