/*
 * Holds the settings for the "Xbox Series XS" options set as a serialisable resource built on
 * GMOptionsBase. Each option is a DataMember property over a private m_ field. Plain values pass
 * through GetConfigValue and SetConfigValueAndThrowChange, while file-path options pass through
 * GetConfigOptionPath and SetConfigOptionPath instead. GetAllFilePaths lists the resource's own
 * file plus whichever logo and splash images exist, mapped into this resource's directory. Upgrade
 * rewrites JSON saved by versions before 1.1 so it carries the keys the current layout expects,
 * then stamps the version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Every option property below carries DataMember while its m_ backing field does not, so the
    /// serialised keys are the long option_xboxseriesxs_ property names that Upgrade also looks up.
    /// </summary>
    [DataContract]
    public class GMXboxSeriesXSOptions : GMOptionsBase
    {
        /// <summary>
        /// The 1.1 version set here must stay in step with the one Upgrade stamps, so new objects
        /// and upgraded ones report the same layout.
        /// </summary>
        public GMXboxSeriesXSOptions()
        {
            version = new SerialiseVersion(1, 1);

            // mName receives the fixed display label for this options set; nothing else in this
            // class reads it.
            mName = "Xbox Series XS";
        }

        #region Config Values

        [DataMember] public string option_xboxseriesxs_display_name
        {
            // The getter hands the stored field to GetConfigValue rather than returning it
            // directly, so any handling the base class applies on read happens for this option
            // too.
            get => GetConfigValue<string>(m_option_xboxseriesxs_display_name);
            // The field is passed by ref so SetConfigValueAndThrowChange can store the new value
            // itself. The same getter and setter pattern repeats for every plain string, bool, int
            // and uint option in this region.
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_display_name);
        }
        /// <summary>
        /// The field initialiser is the value a new object starts with; fields further down that
        /// have no initialiser start at C#'s default of false or 0.
        /// </summary>
        private string m_option_xboxseriesxs_display_name = "Created with GameMaker";

        [DataMember] public string option_xboxseriesxs_description
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_description);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_description);
        }
        private string m_option_xboxseriesxs_description = "Your Description";

        [DataMember] public string option_xboxseriesxs_publisher
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_publisher);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_publisher);
        }
        private string m_option_xboxseriesxs_publisher = "Company Name";

        [DataMember] public string option_xboxseriesxs_publisher_display_name
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_publisher_display_name);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_publisher_display_name);
        }
        private string m_option_xboxseriesxs_publisher_display_name = "Company Display Name";

        [DataMember] public string option_xboxseriesxs_version
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_version);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_version);
        }
        private string m_option_xboxseriesxs_version = "1.0.0.0";

        [DataMember] public string option_xboxseriesxs_product_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_product_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_product_id);
        }
        /// <summary>
        /// Empty by default, like the store, msaappid, content and ekbid identifiers below; a new
        /// object holds no value for them until one is set.
        /// </summary>
        private string m_option_xboxseriesxs_product_id = "";

        [DataMember]
        public string option_xboxseriesxs_title_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_title_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_title_id);
        }
        private string m_option_xboxseriesxs_title_id = "01234567";

        [DataMember] public string option_xboxseriesxs_service_config_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_service_config_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_service_config_id);
        }
        private string m_option_xboxseriesxs_service_config_id = "00000000-0000-0000-0000-000000000000";

        [DataMember] public string option_xboxseriesxs_program_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_program_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_program_id);
        }
        private string m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";

        [DataMember] public string option_xboxseriesxs_store_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_store_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_store_id);
        }
        private string m_option_xboxseriesxs_store_id = "";

        [DataMember] public string option_xboxseriesxs_msaappid
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_msaappid);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_msaappid);
        }
        private string m_option_xboxseriesxs_msaappid = "";

        [DataMember] public string option_xboxseriesxs_content_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_content_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_content_id);
        }
        private string m_option_xboxseriesxs_content_id = "";

        [DataMember] public string option_xboxseriesxs_ekbid
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_ekbid);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_ekbid);
        }
        private string m_option_xboxseriesxs_ekbid = "";

        [DataMember] public string option_xboxseriesxs_playfab_party_id
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_playfab_party_id);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_playfab_party_id);
        }
        /// <summary>
        /// The default here is a string, not a number, so leading zeros and its exact length are
        /// kept as written.
        /// </summary>
        private string m_option_xboxseriesxs_playfab_party_id = "00000";

        [DataMember]
        public bool option_xboxseriesxs_simplified_user_model
        {
            // Read through GetConfigValue<bool>, the same as the other flags, with the type
            // argument matching the field.
            get => GetConfigValue<bool>(m_option_xboxseriesxs_simplified_user_model);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_simplified_user_model);
        }
        /// <summary>
        /// No initialiser, so this is false on a new object. Upgrade writes the same false into
        /// JSON from before 1.1, where the key did not exist.
        /// </summary>
        private bool m_option_xboxseriesxs_simplified_user_model;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_xbox_live
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_xbox_live);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_xbox_live);
        }
        private bool m_option_xboxseriesxs_require_xbox_live;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_game_chat
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_game_chat);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_game_chat);
        }
        private bool m_option_xboxseriesxs_require_game_chat;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public int option_xboxseriesxs_game_chat_slots
        {
            get => GetConfigValue<int>(m_option_xboxseriesxs_game_chat_slots);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_game_chat_slots);
        }
        /// <summary>
        /// Unlike the other ints in this class, this one has a non-zero default of 4.
        /// </summary>
        private int m_option_xboxseriesxs_game_chat_slots = 4;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_audio_recording
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_audio_recording);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_audio_recording);
        }
        private bool m_option_xboxseriesxs_require_audio_recording;

        [DataMember]
        public int option_xboxseriesxs_stats_system
        {
            // An int selector that starts at 0 on a new object; this class places no range on it,
            // so any int is stored as given.
            get => GetConfigValue<int>(m_option_xboxseriesxs_stats_system);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_stats_system);
        }
        private int m_option_xboxseriesxs_stats_system;

        [DataMember]
        public string option_xboxseriesxs_service_config_manifest
        {
            // Manifest and image options use the path helpers instead of GetConfigValue, which
            // keeps path values on a separate route through the base class from plain strings.
            get => GetConfigOptionPath(m_option_xboxseriesxs_service_config_manifest);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_service_config_manifest);
        }
        /// <summary>
        /// Both manifest paths default to empty strings, so a new object points at no manifest
        /// file.
        /// </summary>
        private string m_option_xboxseriesxs_service_config_manifest = "";

        [DataMember]
        public string option_xboxseriesxs_network_config_manifest
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_network_config_manifest);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_network_config_manifest);
        }
        private string m_option_xboxseriesxs_network_config_manifest = "";

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Splash")]
        public string option_xboxseriesxs_splash_screen
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_splash_screen);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_splash_screen);
        }
        /// <summary>
        /// The default contains the ${base_options_dir} placeholder. GetAllFilePaths swaps it for
        /// ${options_dir} before checking whether the file exists.
        /// </summary>
        private string m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_store
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_store);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_store);
        }
        /// <summary>
        /// Each logo default follows the same ${base_options_dir}\xboxseriesxs\logos\ pattern, and
        /// only the file name part is kept when GetAllFilePaths builds its list.
        /// </summary>
        private string m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_small
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_small);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_small);
        }
        private string m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_medium
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_medium);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_medium);
        }
        private string m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_large
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_large);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_large);
        }
        private string m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public uint option_xboxseriesxs_logo_background_colour
        {
            get => GetConfigValue<uint>(m_option_xboxseriesxs_logo_background_colour);
            set => SetConfigValueAndThrowChange<uint>(value, ref m_option_xboxseriesxs_logo_background_colour);
        }
        /// <summary>
        /// The field is a uint because the literal 0xff464646 is larger than int.MaxValue; an int
        /// field could not take it without an unchecked conversion.
        /// </summary>
        private uint m_option_xboxseriesxs_logo_background_colour = 0xff464646;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public int option_xboxseriesxs_foreground_text
        {
            get => GetConfigValue<int>(m_option_xboxseriesxs_foreground_text);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_foreground_text);
        }
        /// <summary>
        /// No initialiser, so this selector starts at 0 on a new object.
        /// </summary>
        private int m_option_xboxseriesxs_foreground_text;


        [DataMember]
        public bool option_xboxseriesxs_interpolate_pixels
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_interpolate_pixels);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_interpolate_pixels);
        }
        private bool m_option_xboxseriesxs_interpolate_pixels;

        [DataMember]
        public int option_xboxseriesxs_scale
        {
            get => GetConfigValue<int>(m_option_xboxseriesxs_scale);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_scale);
        }
        /// <summary>
        /// Starts at 0, like pls_mode and pls_size further down; this class gives none of them a
        /// default of its own.
        /// </summary>
        private int m_option_xboxseriesxs_scale;

        [DataMember]
        public string option_xboxseriesxs_texture_page
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_texture_page);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_texture_page);
        }
        /// <summary>
        /// The texture page size is kept as text in "width x height" form, so this class does no
        /// parsing or range check on it.
        /// </summary>
        private string m_option_xboxseriesxs_texture_page = "2048x2048";

        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_x
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_x);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_one_x);
        }
        private bool m_option_xboxseriesxs_support_4k_one_x;

        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_s
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_s);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_one_s);
        }
        private bool m_option_xboxseriesxs_support_4k_one_s;

        [DataMember]
        public bool option_xboxseriesxs_support_4k_sx
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_sx);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_sx);
        }
        private bool m_option_xboxseriesxs_support_4k_sx;

        [DataMember]
        public bool option_xboxseriesxs_support_4k_ss
        {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_ss);
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_ss);
        }
        private bool m_option_xboxseriesxs_support_4k_ss;

        [DataMember]
        public string option_xboxseriesxs_languages
        {
            get => GetConfigValue<string>(m_option_xboxseriesxs_languages);
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_languages);
        }
        /// <summary>
        /// The default contains only XML comment lines joined by \n, so until the user edits it the
        /// text holds no markup outside comments.
        /// </summary>
        private string m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n <!-- os_get_language will only return languages listed -->\n <!-- \"en-us\" is supported by default, do not add it here-->\n <!-- See \"NLS APIs and Localization\" white paper -->\n <!-- from developer.xboxlive.com for info -->";

        [DataMember]
        public int option_xboxseriesxs_pls_mode
        {
            get => GetConfigValue<int>(m_option_xboxseriesxs_pls_mode);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_pls_mode);
        }
        private int m_option_xboxseriesxs_pls_mode;

        [DataMember]
        public int option_xboxseriesxs_pls_size
        {
            get => GetConfigValue<int>(m_option_xboxseriesxs_pls_size);
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_pls_size);
        }
        private int m_option_xboxseriesxs_pls_size;
        #endregion


        #region Functions
        /// <summary>
        /// The list starts with path, the resource's own file, so it is never empty. Each image
        /// option is then checked for existence, and each one found adds a path under
        /// GetDirectory(). Images are tested in this order: large, store, small, medium logo, then
        /// splash, and the list keeps that order.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            // add in logos/splash screen
            var files = new List<string>() { path };

            // Worked example: the default "${base_options_dir}\xboxseriesxs\logos\LargeLogo.png"
            // is checked as "${options_dir}\xboxseriesxs\logos\LargeLogo.png", and if that exists,
            // GetDirectory()/logos/LargeLogo.png is added. If the value lacks the placeholder,
            // Replace leaves it unchanged and that exact path is checked.
            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_large.Replace("${base_options_dir}", "${options_dir}"))) { files.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_large))); }
            // Only the file name of the option value survives into the added path, so two options
            // ending in the same file name would produce the same entry twice.
            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_store.Replace("${base_options_dir}", "${options_dir}"))) { files.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_store))); }
            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_small.Replace("${base_options_dir}", "${options_dir}"))) { files.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_small))); }
            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_medium.Replace("${base_options_dir}", "${options_dir}"))) { files.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_medium))); }
            // Unlike the four logos, the splash image is placed directly in GetDirectory(), with
            // no logos subfolder.
            if (FileIO.CheckFileExists(option_xboxseriesxs_splash_screen.Replace("${base_options_dir}", "${options_dir}"))) { files.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_xboxseriesxs_splash_screen))); }

            // Files that do not exist are left out without any error, so the caller gets only the
            // existing subset of images plus the resource file.
            return files;
        }
        #endregion

        #region Serialisation
        /// <summary>
        /// Works on the raw JSON text rather than on this object's fields. It parses the text into
        /// a JObject, adds keys that older versions lack, and serialises the tree back.
        /// JObject.Parse throws if _object is not a valid JSON object. A null loadedVersion counts
        /// as older than 1.1, so unversioned data gets the same upgrade.
        /// </summary>
        public override string Upgrade(string _object)
        {
            // pull master object in
            JObject root = JObject.Parse(_object);

            // add fields missing from older versions
            if (null == loadedVersion || loadedVersion < "1.1")
            {
                // The ContainsKey test means a value already present in the file is kept. Only an
                // absent key is filled with false, which matches the field's own default.
                if (!root.ContainsKey("option_xboxseriesxs_simplified_user_model"))      root["option_xboxseriesxs_simplified_user_model"] = false;
            }

            // set the version
            version = new SerialiseVersion(1, 1);
            // The key is written after version has been reset to 1.1, so the returned JSON carries
            // whatever resourceVersion reports at that point, not the version it was loaded with.
            root["resourceVersion"] = this.resourceVersion.ToString();
            // Only the rewritten text is returned; this object's option fields are not filled from
            // it here.
            return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
        }
        #endregion
    }
}
