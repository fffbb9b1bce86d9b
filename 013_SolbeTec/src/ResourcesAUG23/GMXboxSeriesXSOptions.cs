/*
 * Holds the Xbox Series XS platform settings of a project as one serializable options object. Each
 * setting is a private backing field with a default plus a public property. Plain values are read
 * through GetConfigValue and written through SetConfigValueAndThrowChange. File-path settings go
 * through GetConfigOptionPath and SetConfigOptionPath, and every call passes the backing field and
 * the property's own name as its key. GetAllFilePaths gathers the options file and any logo or
 * splash images found on disk, and Upgrade patches older saved JSON by adding the simplified user
 * model key when a pre-1.1 file lacks it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProjectTool;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23 {
	/// <summary>
	/// Every public option carries [DataMember] without a Name, so each is serialized under its
	/// exact property name. The JSON key that Upgrade adds relies on that, and the key strings
	/// passed to the config helpers use the same spelling, so renaming a property means changing
	/// its key string too.
	/// </summary>
	[DataContract]
    public class GMXboxSeriesXSOptions : GMOptionsBase {
        /// <summary>
        /// Backing field holding the default value. The property below hands it to GetConfigValue
        /// together with the key, so what a caller reads is whatever that helper returns, not this
        /// field read directly.
        /// </summary>
        private string m_option_xboxseriesxs_display_name = "Created with GameMaker";
        [DataMember]
        public string option_xboxseriesxs_display_name {
            get => GetConfigValue<string>(m_option_xboxseriesxs_display_name, "option_xboxseriesxs_display_name");
            // The setter passes the new value, a ref to the backing field, false and the same key.
            // Every non-path option in this class uses this exact call shape, so a new option
            // should copy it and change only the type, field and key.
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_display_name, false, "option_xboxseriesxs_display_name");
        }
        private string m_option_xboxseriesxs_description = "Your Description";
        [DataMember]
        public string option_xboxseriesxs_description {
            get => GetConfigValue<string>(m_option_xboxseriesxs_description, "option_xboxseriesxs_description");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_description, false, "option_xboxseriesxs_description");
        }
        private string m_option_xboxseriesxs_publisher = "Company Name";
        [DataMember]
        public string option_xboxseriesxs_publisher {
            get => GetConfigValue<string>(m_option_xboxseriesxs_publisher, "option_xboxseriesxs_publisher");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_publisher, false, "option_xboxseriesxs_publisher");
        }
        private string m_option_xboxseriesxs_publisher_display_name = "Company Display Name";
        [DataMember]
        public string option_xboxseriesxs_publisher_display_name {
            get => GetConfigValue<string>(m_option_xboxseriesxs_publisher_display_name, "option_xboxseriesxs_publisher_display_name");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_publisher_display_name, false, "option_xboxseriesxs_publisher_display_name");
        }
        private string m_option_xboxseriesxs_version = "1.0.0.0";
        [DataMember]
        public string option_xboxseriesxs_version {
            get => GetConfigValue<string>(m_option_xboxseriesxs_version, "option_xboxseriesxs_version");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_version, false, "option_xboxseriesxs_version");
        }
        /// <summary>
        /// Several identifiers (product, store, msaappid, content, ekbid) start as empty strings,
        /// unlike their neighbours with placeholder text, and nothing in this class checks or fills
        /// them.
        /// </summary>
        private string m_option_xboxseriesxs_product_id = "";
        [DataMember]
        public string option_xboxseriesxs_product_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_product_id, "option_xboxseriesxs_product_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_product_id, false, "option_xboxseriesxs_product_id");
        }
        private string m_option_xboxseriesxs_title_id = "01234567";
        [DataMember]
        public string option_xboxseriesxs_title_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_title_id, "option_xboxseriesxs_title_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_title_id, false, "option_xboxseriesxs_title_id");
        }
        private string m_option_xboxseriesxs_service_config_id = "00000000-0000-0000-0000-000000000000";
        [DataMember]
        public string option_xboxseriesxs_service_config_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_service_config_id, "option_xboxseriesxs_service_config_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_service_config_id, false, "option_xboxseriesxs_service_config_id");
        }
        private string m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";
        [DataMember]
        public string option_xboxseriesxs_program_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_program_id, "option_xboxseriesxs_program_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_program_id, false, "option_xboxseriesxs_program_id");
        }
        private string m_option_xboxseriesxs_store_id = "";
        [DataMember]
        public string option_xboxseriesxs_store_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_store_id, "option_xboxseriesxs_store_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_store_id, false, "option_xboxseriesxs_store_id");
        }
        private string m_option_xboxseriesxs_msaappid = "";
        [DataMember]
        public string option_xboxseriesxs_msaappid {
            get => GetConfigValue<string>(m_option_xboxseriesxs_msaappid, "option_xboxseriesxs_msaappid");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_msaappid, false, "option_xboxseriesxs_msaappid");
        }
        private string m_option_xboxseriesxs_content_id = "";
        [DataMember]
        public string option_xboxseriesxs_content_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_content_id, "option_xboxseriesxs_content_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_content_id, false, "option_xboxseriesxs_content_id");
        }
        private string m_option_xboxseriesxs_ekbid = "";
        [DataMember]
        public string option_xboxseriesxs_ekbid {
            get => GetConfigValue<string>(m_option_xboxseriesxs_ekbid, "option_xboxseriesxs_ekbid");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_ekbid, false, "option_xboxseriesxs_ekbid");
        }
        /// <summary>
        /// Kept as a string, so the leading zeros of the default survive unchanged; no format check
        /// is made on what is set.
        /// </summary>
        private string m_option_xboxseriesxs_playfab_party_id = "00000";
        [DataMember]
        public string option_xboxseriesxs_playfab_party_id {
            get => GetConfigValue<string>(m_option_xboxseriesxs_playfab_party_id, "option_xboxseriesxs_playfab_party_id");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_playfab_party_id, false, "option_xboxseriesxs_playfab_party_id");
        }
        /// <summary>
        /// Has no initializer, so it starts false. Upgrade writes false into older files that lack
        /// this key, so an upgraded file and a freshly built object agree.
        /// </summary>
        private bool m_option_xboxseriesxs_simplified_user_model;
        [DataMember]
        public bool option_xboxseriesxs_simplified_user_model {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_simplified_user_model, "option_xboxseriesxs_simplified_user_model");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_simplified_user_model, false, "option_xboxseriesxs_simplified_user_model");
        }
        /// <summary>
        /// The four options tagged Inspector_Category_Permissions form one group: the Xbox Live
        /// flag, the game chat flag, the chat slot count and the audio recording flag. Options
        /// without an Inspectable attribute carry no category at all.
        /// </summary>
        private bool m_option_xboxseriesxs_require_xbox_live;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_xbox_live {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_xbox_live, "option_xboxseriesxs_require_xbox_live");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_xbox_live, false, "option_xboxseriesxs_require_xbox_live");
        }
        private bool m_option_xboxseriesxs_require_game_chat;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_game_chat {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_game_chat, "option_xboxseriesxs_require_game_chat");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_game_chat, false, "option_xboxseriesxs_require_game_chat");
        }
        /// <summary>
        /// Plain int with a default of 4. The setter accepts any int, including zero or negative,
        /// since no range check is made here.
        /// </summary>
        private int m_option_xboxseriesxs_game_chat_slots = 4;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public int option_xboxseriesxs_game_chat_slots {
            get => GetConfigValue<int>(m_option_xboxseriesxs_game_chat_slots, "option_xboxseriesxs_game_chat_slots");
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_game_chat_slots, false, "option_xboxseriesxs_game_chat_slots");
        }
        private bool m_option_xboxseriesxs_require_audio_recording;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_audio_recording {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_require_audio_recording, "option_xboxseriesxs_require_audio_recording");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_require_audio_recording, false, "option_xboxseriesxs_require_audio_recording");
        }
        /// <summary>
        /// Starts at 0 and carries no Inspectable attribute. This class gives no meaning to its
        /// values and never reads it.
        /// </summary>
        private int m_option_xboxseriesxs_stats_system;
        [DataMember]
        public int option_xboxseriesxs_stats_system {
            get => GetConfigValue<int>(m_option_xboxseriesxs_stats_system, "option_xboxseriesxs_stats_system");
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_stats_system, false, "option_xboxseriesxs_stats_system");
        }
        /// <summary>
        /// Both manifest paths start empty, and GetAllFilePaths never looks at them, so a manifest
        /// file is not included in the listed files.
        /// </summary>
        private string m_option_xboxseriesxs_service_config_manifest = "";
        [DataMember]
        public string option_xboxseriesxs_service_config_manifest {
            // Path options use GetConfigOptionPath and SetConfigOptionPath instead of the generic
            // pair, and their setter takes no false flag.
            get => GetConfigOptionPath(m_option_xboxseriesxs_service_config_manifest, "option_xboxseriesxs_service_config_manifest");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_service_config_manifest, "option_xboxseriesxs_service_config_manifest");
        }
        private string m_option_xboxseriesxs_network_config_manifest = "";
        [DataMember]
        public string option_xboxseriesxs_network_config_manifest {
            get => GetConfigOptionPath(m_option_xboxseriesxs_network_config_manifest, "option_xboxseriesxs_network_config_manifest");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_network_config_manifest, "option_xboxseriesxs_network_config_manifest");
        }
        /// <summary>
        /// Default paths begin with the ${base_options_dir} token and use backslash separators.
        /// GetAllFilePaths swaps this token for ${options_dir} before checking whether the file
        /// exists.
        /// </summary>
        private string m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Splash")]
        public string option_xboxseriesxs_splash_screen {
            get => GetConfigOptionPath(m_option_xboxseriesxs_splash_screen, "option_xboxseriesxs_splash_screen");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_splash_screen, "option_xboxseriesxs_splash_screen");
        }
        /// <summary>
        /// Stored as uint, not int, and shares its default number with the logo background colour
        /// below. The setter does not validate it.
        /// </summary>
        private uint m_option_xboxseriesxs_splash_screen_colour = 4282795590;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Splash")]
        public uint option_xboxseriesxs_splash_screen_colour {
            get => GetConfigValue<uint>(m_option_xboxseriesxs_splash_screen_colour, "option_xboxseriesxs_splash_screen_colour");
            set => SetConfigValueAndThrowChange<uint>(value, ref m_option_xboxseriesxs_splash_screen_colour, false, "option_xboxseriesxs_splash_screen_colour");
        }
        /// <summary>
        /// The four logo paths all sit under a logos subfolder by default, which matches the logos
        /// folder GetAllFilePaths uses when it lists them.
        /// </summary>
        private string m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_store {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_store, "option_xboxseriesxs_logo_store");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_store, "option_xboxseriesxs_logo_store");
        }
        private string m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_small {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_small, "option_xboxseriesxs_logo_small");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_small, "option_xboxseriesxs_logo_small");
        }
        private string m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_medium {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_medium, "option_xboxseriesxs_logo_medium");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_medium, "option_xboxseriesxs_logo_medium");
        }
        private string m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_large {
            get => GetConfigOptionPath(m_option_xboxseriesxs_logo_large, "option_xboxseriesxs_logo_large");
            set => SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_large, "option_xboxseriesxs_logo_large");
        }
        private uint m_option_xboxseriesxs_logo_background_colour = 4282795590;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public uint option_xboxseriesxs_logo_background_colour {
            get => GetConfigValue<uint>(m_option_xboxseriesxs_logo_background_colour, "option_xboxseriesxs_logo_background_colour");
            set => SetConfigValueAndThrowChange<uint>(value, ref m_option_xboxseriesxs_logo_background_colour, false, "option_xboxseriesxs_logo_background_colour");
        }
        /// <summary>
        /// Int that starts at 0 and is grouped with the logo options in the inspector. No values
        /// are checked or given meaning here.
        /// </summary>
        private int m_option_xboxseriesxs_foreground_text;
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Logo")]
        public int option_xboxseriesxs_foreground_text {
            get => GetConfigValue<int>(m_option_xboxseriesxs_foreground_text, "option_xboxseriesxs_foreground_text");
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_foreground_text, false, "option_xboxseriesxs_foreground_text");
        }
        private bool m_option_xboxseriesxs_interpolate_pixels;
        [DataMember]
        public bool option_xboxseriesxs_interpolate_pixels {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_interpolate_pixels, "option_xboxseriesxs_interpolate_pixels");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_interpolate_pixels, false, "option_xboxseriesxs_interpolate_pixels");
        }
        private int m_option_xboxseriesxs_scale;
        [DataMember]
        public int option_xboxseriesxs_scale {
            get => GetConfigValue<int>(m_option_xboxseriesxs_scale, "option_xboxseriesxs_scale");
            set => SetConfigValueAndThrowChange<int>(value, ref m_option_xboxseriesxs_scale, false, "option_xboxseriesxs_scale");
        }
        /// <summary>
        /// Kept as text such as "2048x2048". Nothing here parses it into numbers, so any string is
        /// accepted.
        /// </summary>
        private string m_option_xboxseriesxs_texture_page = "2048x2048";
        [DataMember]
        public string option_xboxseriesxs_texture_page {
            get => GetConfigValue<string>(m_option_xboxseriesxs_texture_page, "option_xboxseriesxs_texture_page");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_texture_page, false, "option_xboxseriesxs_texture_page");
        }
        /// <summary>
        /// Four independent flags with no shared logic. Each starts false, and none is checked
        /// against another.
        /// </summary>
        private bool m_option_xboxseriesxs_support_4k_one_x;
        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_x {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_x, "option_xboxseriesxs_support_4k_one_x");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_one_x, false, "option_xboxseriesxs_support_4k_one_x");
        }
        private bool m_option_xboxseriesxs_support_4k_one_s;
        [DataMember]
        public bool option_xboxseriesxs_support_4k_one_s {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_s, "option_xboxseriesxs_support_4k_one_s");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_one_s, false, "option_xboxseriesxs_support_4k_one_s");
        }
        private bool m_option_xboxseriesxs_support_4k_sx;
        [DataMember]
        public bool option_xboxseriesxs_support_4k_sx {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_sx, "option_xboxseriesxs_support_4k_sx");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_sx, false, "option_xboxseriesxs_support_4k_sx");
        }
        private bool m_option_xboxseriesxs_support_4k_ss;
        [DataMember]
        public bool option_xboxseriesxs_support_4k_ss {
            get => GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_ss, "option_xboxseriesxs_support_4k_ss");
            set => SetConfigValueAndThrowChange<bool>(value, ref m_option_xboxseriesxs_support_4k_ss, false, "option_xboxseriesxs_support_4k_ss");
        }
        /// <summary>
        /// The default is XML comment text whose lines are joined by \n and whose quotes are
        /// escaped. It holds no language entries until text is added.
        /// </summary>
        private string m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n <!-- os_get_language will only return languages listed -->\n <!-- \"en-us\" is supported by default, do not add it here-->\n <!-- See \"NLS APIs and Localization\" white paper -->\n <!-- from developer.xboxlive.com for info -->";
        [DataMember]
        public string option_xboxseriesxs_languages {
            get => GetConfigValue<string>(m_option_xboxseriesxs_languages, "option_xboxseriesxs_languages");
            set => SetConfigValueAndThrowChange<string>(value, ref m_option_xboxseriesxs_languages, false, "option_xboxseriesxs_languages");
        }

        /// <summary>
        /// Sets the serialise version to 1.1, the same number Upgrade stamps on older JSON, so new
        /// and upgraded objects report one version.
        /// </summary>
        public GMXboxSeriesXSOptions() : base() {
            version = new SerialiseVersion(1, 1);
            // Display name of this options set, assigned after the base constructor has run.
            mName = "Xbox Series XS";
        }

        /// <summary>
        /// Returns the files that belong to these options. The options file path always comes
        /// first, then any existing images in the fixed order: large, store, small and medium logo,
        /// then splash screen.
        /// </summary>
        public override List<string> GetAllFilePaths() {
            List<string> files = new List<string>() {
                path,
            };

            // The check swaps ${base_options_dir} for ${options_dir}, so a default such as
            // ${base_options_dir}\xboxseriesxs\logos\LargeLogo.png is tested as
            // ${options_dir}\xboxseriesxs\logos\LargeLogo.png. If that file is missing, the logo
            // is left out of the list.
            if ( FileIO.CheckFileExists( option_xboxseriesxs_logo_large.Replace( "${base_options_dir}", "${options_dir}" ) ) )
            {
                // Only the file name of the option is kept, so the listed path is GetDirectory()
                // joined with logos and LargeLogo.png, whatever folders the option itself names.
                // The other three logo branches follow the same pattern.
                files.Add( FileIO.PathCombine( GetDirectory(), "logos", FileIO.GetFileName( option_xboxseriesxs_logo_large ) ) );
            }
            if ( FileIO.CheckFileExists( option_xboxseriesxs_logo_store.Replace( "${base_options_dir}", "${options_dir}" ) ) )
            {
                files.Add( FileIO.PathCombine( GetDirectory(), "logos", FileIO.GetFileName( option_xboxseriesxs_logo_store ) ) );
            }
            if ( FileIO.CheckFileExists( option_xboxseriesxs_logo_small.Replace( "${base_options_dir}", "${options_dir}" ) ) )
            {
                files.Add( FileIO.PathCombine( GetDirectory(), "logos", FileIO.GetFileName( option_xboxseriesxs_logo_small ) ) );
            }
            if ( FileIO.CheckFileExists( option_xboxseriesxs_logo_medium.Replace( "${base_options_dir}", "${options_dir}" ) ) )
            {
                files.Add( FileIO.PathCombine( GetDirectory(), "logos", FileIO.GetFileName( option_xboxseriesxs_logo_medium ) ) );
            }
            // Same check for the splash image, but its listed path has no logos folder. It is
            // GetDirectory() joined directly with the file name, for example SplashScreen.png.
            if ( FileIO.CheckFileExists( option_xboxseriesxs_splash_screen.Replace( "${base_options_dir}", "${options_dir}" ) ) )
            {
                files.Add( FileIO.PathCombine( GetDirectory(), FileIO.GetFileName( option_xboxseriesxs_splash_screen ) ) );
            }

            // An object with no matching image files on disk still returns a one-item list holding
            // only path.
            return files;
        }

        /// <summary>
        /// Takes the saved JSON text of these options and returns patched JSON text. It works on a
        /// JObject so keys can be added before the text is deserialized.
        /// </summary>
        public override string Upgrade(string _object) {
            // JObject.Parse throws on text that is not a JSON object, and this method does not
            // catch that.
            JObject res = JObject.Parse(_object);
            
            // A null loadedVersion is treated as older than 1.1, so data with no recorded version
            // still gets the patch.
            if (null == loadedVersion || loadedVersion < "1.1")
            {
                // ContainsKey keeps any saved value, so a file that already stores true is not
                // reset to false. Only a missing key is filled.
                if (!res.ContainsKey("option_xboxseriesxs_simplified_user_model")) { res["option_xboxseriesxs_simplified_user_model"] = false; }
            }

            // Update version no
            version = new SerialiseVersion(1,1);
            // Writes resourceVersion into the JSON as a string, so the re-serialized text carries
            // it alongside the patched keys.
            res["resourceVersion"] = resourceVersion.ToString();

            // Serializes with the shared JSONSerialiseInfo.DefaultSettings rather than Json.NET's
            // defaults. The caller therefore gets text produced with the same settings object used
            // by the rest of this JSON code.
            return JsonConvert.SerializeObject(res, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
