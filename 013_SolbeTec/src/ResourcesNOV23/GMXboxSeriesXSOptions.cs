/*
 * Holds one set of build settings as serialisable properties, each backed by a private field with
 * a default value and routed through helper methods of GMOptionsBase. Plain values go through
 * GetConfigValue and SetConfigValueAndThrowChange, while file locations go through
 * GetConfigOptionPath and SetConfigOptionPath. GetAllFilePaths turns the splash and logo settings
 * into the list of files that belong with this options resource. Upgrade rewrites older JSON so it
 * carries every key the current version expects, then stamps the version. The constructor sets the
 * same version number that Upgrade stamps, so a new object and an upgraded one agree.
 */
using SolbeTec.Inspector23;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// Under the data contract model only members marked DataMember take part in serialisation, so
    /// the public properties, not the private m_ fields, are what get written and read, and every
    /// saved value passes through the accessors.
    /// </summary>
    [DataContract]
    public class GMXboxSeriesXSOptions : GMOptionsBase
    {
        /// <summary>
        /// Each property has the same shape: the getter hands its backing field to GetConfigValue
        /// and returns what comes back, and the setter passes the field by ref, so the helper, not
        /// the property, decides whether and how the field is written. A new option needs both a
        /// DataMember property and its own field wired this way.
        /// </summary>
        [DataMember]
        public string option_xboxseriesxs_display_name
        {
            get => GetConfigValue(m_option_xboxseriesxs_display_name);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_display_name);
        }
        private string m_option_xboxseriesxs_display_name = "Created with GameMaker";

        [DataMember]
        public string option_xboxseriesxs_description
        {
            get => GetConfigValue(m_option_xboxseriesxs_description);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_description);
        }
        private string m_option_xboxseriesxs_description = "Your Description";

        [DataMember]
        public string option_xboxseriesxs_publisher
        {
            get => GetConfigValue(m_option_xboxseriesxs_publisher);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher);
        }
        private string m_option_xboxseriesxs_publisher = "Company Name";

        [DataMember]
        public string option_xboxseriesxs_publisher_display_name
        {
            get => GetConfigValue(m_option_xboxseriesxs_publisher_display_name);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher_display_name);
        }
        private string m_option_xboxseriesxs_publisher_display_name = "Company Display Name";

        [DataMember]
        public string option_xboxseriesxs_version
        {
            get => GetConfigValue(m_option_xboxseriesxs_version);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_version);
        }
        private string m_option_xboxseriesxs_version = "1.0.0.0";

        [DataMember]
        public string option_xboxseriesxs_product_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_product_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_product_id);
        }
        private string m_option_xboxseriesxs_product_id = "";

        [DataMember]
        public string option_xboxseriesxs_title_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_title_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_title_id);
        }
        private string m_option_xboxseriesxs_title_id = "01234567";

        [DataMember]
        public string option_xboxseriesxs_service_config_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_service_config_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_service_config_id);
        }
        private string m_option_xboxseriesxs_service_config_id = "00000000-0000-0000-0000-000000000000";

        [DataMember]
        public string option_xboxseriesxs_program_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_program_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_program_id);
        }
        private string m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";

        [DataMember]
        public string option_xboxseriesxs_store_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_store_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_store_id);
        }
        private string m_option_xboxseriesxs_store_id = "";

        [DataMember]
        public string option_xboxseriesxs_msaappid
        {
            get => GetConfigValue(m_option_xboxseriesxs_msaappid);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_msaappid);
        }
        private string m_option_xboxseriesxs_msaappid = "";

        [DataMember]
        public string option_xboxseriesxs_content_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_content_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_content_id);
        }
        private string m_option_xboxseriesxs_content_id = "";

        [DataMember]
        public string option_xboxseriesxs_ekbid
        {
            get => GetConfigValue(m_option_xboxseriesxs_ekbid);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_ekbid);
        }
        private string m_option_xboxseriesxs_ekbid = "";

        [DataMember]
        public string option_xboxseriesxs_playfab_party_id
        {
            get => GetConfigValue(m_option_xboxseriesxs_playfab_party_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_playfab_party_id);
        }
        private string m_option_xboxseriesxs_playfab_party_id = "00000";

        [DataMember]
        public bool option_xboxseriesxs_simplified_user_model
        {
            get => GetConfigValue(m_option_xboxseriesxs_simplified_user_model);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_simplified_user_model);
        }
        /// <summary>
        /// Upgrade adds this key with the value false to JSON older than 1.1 that lacks it. Keeping
        /// this default equal to that value means old and new projects start the same.
        /// </summary>
        private bool m_option_xboxseriesxs_simplified_user_model = false;

        /// <summary>
        /// Only the permission, splash and logo settings carry an Inspectable attribute, each
        /// naming a category key; the other properties are marked only for serialisation.
        /// </summary>
        [DataMember, Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_xbox_live
        {
            get => GetConfigValue(m_option_xboxseriesxs_require_xbox_live);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_xbox_live);
        }
        private bool m_option_xboxseriesxs_require_xbox_live = false;

        [DataMember, Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_game_chat
        {
            get => GetConfigValue(m_option_xboxseriesxs_require_game_chat);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_game_chat);
        }
        private bool m_option_xboxseriesxs_require_game_chat = false;

        /// <summary>
        /// The setter does no range check of its own, so any limit on the slot count, including
        /// zero or negative values, is left to the helper or to callers.
        /// </summary>
        [DataMember, Inspectable(Category = "Inspector_Category_Permissions")]
        public int option_xboxseriesxs_game_chat_slots
        {
            get => GetConfigValue(m_option_xboxseriesxs_game_chat_slots);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_game_chat_slots);
        }
        private int m_option_xboxseriesxs_game_chat_slots = 4;

        [DataMember, Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_audio_recording
        {
            get => GetConfigValue(m_option_xboxseriesxs_require_audio_recording);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_audio_recording);
        }
        private bool m_option_xboxseriesxs_require_audio_recording = false;

        [DataMember]
        public int option_xboxseriesxs_stats_system
        {
            get => GetConfigValue(m_option_xboxseriesxs_stats_system);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_stats_system);
        }
        private int m_option_xboxseriesxs_stats_system = 0;

        /// <summary>
        /// The two manifest settings and the splash and logo settings are file locations, so they
        /// use the path helpers rather than the plain value helpers; the other string settings,
        /// such as the texture page size, do not.
        /// </summary>
        [DataMember]
        public string option_xboxseriesxs_service_config_manifest
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_service_config_manifest);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_service_config_manifest);
        }
        private string m_option_xboxseriesxs_service_config_manifest = "";

        [DataMember]
        public string option_xboxseriesxs_network_config_manifest
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_network_config_manifest);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_network_config_manifest);
        }
        private string m_option_xboxseriesxs_network_config_manifest = "";

        [DataMember, Inspectable(Category = "Inspector_Category_Splash")]
        public string option_xboxseriesxs_splash_screen
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_splash_screen);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_splash_screen);
        }
        /// <summary>
        /// Path defaults begin with the ${base_options_dir} token and use backslash separators.
        /// GetAllFilePaths swaps that token out, and a stored path without it passes through
        /// Replace unchanged and is checked as written.
        /// </summary>
        private string m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_store
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_store);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_store);
        }
        private string m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_small
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_small);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_small);
        }
        private string m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_medium
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_medium);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_medium);
        }
        private string m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_large
        {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_large);
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_large);
        }
        private string m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public uint option_xboxseriesxs_logo_background_colour
        {
            get => GetConfigValue(m_option_xboxseriesxs_logo_background_colour);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_logo_background_colour);
        }
        /// <summary>
        /// This default is above int.MaxValue (2147483647), so an int field could not hold it, and
        /// this setting is a uint unlike the other numeric settings.
        /// </summary>
        private uint m_option_xboxseriesxs_logo_background_colour = 4282795590;

        [DataMember, Inspectable(Category = "Inspector_Category_Logo")]
        public int option_xboxseriesxs_foreground_text
        {
            get => GetConfigValue(m_option_xboxseriesxs_foreground_text);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_foreground_text);
        }
        private int m_option_xboxseriesxs_foreground_text = 0;

        [DataMember]
        public bool option_xboxseriesxs_interpolate_pixels
        {
            get => GetConfigValue(m_option_xboxseriesxs_interpolate_pixels);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_interpolate_pixels);
        }
        private bool m_option_xboxseriesxs_interpolate_pixels = false;

        [DataMember]
        public int option_xboxseriesxs_scale
        {
            get => GetConfigValue(m_option_xboxseriesxs_scale);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_scale);
        }
        private int m_option_xboxseriesxs_scale = 0;

        [DataMember]
        public string option_xboxseriesxs_texture_page
        {
            get => GetConfigValue(m_option_xboxseriesxs_texture_page);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_texture_page);
        }
        /// <summary>
        /// The size is kept as text in the plain value helpers and is not parsed here.
        /// </summary>
        private string m_option_xboxseriesxs_texture_page = "2048x2048";

        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_x
        {
            get => GetConfigValue(m_option_xboxseriesxs_support_4k_one_x);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_x);
        }
        private bool m_option_xboxseriesxs_support_4k_one_x = false;

        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_s
        {
            get => GetConfigValue(m_option_xboxseriesxs_support_4k_one_s);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_s);
        }
        private bool m_option_xboxseriesxs_support_4k_one_s = false;

        [DataMember]
        public bool option_xboxseriesxs_support_4k_sx
        {
            get => GetConfigValue(m_option_xboxseriesxs_support_4k_sx);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_sx);
        }
        private bool m_option_xboxseriesxs_support_4k_sx = false;


        [DataMember]
        public bool option_xboxseriesxs_support_4k_ss
        {
            get => GetConfigValue(m_option_xboxseriesxs_support_4k_ss);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_ss);
        }
        private bool m_option_xboxseriesxs_support_4k_ss = false;

        [DataMember]
        public string option_xboxseriesxs_languages
        {
            get => GetConfigValue(m_option_xboxseriesxs_languages);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_languages);
        }
        /// <summary>
        /// This default holds only XML comment lines, joined by a newline and a leading space, with
        /// the quotes escaped for C#. It carries guidance text and no language entries.
        /// </summary>
        private string m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n <!-- os_get_language will only return languages listed -->\n <!-- \"en-us\" is supported by default, do not add it here-->\n <!-- See \"NLS APIs and Localization\" white paper -->\n <!-- from developer.xboxlive.com for info -->";

        [DataMember]
        public int option_xboxseriesxs_pls_mode
        {
            get => GetConfigValue(m_option_xboxseriesxs_pls_mode);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_pls_mode);
        }
        private int m_option_xboxseriesxs_pls_mode = 0;

        [DataMember]
        public int option_xboxseriesxs_pls_size
        {
            get => GetConfigValue(m_option_xboxseriesxs_pls_size);
            set => SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_pls_size);
        }
        private int m_option_xboxseriesxs_pls_size = 0;

        /// <summary>
        /// Builds the list of files owned by this resource. The resource's own path always comes
        /// first. After it comes one entry for each asset whose ${options_dir} copy exists, in the
        /// order large, store, small and medium logo, then splash.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            List<string> ret = new() { path };

            // Swapping ${base_options_dir} for ${options_dir} points the existence check at the
            // ${options_dir} location. For example, the default large logo is checked as
            // ${options_dir}\xboxseriesxs\logos\LargeLogo.png.
            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_large.Replace("${base_options_dir}", "${options_dir}")))
            {
                // The listed entry is rebuilt from GetDirectory(), a "logos" subfolder and only
                // the file name. A match on the example above is therefore listed as the
                // combination of GetDirectory(), logos and LargeLogo.png, whatever folders the
                // stored value had.
                ret.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_large)));
            }

            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_store.Replace("${base_options_dir}", "${options_dir}")))
            {
                ret.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_store)));
            }

            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_small.Replace("${base_options_dir}", "${options_dir}")))
            {
                ret.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_small)));
            }

            if (FileIO.CheckFileExists(option_xboxseriesxs_logo_medium.Replace("${base_options_dir}", "${options_dir}")))
            {
                ret.Add(FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_medium)));
            }

            if (FileIO.CheckFileExists(option_xboxseriesxs_splash_screen.Replace("${base_options_dir}", "${options_dir}")))
            {
                // The splash screen is listed directly under GetDirectory(), without the logos
                // subfolder that the four logos use.
                ret.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_xboxseriesxs_splash_screen)));
            }

            // If none of the five files exists, the list holds only path.
            return ret;
        }

        /// <summary>
        /// Brings saved JSON up to version 1.1. It works on the parsed tree rather than on this
        /// object's properties, and returns the rewritten text.
        /// </summary>
        public override string Upgrade(string _object)
        {
            // JObject.Parse throws on text that is not a JSON object, so malformed input never
            // reaches the version checks.
            var root = JObject.Parse(_object);

            // A null loadedVersion is treated as older, so the step runs. Otherwise the value is
            // compared with "1.1" through the version type's own operator, and input already at
            // 1.1 or later skips the step. A key that is already present keeps its value, so
            // repeating the upgrade changes nothing for that key.
            if (loadedVersion is null || loadedVersion < "1.1")
            {
                // New as of v1.1
                if (!root.ContainsKey("option_xboxseriesxs_simplified_user_model"))
                    root["option_xboxseriesxs_simplified_user_model"] = false;
            }
            // This runs on every call, whatever version the input had. It sets version on this
            // object, not in the JSON tree.
            version = new SerialiseVersion(1, 1);
            // The text form of resourceVersion is written into the tree, overwriting any value the
            // input held under that key.
            root["resourceVersion"] = resourceVersion.ToString();

            // The shared JSONSerialiseInfo.DefaultSettings, not the library's defaults, controls
            // how the tree is written back out as text.
            return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// A new object starts at version 1.1, the version Upgrade stamps, and gets its display
        /// name. Every setting starts from its field initialiser.
        /// </summary>
        public GMXboxSeriesXSOptions()
        {
            version = new SerialiseVersion(1, 1);
            mName = "Xbox Series XS";
        }
    }
}
