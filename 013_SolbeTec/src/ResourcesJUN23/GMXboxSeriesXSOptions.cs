/*
 * Holds the Xbox Series X|S build options as private fields with built-in defaults, and exposes
 * each one as a serialisable property that reads and writes through helper methods on
 * GMOptionsBase. Most properties go through GetConfigValue<T> and SetConfigValueAndThrowChange,
 * while file-path options use GetConfigOptionPath and SetConfigOptionPath instead. GetAllFilePaths
 * turns the current logo and splash-screen settings into the list of files to pack alongside the
 * options file. Upgrade rewrites JSON from older saves, filling in fields that were added later,
 * so the constructor and Upgrade must agree on the current serialise version.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// With DataContract applied, only members marked DataMember take part in data-contract
    /// serialisation, so the private backing fields below are never written directly; their values
    /// travel through the public properties.
    /// </summary>
    [DataContract]
    public class GMXboxSeriesXSOptions : GMOptionsBase
    {
        /// <summary>
        /// These initialisers are the values a freshly constructed instance holds before any setter
        /// or deserialiser runs, so changing one changes what new projects start with.
        /// </summary>
        private string  m_option_xboxseriesxs_display_name  = "Created with GameMaker";
        private string  m_option_xboxseriesxs_description = "Your Description";
        private string  m_option_xboxseriesxs_publisher = "Company Name";
        private string  m_option_xboxseriesxs_publisher_display_name = "Company Display Name";
        private string m_option_xboxseriesxs_version = "1.0.0.0";
        private string m_option_xboxseriesxs_product_id = "";
        private string m_option_xboxseriesxs_title_id = "01234567";
        private string m_option_xboxseriesxs_service_config_id = "00000000-0000-0000-0000-000000000000";
        private string m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";
        private string m_option_xboxseriesxs_store_id = "";
        private string m_option_xboxseriesxs_msaappid = "";
        private string m_option_xboxseriesxs_content_id = "";
        private string m_option_xboxseriesxs_ekbid = "";
        private string m_option_xboxseriesxs_playfab_party_id = "00000";
        
        private bool m_option_xboxseriesxs_simplified_user_model = false;
        
        private bool m_option_xboxseriesxs_require_xbox_live = false;
        private bool m_option_xboxseriesxs_require_game_chat = false;
        private int m_option_xboxseriesxs_game_chat_slots = 4;
        private bool m_option_xboxseriesxs_require_audio_recording = false;

        /// <summary>
        /// There is no initialiser here, so this int starts at 0; the same holds for
        /// foreground_text and scale further down.
        /// </summary>
        private int m_option_xboxseriesxs_stats_system;
        
        private string m_option_xboxseriesxs_service_config_manifest = "";
        private string m_option_xboxseriesxs_network_config_manifest = "";

        /// <summary>
        /// Default image paths start with the ${base_options_dir} token. GetAllFilePaths swaps
        /// exactly that spelling for ${options_dir} before checking whether the file exists, so a
        /// default written with a different token would be checked unchanged.
        /// </summary>
        private string m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
        /// <summary>
        /// The field is a uint because the hex literal has its top bit set and is larger than
        /// int.MaxValue, so an int field would not accept it without a cast.
        /// </summary>
        private uint m_option_xboxseriesxs_splash_screen_colour = 0xFF464646;

        private string m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
        private string m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
        private string m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
        private string m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
        private uint m_option_xboxseriesxs_logo_background_colour = 0xFF464646;
        private int m_option_xboxseriesxs_foreground_text;

        private bool m_option_xboxseriesxs_interpolate_pixels = false;
        private int m_option_xboxseriesxs_scale;
        /// <summary>
        /// The texture page size is kept as a single string in width-x-height form rather than two
        /// numbers.
        /// </summary>
        private string m_option_xboxseriesxs_texture_page = "2048x2048";

        private bool m_option_xboxseriesxs_support_4k_one_x = false;
        private bool m_option_xboxseriesxs_support_4k_one_s = false;
        private bool m_option_xboxseriesxs_support_4k_sx = false;
        private bool m_option_xboxseriesxs_support_4k_ss = false;

        /// <summary>
        /// The default is made of XML comment lines joined by newlines, so it carries guidance text
        /// but no language entries.
        /// </summary>
        private string m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n" +
                                                         " <!-- os_get_language will only return languages listed -->\n" +
                                                         " <!-- \"en-us\" is supported by default, do not add it here-->\n" +
                                                         " <!-- See \"NLS APIs and Localization\" white paper -->\n" +
                                                         " <!-- from developer.xboxlive.com for info -->";

        /// <summary>
        /// Each property follows the same pattern. The getter returns the result of a base-class
        /// helper given the backing field, and the setter passes the field by ref so the helper can
        /// assign it. To add an option, declare a field with its default and a property in this
        /// shape, and mark it DataMember so it is serialised.
        /// </summary>
        [DataMember] public string option_xboxseriesxs_display_name { get { return GetConfigValue<string>(m_option_xboxseriesxs_display_name); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_display_name); } }
        [DataMember] public string option_xboxseriesxs_description { get { return GetConfigValue<string>(m_option_xboxseriesxs_description); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_description); } }
        [DataMember] public string option_xboxseriesxs_publisher { get { return GetConfigValue<string>(m_option_xboxseriesxs_publisher); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher); } }
        [DataMember] public string option_xboxseriesxs_publisher_display_name { get { return GetConfigValue<string>(m_option_xboxseriesxs_publisher_display_name); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher_display_name); } }
        [DataMember] public string option_xboxseriesxs_version { get { return GetConfigValue<string>(m_option_xboxseriesxs_version); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_version); } }
        [DataMember] public string option_xboxseriesxs_product_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_product_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_product_id); } }
        [DataMember] public string option_xboxseriesxs_title_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_title_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_title_id); } }
        [DataMember] public string option_xboxseriesxs_service_config_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_service_config_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_service_config_id); } }
        [DataMember] public string option_xboxseriesxs_program_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_program_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_program_id); } }
        [DataMember] public string option_xboxseriesxs_store_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_store_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_store_id); } }
        [DataMember] public string option_xboxseriesxs_msaappid { get { return GetConfigValue<string>(m_option_xboxseriesxs_msaappid); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_msaappid); } }
        [DataMember] public string option_xboxseriesxs_content_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_content_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_content_id); } }
        [DataMember] public string option_xboxseriesxs_ekbid { get { return GetConfigValue<string>(m_option_xboxseriesxs_ekbid); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_ekbid); } }
        [DataMember] public string option_xboxseriesxs_playfab_party_id { get { return GetConfigValue<string>(m_option_xboxseriesxs_playfab_party_id); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_playfab_party_id); } }
        
        [DataMember] public bool option_xboxseriesxs_simplified_user_model { get { return GetConfigValue<bool>(m_option_xboxseriesxs_simplified_user_model); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_simplified_user_model); } }
        
        /// <summary>
        /// These four permission options also carry Inspectable with a category key, which groups
        /// them for code that reads that attribute. Most of their neighbours have no such
        /// attribute.
        /// </summary>
        [DataMember] [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_xbox_live { get { return GetConfigValue<bool>(m_option_xboxseriesxs_require_xbox_live); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_xbox_live); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_game_chat { get { return GetConfigValue<bool>(m_option_xboxseriesxs_require_game_chat); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_game_chat); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Permissions")]
        public int option_xboxseriesxs_game_chat_slots { get { return GetConfigValue<int>(m_option_xboxseriesxs_game_chat_slots); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_game_chat_slots); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Permissions")]
        public bool option_xboxseriesxs_require_audio_recording { get { return GetConfigValue<bool>(m_option_xboxseriesxs_require_audio_recording); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_audio_recording); } }
        
        [DataMember] public int option_xboxseriesxs_stats_system { get { return GetConfigValue<int>(m_option_xboxseriesxs_stats_system); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_stats_system); } }
        
        /// <summary>
        /// The manifest options are paths, so they use the path helper pair instead of the generic
        /// value helpers. Their empty defaults are passed to those helpers like any other value.
        /// </summary>
        [DataMember] public string option_xboxseriesxs_service_config_manifest { get { return GetConfigOptionPath(m_option_xboxseriesxs_service_config_manifest); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_service_config_manifest); } }
        [DataMember] public string option_xboxseriesxs_network_config_manifest { get { return GetConfigOptionPath(m_option_xboxseriesxs_network_config_manifest); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_network_config_manifest); } }

        /// <summary>
        /// The splash image and its colour share one inspector category. The image is a path
        /// property, while the colour is a plain uint value.
        /// </summary>
        [DataMember] [Inspectable(Category = "Inspector_Category_Splash")]
        public string option_xboxseriesxs_splash_screen { get { return GetConfigOptionPath(m_option_xboxseriesxs_splash_screen); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_splash_screen); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Splash")]
        public uint option_xboxseriesxs_splash_screen_colour  { get { return GetConfigValue<uint>(m_option_xboxseriesxs_splash_screen_colour); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_splash_screen_colour); } }

        /// <summary>
        /// The four logo paths, the background colour and the foreground-text setting share the
        /// logo category. GetAllFilePaths reads the four logo paths and the splash path, so
        /// renaming any of them needs matching edits there.
        /// </summary>
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_store { get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_store); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_store); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_small { get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_small); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_small); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_medium { get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_medium); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_medium); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public string option_xboxseriesxs_logo_large { get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_large); } set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_large); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public uint option_xboxseriesxs_logo_background_colour  { get { return GetConfigValue<uint>(m_option_xboxseriesxs_logo_background_colour); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_logo_background_colour); } }
        [DataMember] [Inspectable(Category = "Inspector_Category_Logo")]
        public int option_xboxseriesxs_foreground_text { get { return GetConfigValue<int>(m_option_xboxseriesxs_foreground_text); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_foreground_text); } }

        [DataMember] public bool option_xboxseriesxs_interpolate_pixels  { get { return GetConfigValue<bool>(m_option_xboxseriesxs_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_interpolate_pixels); } }
        [DataMember] public int option_xboxseriesxs_scale { get { return GetConfigValue<int>(m_option_xboxseriesxs_scale); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_scale); } }
        [DataMember] public string option_xboxseriesxs_texture_page { get { return GetConfigValue<string>(m_option_xboxseriesxs_texture_page); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_texture_page); } }

        /// <summary>
        /// The four 4K flags are independent booleans, each defaulting to false, and nothing in
        /// this class ties them together.
        /// </summary>
        [DataMember] public bool option_xboxseriesxs_support_4k_one_x { get { return GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_x); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_x); } }
        [DataMember] public bool option_xboxseriesxs_support_4k_one_s  { get { return GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_one_s); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_s); } }
        [DataMember] public bool option_xboxseriesxs_support_4k_sx  { get { return GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_sx); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_sx); } }
        [DataMember] public bool option_xboxseriesxs_support_4k_ss  { get { return GetConfigValue<bool>(m_option_xboxseriesxs_support_4k_ss); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_ss); } }

        [DataMember] public string option_xboxseriesxs_languages  { get { return GetConfigValue<string>(m_option_xboxseriesxs_languages); } set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_languages); } }

        // version 1.1 add simplified_user_model
        public GMXboxSeriesXSOptions( ) : base()
        {
            // The constructor stamps the current format version. Upgrade sets the same 1.1, so
            // adding a new serialised field means raising both and adding a matching step in
            // Upgrade.
            version = new SerialiseVersion(1, 1);
            mName = "Xbox Series XS";
        }
        /// <summary>
        /// The returned list starts with this options object's own path. Entries for the large,
        /// store, small and medium logos and the splash screen follow in that order, one for each
        /// file that exists. Missing files are skipped without error, so the list can hold between
        /// one and six entries.
        /// </summary>
        public override List<string> GetAllFilePaths( ) {
            var filesNeedPacking = new List<string> { path };

            // For the default large logo, "${base_options_dir}\xboxseriesxs\logos\LargeLogo.png"
            // is checked as "${options_dir}\xboxseriesxs\logos\LargeLogo.png". If that exists,
            // GetDirectory()/logos/LargeLogo.png is added. Only the file name of the configured
            // path is kept, so any custom folder in the setting is replaced by the logos
            // subfolder. A path without the token passes through Replace unchanged.
            if (@FileIO.CheckFileExists(option_xboxseriesxs_logo_large.Replace("${base_options_dir}", "${options_dir}"))) {
                filesNeedPacking.Add(@FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_large)));
            }
            if (@FileIO.CheckFileExists(option_xboxseriesxs_logo_store.Replace("${base_options_dir}", "${options_dir}"))) {
                filesNeedPacking.Add(@FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_store)));
            }
            if (@FileIO.CheckFileExists(option_xboxseriesxs_logo_small.Replace("${base_options_dir}", "${options_dir}"))) {
                filesNeedPacking.Add(@FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_small)));
            }
            if (@FileIO.CheckFileExists(option_xboxseriesxs_logo_medium.Replace("${base_options_dir}", "${options_dir}"))) {
                filesNeedPacking.Add(@FileIO.PathCombine(GetDirectory(), "logos", FileIO.GetFileName(option_xboxseriesxs_logo_medium)));
            }
            if (@FileIO.CheckFileExists(option_xboxseriesxs_splash_screen.Replace("${base_options_dir}", "${options_dir}"))) {
                // The splash image is packed directly under GetDirectory(), not in the logos
                // subfolder that the four logos use.
                filesNeedPacking.Add(@FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_xboxseriesxs_splash_screen)));
            }

            return filesNeedPacking;
        }

        /// <summary>
        /// Upgrade takes the saved JSON text and returns the patched text. JObject.Parse throws on
        /// malformed input, and that exception propagates out of this method.
        /// </summary>
        public override string Upgrade(string _object)
        {
            var json = JObject.Parse(_object);

            // A null loadedVersion counts as older than every known version, so files with no
            // recorded version also get every upgrade step.
            if (null == loadedVersion || loadedVersion < "1.1")
            {
                // The key is added only when absent, so an explicit value already in the file is
                // kept. A pre-1.1 save without it deserialises as false, which matches the field
                // default.
                if (!json.ContainsKey("option_xboxseriesxs_simplified_user_model"))
                {
                    json["option_xboxseriesxs_simplified_user_model"] = false;
                }
            }

            // The version is reset to 1.1 here as well as in the constructor, so the object
            // reports the current format after loading older data.
            version = new SerialiseVersion(1, 1);

            // resourceVersion is written into the JSON as a string, replacing any value the file
            // carried.
            json["resourceVersion"] = resourceVersion.ToString();

            // The patched tree is serialised again with JSONSerialiseInfo.DefaultSettings, and the
            // caller receives text rather than the JObject itself.
            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }
    };
}
