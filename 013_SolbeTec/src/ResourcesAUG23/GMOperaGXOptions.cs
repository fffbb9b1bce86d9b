/*
 * Holds one resource's options as serialisable properties. These are pixel interpolation, texture
 * page size, scale and cursor display, plus two parallel groups of version, name, guid, team and
 * share-URL strings; the second group has `mod` in its names. Each getter hands its backing field
 * and its own property name to `GetConfigValue`, and each setter hands the new value to
 * `SetConfigValueAndThrowChange` with `hasChanged` false. After loading, `PostDeserialise` prunes
 * empty or "null" entries from the inherited `ConfigValues`, and `Upgrade` stamps
 * `resourceVersion` into raw JSON. The constructor fixes the name and the serialisation version
 * that the base class compares against the loaded version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.ProjectTool.GarvaLix;


namespace SolbeTec.ResourcesAUG23;

[DataContract]
public class GMOperaGXOptions : GMOptionsBase
{
	private bool m_option_operagx_interpolate_pixels = true;

	/// <summary>
	/// The texture page size is kept as width-x-height text, not as two numbers.
	/// </summary>
	private string m_option_operagx_texture_page = "2048x2048";

	/// <summary>
	/// With no initializer, the scale starts at 0.
	/// </summary>
	private int m_option_operagx_scale;

	private bool m_option_operagx_display_cursor = true;

	private string m_option_operagx_version = "1.0.0.0";

	private string m_option_operagx_next_version = "1.0.0.0";

	/// <summary>
	/// The `${project_name}` token is stored as literal text; nothing in this class expands it.
	/// </summary>
	private string m_option_operagx_game_name = "${project_name}";

	/// <summary>
	/// Guid fields start as empty strings, which matches what their setters store for blank input.
	/// </summary>
	private string m_option_operagx_guid = "";

	private string m_option_operagx_team_name = "";

	private string m_option_operagx_team_id = "";

	private string m_option_operagx_editUrl = "";

	private string m_option_operagx_internalShareUrl = "";

	private string m_option_operagx_publicShareUrl = "";

	/// <summary>
	/// The `mod_` fields repeat the group above with the same defaults, so each option has a twin
	/// property and its own config key.
	/// </summary>
	private string m_option_operagx_mod_version = "1.0.0.0";

	private string m_option_operagx_mod_next_version = "1.0.0.0";

	private string m_option_operagx_mod_game_name = "${project_name}";

	private string m_option_operagx_mod_guid = "";

	private string m_option_operagx_mod_team_name = "";

	private string m_option_operagx_mod_team_id = "";

	private string m_option_operagx_mod_editUrl = "";

	private string m_option_operagx_mod_internalShareUrl = "";

	private string m_option_operagx_mod_publicShareUrl = "";

	/// <summary>
	/// In every property here, the string passed as the key must equal the property name. Renaming
	/// a property without changing its string leaves it reading and writing under the old key.
	/// `[DataMember]` also puts the property into the data contract and into the base class's
	/// `GetPropertyDict`.
	/// </summary>
	[DataMember]
	public bool option_operagx_interpolate_pixels
	{
		get
		{
			return GetConfigValue(m_option_operagx_interpolate_pixels, "option_operagx_interpolate_pixels");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_interpolate_pixels, hasChanged: false, "option_operagx_interpolate_pixels");
		}
	}

	/// <summary>
	/// The scale is the only integer option; it goes through the same get and set calls as the
	/// other options.
	/// </summary>
	[DataMember]
	public int option_operagx_scale
	{
		get
		{
			return GetConfigValue(m_option_operagx_scale, "option_operagx_scale");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_scale, hasChanged: false, "option_operagx_scale");
		}
	}

	[DataMember]
	public string option_operagx_texture_page
	{
		get
		{
			return GetConfigValue(m_option_operagx_texture_page, "option_operagx_texture_page");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_texture_page, hasChanged: false, "option_operagx_texture_page");
		}
	}

	[DataMember]
	public bool option_operagx_display_cursor
	{
		get
		{
			return GetConfigValue(m_option_operagx_display_cursor, "option_operagx_display_cursor");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_display_cursor, hasChanged: false, "option_operagx_display_cursor");
		}
	}

	[DataMember]
	public string option_operagx_version
	{
		get
		{
			return GetConfigValue(m_option_operagx_version, "option_operagx_version");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_version, hasChanged: false, "option_operagx_version");
		}
	}

	[DataMember]
	public string option_operagx_next_version
	{
		get
		{
			return GetConfigValue(m_option_operagx_next_version, "option_operagx_next_version");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_next_version, hasChanged: false, "option_operagx_next_version");
		}
	}

	[DataMember]
	public string option_operagx_game_name
	{
		get
		{
			return GetConfigValue(m_option_operagx_game_name, "option_operagx_game_name");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_game_name, hasChanged: false, "option_operagx_game_name");
		}
	}

	[DataMember]
	public string option_operagx_guid
	{
		get
		{
			return GetConfigValue(m_option_operagx_guid, "option_operagx_guid");
		}
		// A null, empty or whitespace guid is turned into `string.Empty` before storing, so "   "
		// is stored as "" and null is never stored.
		set
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				value = string.Empty;
			}
			SetConfigValueAndThrowChange(value, ref m_option_operagx_guid, hasChanged: false, "option_operagx_guid");
		}
	}

	[DataMember]
	public string option_operagx_team_name
	{
		get
		{
			return GetConfigValue(m_option_operagx_team_name, "option_operagx_team_name");
		}
		// Null or whitespace input is dropped, not stored: after setting "Team A", setting ""
		// leaves "Team A". So this setter can never clear the value back to empty. The team id,
		// URL and `mod_` team and URL setters below follow the same rule.
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_team_name, hasChanged: false, "option_operagx_team_name");
			}
		}
	}

	[DataMember]
	public string option_operagx_team_id
	{
		get
		{
			return GetConfigValue(m_option_operagx_team_id, "option_operagx_team_id");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_team_id, hasChanged: false, "option_operagx_team_id");
			}
		}
	}

	[DataMember]
	public string option_operagx_editUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_editUrl, "option_operagx_editUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_editUrl, hasChanged: false, "option_operagx_editUrl");
			}
		}
	}

	[DataMember]
	public string option_operagx_internalShareUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_internalShareUrl, "option_operagx_internalShareUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_internalShareUrl, hasChanged: false, "option_operagx_internalShareUrl");
			}
		}
	}

	[DataMember]
	public string option_operagx_publicShareUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_publicShareUrl, "option_operagx_publicShareUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_publicShareUrl, hasChanged: false, "option_operagx_publicShareUrl");
			}
		}
	}

	/// <summary>
	/// From here the `mod_` properties repeat the rules of the group above: plain setters for
	/// version and name, blank-to-empty for the guid, and skip-on-blank for team and URL values.
	/// </summary>
	[DataMember]
	public string option_operagx_mod_version
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_version, "option_operagx_mod_version");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_version, hasChanged: false, "option_operagx_mod_version");
		}
	}

	[DataMember]
	public string option_operagx_mod_next_version
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_next_version, "option_operagx_mod_next_version");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_next_version, hasChanged: false, "option_operagx_mod_next_version");
		}
	}

	[DataMember]
	public string option_operagx_mod_game_name
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_game_name, "option_operagx_mod_game_name");
		}
		set
		{
			SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_game_name, hasChanged: false, "option_operagx_mod_game_name");
		}
	}

	[DataMember]
	public string option_operagx_mod_guid
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_guid, "option_operagx_mod_guid");
		}
		// As with `option_operagx_guid`, blank input becomes `string.Empty` rather than being
		// skipped.
		set
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				value = string.Empty;
			}
			SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_guid, hasChanged: false, "option_operagx_mod_guid");
		}
	}

	[DataMember]
	public string option_operagx_mod_team_name
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_team_name, "option_operagx_mod_team_name");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_name, hasChanged: false, "option_operagx_mod_team_name");
			}
		}
	}

	[DataMember]
	public string option_operagx_mod_team_id
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_team_id, "option_operagx_mod_team_id");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_id, hasChanged: false, "option_operagx_mod_team_id");
			}
		}
	}

	[DataMember]
	public string option_operagx_mod_editUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_editUrl, "option_operagx_mod_editUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_editUrl, hasChanged: false, "option_operagx_mod_editUrl");
			}
		}
	}

	[DataMember]
	public string option_operagx_mod_internalShareUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_internalShareUrl, "option_operagx_mod_internalShareUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_internalShareUrl, hasChanged: false, "option_operagx_mod_internalShareUrl");
			}
		}
	}

	[DataMember]
	public string option_operagx_mod_publicShareUrl
	{
		get
		{
			return GetConfigValue(m_option_operagx_mod_publicShareUrl, "option_operagx_mod_publicShareUrl");
		}
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_publicShareUrl, hasChanged: false, "option_operagx_mod_publicShareUrl");
			}
		}
	}

	/// <summary>
	/// Reports a single file, the inherited `path`, as everything this resource owns on disk.
	/// </summary>
	public override List<string> GetAllFilePaths()
	{
		return new List<string> { path };
	}

	/// <summary>
	/// Runs the base load steps first, then removes config overrides whose value is null, empty, or
	/// the text "null" in any casing.
	/// </summary>
	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);
		// Pairs are collected first and removed afterwards. Removing keys while enumerating
		// `ConfigValues.Keys`, or an inner `Keys`, would invalidate the enumerator.
		List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
		if (ConfigValues != null && ConfigValues.Keys != null)
		{
			foreach (string key in ConfigValues.Keys)
			{
				foreach (string key2 in ConfigValues[key].Keys)
				{
					// A value is kept only if it is non-empty and its lower-case form is not
					// "null". With {"Debug": {"a": "NULL", "b": "x"}}, only "a" is queued.
					if (!string.IsNullOrEmpty(ConfigValues[key][key2]) && !("null" == ConfigValues[key][key2]?.ToLower()))
					{
						continue;
					}
					list.Add(new KeyValuePair<string, string>(key, key2));
				}
			}
		}
		foreach (KeyValuePair<string, string> item in list)
		{
			ConfigValues[item.Key].Remove(item.Value);
			// A config entry is dropped once its last override is gone. In the example above
			// "Debug" survives because "b" is left, but {"Debug": {"a": ""}} loses "Debug"
			// entirely.
			if (ConfigValues[item.Key].Count == 0)
			{
				ConfigValues.Remove(item.Key);
			}
		}
		// The resource is marked dirty only when something was actually removed, so a clean load
		// does not force a save.
		if (0 < list.Count)
		{
			SetDirty();
		}
	}

	/// <summary>
	/// Parses the raw JSON and sets `version` to 1.1. It then overwrites or adds only the
	/// "resourceVersion" key with `resourceVersion`'s text and re-serialises with the default
	/// settings. Every other key passes through unchanged.
	/// </summary>
	public override string Upgrade(string _object)
	{
		JObject jObject = JObject.Parse(_object);
		version = new SerialiseVersion(1, 1);
		jObject["resourceVersion"] = resourceVersion.ToString();
		return JsonConvert.SerializeObject((object)jObject, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// Sets version 1.1, the same value `Upgrade` sets, so a file loaded at another version differs
	/// from `version` and the base `PostDeserialise` marks the project dirty.
	/// </summary>
	public GMOperaGXOptions()
	{
		mName = "operagx";
		version = new SerialiseVersion(1, 1);
	}
}
