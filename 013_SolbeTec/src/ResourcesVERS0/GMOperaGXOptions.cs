/*
 * Holds the Opera GX target options as a data contract, each option a DataMember property over a
 * private field with a default value. Getters read through GetConfigValue and setters write
 * through SetConfigValueAndThrowChange, so per-config values and change notification are handled
 * in the base classes. GetPropertyDict in GMOptionsBase finds these properties by their DataMember
 * attribute. Setters treat blank input in one of two ways: the guid setters store an empty string,
 * while the team and URL setters ignore it. After loading, PostDeserialise strips config overrides
 * whose stored text is empty or "null".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMOperaGXOptions : GMOptionsBase
    {
        /// <summary>
        /// The base constructor has already built the path finder from GetType(), so this
        /// constructor only sets the name and version. Version 1.1 must match the one Upgrade
        /// writes, because base PostDeserialise marks the project dirty whenever the loaded version
        /// differs.
        /// </summary>
        public GMOperaGXOptions()
        {
            mName = "operagx";
            version = new SerialiseVersion(1, 1);
        }

        private bool m_option_operagx_interpolate_pixels = true;
        private bool m_option_operagx_transparent_background = false;
        [DataMember]
        public bool option_operagx_transparent_background
        {
            get { return GetConfigValue(m_option_operagx_transparent_background); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_transparent_background); }
        }

        [DataMember]
        public bool option_operagx_interpolate_pixels
        {
            get { return GetConfigValue(m_option_operagx_interpolate_pixels); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_interpolate_pixels); }
        }

        /// <summary>
        /// No initialiser, so the default scale is 0.
        /// </summary>
        private int m_option_operagx_scale;
        [DataMember]
        public int option_operagx_scale
        {
            get { return GetConfigValue(m_option_operagx_scale); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_scale); }
        }

        private string m_option_operagx_texture_page = "2048x2048";
        [DataMember]
        public string option_operagx_texture_page
        {
            get { return GetConfigValue(m_option_operagx_texture_page); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_texture_page); }
        }

        private bool m_option_operagx_display_cursor = true;
        [DataMember]
        public bool option_operagx_display_cursor
        {
            get { return GetConfigValue(m_option_operagx_display_cursor); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_display_cursor); }
        }

        private string m_option_operagx_version = "1.0.0.0";
        [DataMember]
        public string option_operagx_version
        {
            get { return GetConfigValue(m_option_operagx_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_version); }
        }

        private string m_option_operagx_next_version = "1.0.0.0";
        [DataMember]
        public string option_operagx_next_version
        {
            get { return GetConfigValue(m_option_operagx_next_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_next_version); }
        }

        /// <summary>
        /// The placeholder is stored as literal text; this class never expands it.
        /// </summary>
        private string m_option_operagx_game_name = "${project_name}";
        [DataMember]
        public string option_operagx_game_name
        {
            get { return GetConfigValue(m_option_operagx_game_name); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_game_name); }
        }

        private string m_option_operagx_guid = "";
        [DataMember]
        public string option_operagx_guid
        {
            get { return GetConfigValue(m_option_operagx_guid); }
            set
            {
                // Null or whitespace-only input is stored as an empty string, so the guid can be
                // cleared. For example, "   " becomes "" and is then passed on, unlike the team
                // and URL setters below.
                if (String.IsNullOrWhiteSpace(value))
                {
                    value = String.Empty;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_guid);
            }
        }

        private string m_option_operagx_team_name = "";
        [DataMember]
        public string option_operagx_team_name
        {
            get { return GetConfigValue(m_option_operagx_team_name); }
            set 
            {
                // Blank input returns before any change is made, so the old value stays. Once set,
                // a team name cannot be cleared back to "" through this setter.
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_team_name); 
            }
        }

        private string m_option_operagx_team_id = "";
        [DataMember]
        public string option_operagx_team_id
        {
            get { return GetConfigValue(m_option_operagx_team_id); }
            set
            {
                // Same rule as team name: blank input is ignored and the current id is kept.
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_team_id);
            }
        }

        private string m_option_operagx_editUrl = "";
        [DataMember]
        public string option_operagx_editUrl
        {
            get { return GetConfigValue(m_option_operagx_editUrl); }
            set
            {
                // Blank input is ignored, so an existing URL is only ever replaced by another
                // non-blank one.
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_editUrl);
            }
        }

        private string m_option_operagx_internalShareUrl = "";
        [DataMember]
        public string option_operagx_internalShareUrl
        {
            get { return GetConfigValue(m_option_operagx_internalShareUrl); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_internalShareUrl);
            }
        }

        private string m_option_operagx_publicShareUrl = "";
        [DataMember]
        public string option_operagx_publicShareUrl
        {
            get { return GetConfigValue(m_option_operagx_publicShareUrl); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_publicShareUrl);
            }
        }

        private string m_option_operagx_mod_version = "1.0.0.0";
        [DataMember]
        public string option_operagx_mod_version
        {
            get { return GetConfigValue(m_option_operagx_mod_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_version); }
        }

        private string m_option_operagx_mod_next_version = "1.0.0.0";
        [DataMember]
        public string option_operagx_mod_next_version
        {
            get { return GetConfigValue(m_option_operagx_mod_next_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_next_version); }
        }

        private string m_option_operagx_mod_game_name = "${project_name}";
        [DataMember]
        public string option_operagx_mod_game_name
        {
            get { return GetConfigValue(m_option_operagx_mod_game_name); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_game_name); }
        }

        private string m_option_operagx_mod_guid = "";
        [DataMember]
        public string option_operagx_mod_guid
        {
            get { return GetConfigValue(m_option_operagx_mod_guid); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    // Same as the main guid: blank input becomes an empty string and is stored, so
                    // this guid can be cleared.
                    value = String.Empty;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_guid);
            }
        }

        private string m_option_operagx_mod_team_name = "";
        [DataMember]
        public string option_operagx_mod_team_name
        {
            get { return GetConfigValue(m_option_operagx_mod_team_name); }
            set 
            {
                // Blank input is ignored here as in the main team name setter, so the stored name
                // can't be cleared this way.
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_name); 
            }
        }

        private string m_option_operagx_mod_team_id = "";
        [DataMember]
        public string option_operagx_mod_team_id
        {
            get { return GetConfigValue(m_option_operagx_mod_team_id); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_id);
            }
        }

        private string m_option_operagx_mod_editUrl = "";
        [DataMember]
        public string option_operagx_mod_editUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_editUrl); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_editUrl);
            }
        }

        private string m_option_operagx_mod_internalShareUrl = "";
        [DataMember]
        public string option_operagx_mod_internalShareUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_internalShareUrl); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_internalShareUrl);
            }
        }

        private string m_option_operagx_mod_publicShareUrl = "";
        [DataMember]
        public string option_operagx_mod_publicShareUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_publicShareUrl); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_publicShareUrl);
            }
        }

        /// <summary>
        /// Returns a one-element list holding only this resource's own path. The options have no
        /// other files listed here.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> paths = new List<string>() { path };

            return paths;
        }

        /// <summary>
        /// The base call runs first, so the project may already be dirtied by a version mismatch
        /// before the override cleanup below.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Bad entries are gathered as (config name, property name) pairs and removed in a
            // second loop, because removing from a Dictionary while enumerating it throws
            // InvalidOperationException.
            List<KeyValuePair<string, string>> badConfigValues = new List<KeyValuePair<string, string>>();
            if (ConfigValues != null && ConfigValues.Keys != null)
            {
                foreach (var configPair in ConfigValues!)
                {
                    foreach (var valuePair in configPair.Value!)
                    {
                        // ToLower makes "null", "NULL" and "Null" all count as bad, along with
                        // null and "". For example, {"Release": {"option_operagx_team_id":
                        // "NULL"}} adds the pair (Release, option_operagx_team_id).
                        if (string.IsNullOrEmpty(valuePair.Value) || "null" == valuePair.Value?.ToLower())
                        {
                            badConfigValues.Add(new KeyValuePair<string, string>(configPair.Key, valuePair.Key));
                        }
                    }
                }
            }

            foreach (var pair in badConfigValues)
            {
                // In the example above, Release drops its only entry and reaches Count 0, so the
                // whole Release entry is removed next. This keeps no empty per-config dictionaries
                // behind.
                ConfigValues![pair.Key].Remove(pair.Value);
                if (ConfigValues![pair.Key].Count == 0)
                {
                    ConfigValues!.Remove(pair.Key);
                }
            }

            // The resource is marked dirty only when something was removed, so the cleaned config
            // values get saved.
            if (0 < badConfigValues.Count)
            {
                SetDirty();
            }
        }

        public override string Upgrade(string _object)
        {
            // Parses the stored JSON and sets the version to 1.1. It then writes resourceVersion
            // as a string into the object and reserialises it with the shared default settings.
            // Other fields pass through unchanged.
            Newtonsoft.Json.Linq.JObject jsonObject = Newtonsoft.Json.Linq.JObject.Parse(_object);
            version = new SerialiseVersion(1, 1);
            jsonObject["resourceVersion"] = resourceVersion.ToString();
            return Newtonsoft.Json.JsonConvert.SerializeObject(jsonObject, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
