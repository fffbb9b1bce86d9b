/*
 * Holds one options group's settings: display settings (pixel interpolation, scale, texture page
 * size, cursor) plus two parallel sets of version, game name, identifier, team and link strings,
 * the second set carrying a "mod" infix. Every property getter hands its backing field to
 * GetConfigValue, and every setter stores through SetConfigValueAndThrowChange with the field
 * passed by ref, so reads and writes go through the inherited per-configuration machinery. After
 * loading, PostDeserialise prunes empty or "null" per-configuration entries from ConfigValues.
 * Upgrade rewrites older JSON to the current serialisation version.
 */
using SolbeTec.Resources;
using SolbeTec.ResourcesShare;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMOperaGXOptions : GMOptionsBase
    {
        /// <summary>
        /// These initialisers are the values a fresh instance starts with; each is passed to
        /// GetConfigValue by value and to SetConfigValueAndThrowChange by ref, so they are the
        /// storage the accessors below read and write.
        /// </summary>
        private bool m_option_operagx_interpolate_pixels = true;
        private int m_option_operagx_scale = 0;
        private string m_option_operagx_texture_page = "2048x2048";
        private bool m_option_operagx_display_cursor = true;
        private string m_option_operagx_version = "1.0.0.0";
        private string m_option_operagx_next_version = "1.0.0.0";
        /// <summary>
        /// The default is the literal placeholder text ${project_name}; nothing in this class
        /// replaces it.
        /// </summary>
        private string m_option_operagx_game_name = "${project_name}";
        private string m_option_operagx_guid = "";
        private string m_option_operagx_team_name = "";
        private string m_option_operagx_team_id = "";
        private string m_option_operagx_editUrl = "";
        private string m_option_operagx_internalShareUrl = "";
        private string m_option_operagx_publicShareUrl = "";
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
        /// The base constructor runs first and builds its path finder from GetType(), which already
        /// reports this derived type, so the paths and options name come from this class.
        /// </summary>
        public GMOperaGXOptions()
        {
            mName = "operagx";
            // Version 1.1 is what the base PostDeserialise compares against loadedVersion, and
            // Upgrade sets the same value.
            version = new SerialiseVersion(1, 1);
        }

        [DataMember]
        public bool option_operagx_interpolate_pixels
        {
            get { return GetConfigValue(m_option_operagx_interpolate_pixels); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_interpolate_pixels); }
        }
        [DataMember]
        public int option_operagx_scale
        {
            get { return GetConfigValue(m_option_operagx_scale); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_scale); }
        }
        [DataMember]
        public string option_operagx_texture_page
        {
            get { return GetConfigValue(m_option_operagx_texture_page); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_texture_page); }
        }
        [DataMember]
        public bool option_operagx_display_cursor
        {
            get { return GetConfigValue(m_option_operagx_display_cursor); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_display_cursor); }
        }
        [DataMember]
        public string option_operagx_version
        {
            get { return GetConfigValue(m_option_operagx_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_version); }
        }
        [DataMember]
        public string option_operagx_next_version
        {
            get { return GetConfigValue(m_option_operagx_next_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_next_version); }
        }
        [DataMember]
        public string option_operagx_game_name
        {
            get { return GetConfigValue(m_option_operagx_game_name); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_game_name); }
        }
        [DataMember]
        public string option_operagx_guid
        {
            get { return GetConfigValue(m_option_operagx_guid); }
            set
            {
                // Null or whitespace is turned into an empty string and still stored, so the
                // identifier can be cleared: assigning "   " stores "".
                if(string.IsNullOrWhiteSpace(value))
                    value = string.Empty;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_guid);
            }
        }
        [DataMember]
        public string option_operagx_team_name
        {
            get { return GetConfigValue(m_option_operagx_team_name); }
            set
            {
                // Unlike the identifier, null or whitespace is ignored here and the previous value
                // stays: after setting "abc", assigning "" leaves "abc". The same rule holds for
                // the team id and the three link properties.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_team_name);
            }
        }
        [DataMember]
        public string option_operagx_team_id
        {
            get { return GetConfigValue(m_option_operagx_team_id); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_team_id);
            }
        }
        [DataMember]
        public string option_operagx_editUrl
        {
            get { return GetConfigValue(m_option_operagx_editUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_editUrl);
            }
        }
        [DataMember]
        public string option_operagx_internalShareUrl
        {
            get { return GetConfigValue(m_option_operagx_internalShareUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_internalShareUrl);
            }
        }
        [DataMember]
        public string option_operagx_publicShareUrl
        {
            get { return GetConfigValue(m_option_operagx_publicShareUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_publicShareUrl);
            }
        }
        [DataMember]
        public string option_operagx_mod_version
        {
            get { return GetConfigValue(m_option_operagx_mod_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_version); }
        }
        [DataMember]
        public string option_operagx_mod_next_version
        {
            get { return GetConfigValue(m_option_operagx_mod_next_version); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_next_version); }
        }
        [DataMember]
        public string option_operagx_mod_game_name
        {
            get { return GetConfigValue(m_option_operagx_mod_game_name); }
            set { SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_game_name); }
        }
        [DataMember]
        public string option_operagx_mod_guid
        {
            get { return GetConfigValue(m_option_operagx_mod_guid); }
            set
            {
                // Same clearing rule as option_operagx_guid: blank input stores an empty string.
                if (string.IsNullOrWhiteSpace(value))
                    value = string.Empty;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_guid);
            }
        }
        [DataMember]
        public string option_operagx_mod_team_name
        {
            get { return GetConfigValue(m_option_operagx_mod_team_name); }
            set
            {
                // The mod team and link setters skip null or whitespace in the same way, so they
                // cannot be cleared through the setter.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_name);
            }
        }
        [DataMember]
        public string option_operagx_mod_team_id
        {
            get { return GetConfigValue(m_option_operagx_mod_team_id); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_team_id);
            }
        }
        [DataMember]
        public string option_operagx_mod_editUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_editUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_editUrl);
            }
        }
        [DataMember]
        public string option_operagx_mod_internalShareUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_internalShareUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_internalShareUrl);
            }
        }
        [DataMember]
        public string option_operagx_mod_publicShareUrl
        {
            get { return GetConfigValue(m_option_operagx_mod_publicShareUrl); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                SetConfigValueAndThrowChange(value, ref m_option_operagx_mod_publicShareUrl);
            }
        }

        /// <summary>
        /// Only the single file at path is reported, since all settings of this group are held in
        /// one resource file.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            return new() { path };
        }

        public override void PostDeserialise(GMProject _project)
        {
            // The base call runs first, so its version check may already mark the project dirty
            // before the pruning below.
            base.PostDeserialise(_project);

            // Pairs are collected first and removed afterwards because removing from a Dictionary
            // while enumerating its keys throws InvalidOperationException.
            List<KeyValuePair<string, string>> toRemove = new List<KeyValuePair<string, string>>();
            if (ConfigValues != null && ConfigValues.Keys != null)
            {
                foreach (var config in ConfigValues.Keys)
                {
                    foreach (var name in ConfigValues[config].Keys)
                    {
                        // An entry counts as empty when its stored text is null, "" or "null" in
                        // any letter case, for example a Release entry holding "NULL" for
                        // option_operagx_guid; the null and empty checks run first, so ToLower
                        // sees a non-empty string.
                        if((string.IsNullOrEmpty(ConfigValues[config][name])) || ConfigValues[config][name]?.ToLower() == "null")
                            toRemove.Add(new KeyValuePair<string, string>(config, name));
                    }
                }
            }
            foreach (KeyValuePair<string, string> pair in toRemove)
            {
                // Removing the pair drops that one property override for that configuration.
                ConfigValues[pair.Key].Remove(pair.Value);
                // A configuration left with no overrides is removed entirely. Example:
                // ConfigValues {"Release": {"option_operagx_guid": "null"}} loses the pair and
                // then the now-empty "Release" key.
                if(ConfigValues[pair.Key].Count == 0)
                    ConfigValues.Remove(pair.Key);
            }
            // The resource is marked dirty only when something was pruned, so an unchanged load
            // does not force a save.
            if (0 < toRemove.Count)
                SetDirty();
        }

        /// <summary>
        /// Parses the stored JSON, moves this instance to version 1.1 and writes resourceVersion
        /// into the "resourceVersion" key; all other keys are re-serialised as parsed using
        /// JSONSerialiseInfo.DefaultSettings. Malformed input makes JObject.Parse throw.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject job = JObject.Parse(_object);
            version = new SerialiseVersion(1, 1);
            // version is assigned before resourceVersion is read, so the written value is taken
            // after the version change.
            job["resourceVersion"] = resourceVersion.ToString();
            return JsonConvert.SerializeObject(job, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
