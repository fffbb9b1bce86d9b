/*
 * Holds the OperaGX export options as serialisable properties. Each property keeps a default in
 * its backing field and is read through the inherited GetConfigValue and written through
 * SetConfigValueAndThrowChange. After loading, PostDeserialise strips per-config entries whose
 * stored text is empty or "null", drops configs left with no entries, and marks the resource dirty
 * if it removed anything. Upgrade rewrites stored JSON with a resourceVersion field. The
 * constructor sets the name and version 1.1, and the base PostDeserialise compares that version
 * with the loaded one.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMOperaGXOptions : GMOptionsBase
	{
		/// <summary>
		/// Every property below follows this pattern: the getter passes its backing field to
		/// GetConfigValue, and the setter passes the new value and a reference to the field to
		/// SetConfigValueAndThrowChange. [DataMember] includes the property in serialisation and in
		/// the base class's GetPropertyDict.
		/// </summary>
		[DataMember] public bool option_operagx_interpolate_pixels
		{
			get { return GetConfigValue(m_option_operagx_interpolate_pixels); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_interpolate_pixels); }
		}
		bool m_option_operagx_interpolate_pixels = true;
		[DataMember] public int option_operagx_scale
		{
			get { return GetConfigValue(m_option_operagx_scale); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_scale); }
		}

		/// <summary>
		/// Has no initialiser, so the scale starts at 0, while the other backing fields have
		/// explicit defaults.
		/// </summary>
		int m_option_operagx_scale;

		[DataMember] public string option_operagx_texture_page
		{
			get { return GetConfigValue(m_option_operagx_texture_page); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_texture_page); }
		}
		string m_option_operagx_texture_page = "2048x2048";
		[DataMember] public bool option_operagx_display_cursor
		{
			get { return GetConfigValue(m_option_operagx_display_cursor); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_display_cursor); }
		}
		bool m_option_operagx_display_cursor = true;

		[DataMember] public string option_operagx_version
		{
			get { return GetConfigValue(m_option_operagx_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_version); }
		}
		string m_option_operagx_version = "1.0.0.0";
		[DataMember] public string option_operagx_next_version
		{
			get { return GetConfigValue(m_option_operagx_next_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_next_version); }
		}
		string m_option_operagx_next_version = "1.0.0.0";
		[DataMember] public string option_operagx_game_name
		{
			get { return GetConfigValue(m_option_operagx_game_name); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_game_name); }
		}
		/// <summary>
		/// The default is the literal text ${project_name}, and this class never substitutes
		/// anything for it.
		/// </summary>
		string m_option_operagx_game_name = "${project_name}";
		[DataMember] public string option_operagx_guid
		{
			get { return GetConfigValue(m_option_operagx_guid); }
			// A null or whitespace-only GUID is turned into "" and still stored, so assigning "
			// " clears a previously set GUID.
			set { value = (value == null || value.Trim().Length == 0) ? "" : value; SetConfigValueAndThrowChange(value, ref m_option_operagx_guid); }
		}
		string m_option_operagx_guid = "";
		[DataMember] public string option_operagx_team_name
		{
			get { return GetConfigValue(m_option_operagx_team_name); }
			// Null or whitespace-only input makes the setter return without calling
			// SetConfigValueAndThrowChange. Assigning "" after "TeamA" leaves "TeamA" in place and
			// raises no change, and the same holds for the ID and URL setters that follow.
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_team_name); }
		}
		string m_option_operagx_team_name = "";
		[DataMember] public string option_operagx_team_id
		{
			get { return GetConfigValue(m_option_operagx_team_id); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_team_id); }
		}
		string m_option_operagx_team_id = "";
		[DataMember] public string option_operagx_editUrl
		{
			get { return GetConfigValue(m_option_operagx_editUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_editUrl); }
		}
		string m_option_operagx_editUrl = "";
		[DataMember] public string option_operagx_internalShareUrl
		{
			get { return GetConfigValue(m_option_operagx_internalShareUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_internalShareUrl); }
		}
		string m_option_operagx_internalShareUrl = "";
		[DataMember] public string option_operagx_publicShareUrl
		{
			get { return GetConfigValue(m_option_operagx_publicShareUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_publicShareUrl); }
		}
		string m_option_operagx_publicShareUrl = "";

		[DataMember] public string option_operagx_mod_version
		{
			get { return GetConfigValue(m_option_operagx_mod_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_version); }
		}
		string m_option_operagx_mod_version = "1.0.0.0";
		[DataMember] public string option_operagx_mod_next_version
		{
			get { return GetConfigValue(m_option_operagx_mod_next_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_next_version); }
		}
		string m_option_operagx_mod_next_version = "1.0.0.0";
		[DataMember] public string option_operagx_mod_game_name
		{
			get { return GetConfigValue(m_option_operagx_mod_game_name); }
			set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_game_name); }
		}
		string m_option_operagx_mod_game_name = "${project_name}";
		[DataMember] public string option_operagx_mod_guid
		{
			get { return GetConfigValue(m_option_operagx_mod_guid); }
			// Uses the same normalisation as the non-mod GUID, so blank input clears the stored
			// value instead of being ignored.
			set { value = (value == null || value.Trim().Length == 0) ? "" : value; SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_guid); }
		}
		string m_option_operagx_mod_guid = "";
		[DataMember] public string option_operagx_mod_team_name
		{
			get { return GetConfigValue(m_option_operagx_mod_team_name); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_name); }
		}
		string m_option_operagx_mod_team_name = "";
		[DataMember] public string option_operagx_mod_team_id
		{
			get { return GetConfigValue(m_option_operagx_mod_team_id); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_id); }
		}
		string m_option_operagx_mod_team_id = "";
		[DataMember] public string option_operagx_mod_editUrl
		{
			get { return GetConfigValue(m_option_operagx_mod_editUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_editUrl); }
		}
		string m_option_operagx_mod_editUrl = "";
		[DataMember] public string option_operagx_mod_internalShareUrl
		{
			get { return GetConfigValue(m_option_operagx_mod_internalShareUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_internalShareUrl); }
		}
		string m_option_operagx_mod_internalShareUrl = "";
		[DataMember] public string option_operagx_mod_publicShareUrl
		{
			get { return GetConfigValue(m_option_operagx_mod_publicShareUrl); }
			set { if (value == null || value.Trim().Length == 0) { return; } SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_publicShareUrl); }
		}
		string m_option_operagx_mod_publicShareUrl = "";

		/// <summary>
		/// Returns a one-element list holding the inherited path, which is the only file this
		/// options resource reports.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			List<string> paths = new List<string>();
			paths.Add(path);
			return paths;
		}

		/// <summary>
		/// Runs the base post-load steps first, then cleans ConfigValues, which maps a config name
		/// to a dictionary of property name to stored text.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// Pairs to delete are collected first and removed afterwards, because removing entries
			// from a Dictionary while enumerating it throws InvalidOperationException.
			List<KeyValuePair<string, string>> keysToDelete = new List<KeyValuePair<string, string>>();
			if (ConfigValues != null && ConfigValues.Keys != null)
			{
				foreach (string config in ConfigValues.Keys)
				{
					foreach (string propertyName in ConfigValues[config].Keys)
					{
						// ToLower makes the "null" test case-insensitive, so stored values "",
						// "null" and "NULL" are all marked for removal, while "nullable" is kept.
						if (string.IsNullOrEmpty(ConfigValues[config][propertyName]) || "null" == ConfigValues[config][propertyName].ToLower())
						{
							keysToDelete.Add(new KeyValuePair<string, string>(config, propertyName));
						}
					}
				}
			}
			foreach(var keyToDelete in keysToDelete)
			{
				ConfigValues[keyToDelete.Key].Remove(keyToDelete.Value);
				// A config is removed once its inner dictionary is empty. That happens only after
				// every listed key of that config is gone, so later pairs in this loop never look
				// up a removed config.
				if (ConfigValues[keyToDelete.Key].Count == 0)
				{
					ConfigValues.Remove(keyToDelete.Key);
				}
			}
			// The resource is marked dirty only when at least one entry was removed. A clean file
			// does not mark it dirty.
			if (0 < keysToDelete.Count)
			{
				SetDirty();
			}
		}

		/// <summary>
		/// Parses the raw JSON, sets this instance's version to 1.1, writes
		/// resourceVersion.ToString() into the "resourceVersion" field, and re-serialises with
		/// JSONSerialiseInfo.DefaultSettings. All other fields pass through unchanged.
		/// </summary>
		public override string Upgrade(string _object)
		{
			// Upgrading root settings
			Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.Linq.JObject.Parse(_object);
			version = new SerialiseVersion(1, 1);
			jo["resourceVersion"] = resourceVersion.ToString();
			return JsonConvert.SerializeObject(jo, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// Fixes the resource name to "operagx" and the version to 1.1. The base PostDeserialise
		/// marks the project dirty when a loaded file carries a different version.
		/// </summary>
		public GMOperaGXOptions()
		{
			mName = "operagx";
			version = new SerialiseVersion(1, 1);
		}
	}
}
