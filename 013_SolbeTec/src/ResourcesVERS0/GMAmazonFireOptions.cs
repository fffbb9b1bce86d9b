/*
 * Holds the per-project settings for an Amazon Fire build target. Each option is a private field
 * with a default value, exposed through a public [DataMember] property for data-contract
 * serialisation. Plain options read through GetConfigValue and write through
 * SetConfigValueAndThrowChange, while image locations go through GetConfigOptionPath and
 * SetConfigOptionPath. Every call passes the option's own name as a string key. The constructor
 * sets the display name. GetAllFilePaths then turns the image options into a list of paths under
 * this options' directory: the options path first, then each of the nine images whose
 * placeholder-swapped file passes the existence check.
 */
using GMSCLibrary23;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Contains all Amazon Fire related options
    /// </summary>
    [DataContract]
    public class GMAmazonFireOptions : GMOptionsBase
    {
        /// <summary>
        /// There is no initializer, so the sync flag starts false; the same holds for every bool
        /// option here that is declared without '= true'.
        /// </summary>
        private bool m_option_amazonfire_sync_android;
        [DataMember] public bool option_amazonfire_sync_android
        {
            // Each getter passes the backing field and the literal option name to GetConfigValue
            // and returns whatever that call gives back; callers never read the field directly. In
            // every option of this class, the key string matches the property name.
            get { return GetConfigValue<bool>(m_option_amazonfire_sync_android, "option_amazonfire_sync_android"); }
            // Setters pass the new value, the field by ref so the base class can store into it,
            // the constant false, and the same key as the getter. A new option needs the key
            // spelled identically in both accessors.
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_sync_android, false, "option_amazonfire_sync_android"); }
        }

        /// <summary>
        /// This display name is the default a new project starts with.
        /// </summary>
        private string m_option_amazonfire_display_name = "Created with GameMaker";
        [DataMember] public string option_amazonfire_display_name
        {
            get { return GetConfigValue<string>(m_option_amazonfire_display_name, "option_amazonfire_display_name"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_display_name, false, "option_amazonfire_display_name"); }
        }

        /// <summary>
        /// The version is kept as a string, four dot-separated parts by default, and is not parsed
        /// or checked in this class.
        /// </summary>
        private string m_option_amazonfire_version = "1.0.0.0";
        [DataMember] public string option_amazonfire_version
        {
            get { return GetConfigValue<string>(m_option_amazonfire_version, "option_amazonfire_version"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_version, false, "option_amazonfire_version"); }
        }

        private bool m_option_amazonfire_tools_from_version;
        [DataMember] public bool option_amazonfire_tools_from_version
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_tools_from_version, "option_amazonfire_tools_from_version"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_tools_from_version, false, "option_amazonfire_tools_from_version"); }
        }

        /// <summary>
        /// The build tools, support library and the three SDK options below all default to empty
        /// strings rather than null.
        /// </summary>
        private string m_option_amazonfire_build_tools = "";
        [DataMember] public string option_amazonfire_build_tools
        {
            get { return GetConfigValue<string>(m_option_amazonfire_build_tools, "option_amazonfire_build_tools"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_build_tools, false, "option_amazonfire_build_tools"); }
        }
        private string m_option_amazonfire_support_lib = "";
        [DataMember] public string option_amazonfire_support_lib
        {
            get { return GetConfigValue<string>(m_option_amazonfire_support_lib, "option_amazonfire_support_lib"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_support_lib, false, "option_amazonfire_support_lib"); }
        }
        private string m_option_amazonfire_target_sdk = "";
        [DataMember] public string option_amazonfire_target_sdk
        {
            get { return GetConfigValue<string>(m_option_amazonfire_target_sdk, "option_amazonfire_target_sdk"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_target_sdk, false, "option_amazonfire_target_sdk"); }
        }
        /// <summary>
        /// Target, minimum and compile SDK values are held as free text; nothing in this class
        /// compares them, so a minimum above the target is accepted here.
        /// </summary>
        private string m_option_amazonfire_minimum_sdk = "";
        [DataMember] public string option_amazonfire_minimum_sdk
        {
            get { return GetConfigValue<string>(m_option_amazonfire_minimum_sdk, "option_amazonfire_minimum_sdk"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_minimum_sdk, false, "option_amazonfire_minimum_sdk"); }
        }
        private string m_option_amazonfire_compile_sdk = "";
        [DataMember] public string option_amazonfire_compile_sdk
        {
            get { return GetConfigValue<string>(m_option_amazonfire_compile_sdk, "option_amazonfire_compile_sdk"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_compile_sdk, false, "option_amazonfire_compile_sdk"); }
        }

        /// <summary>
        /// Domain, company and product default to 'com', 'company' and 'game'; they are kept as
        /// three separate strings and are not joined in this class.
        /// </summary>
        private string m_option_amazonfire_package_domain = "com";
        [DataMember] public string option_amazonfire_package_domain
        {
            get { return GetConfigValue<string>(m_option_amazonfire_package_domain, "option_amazonfire_package_domain"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_package_domain, false, "option_amazonfire_package_domain"); }
        }
        private string m_option_amazonfire_package_company = "company";
        [DataMember] public string option_amazonfire_package_company
        {
            get { return GetConfigValue<string>(m_option_amazonfire_package_company, "option_amazonfire_package_company"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_package_company, false, "option_amazonfire_package_company"); }
        }
        private string m_option_amazonfire_package_product = "game";
        [DataMember] public string option_amazonfire_package_product
        {
            get { return GetConfigValue<string>(m_option_amazonfire_package_product, "option_amazonfire_package_product"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_package_product, false, "option_amazonfire_package_product"); }
        }

        /// <summary>
        /// All four orientation flags start true, so a new project allows portrait, flipped
        /// portrait, landscape and flipped landscape.
        /// </summary>
        private bool m_option_amazonfire_orient_portrait = true;
        [DataMember] public bool option_amazonfire_orient_portrait
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_orient_portrait, "option_amazonfire_orient_portrait"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_orient_portrait, false, "option_amazonfire_orient_portrait"); }
        }
        private bool m_option_amazonfire_orient_portrait_flipped = true;
        [DataMember] public bool option_amazonfire_orient_portrait_flipped
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_orient_portrait_flipped, "option_amazonfire_orient_portrait_flipped"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_orient_portrait_flipped, false, "option_amazonfire_orient_portrait_flipped"); }
        }
        private bool m_option_amazonfire_orient_landscape = true;
        [DataMember] public bool option_amazonfire_orient_landscape
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_orient_landscape, "option_amazonfire_orient_landscape"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_orient_landscape, false, "option_amazonfire_orient_landscape"); }
        }
        private bool m_option_amazonfire_orient_landscape_flipped = true;
        [DataMember] public bool option_amazonfire_orient_landscape_flipped
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_orient_landscape_flipped, "option_amazonfire_orient_landscape_flipped"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_orient_landscape_flipped, false, "option_amazonfire_orient_landscape_flipped"); }
        }
        /// <summary>
        /// Gamepad support is on by default.
        /// </summary>
        private bool m_option_amazonfire_gamepad_support = true;
        [DataMember] public bool option_amazonfire_gamepad_support
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_gamepad_support, "option_amazonfire_gamepad_support"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_gamepad_support, false, "option_amazonfire_gamepad_support"); }
        }

        /// <summary>
        /// Lint starts false.
        /// </summary>
        private bool m_option_amazonfire_lint;
        [DataMember] public bool option_amazonfire_lint
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_lint, "option_amazonfire_lint"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_lint, false, "option_amazonfire_lint"); }
        }

        /// <summary>
        /// Install location is an int with no initializer, so it starts at 0; no range is enforced
        /// in this class.
        /// </summary>
        private int m_option_amazonfire_install_location;
        [DataMember] public int option_amazonfire_install_location
        {
            get { return GetConfigValue<int>(m_option_amazonfire_install_location, "option_amazonfire_install_location"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_install_location, false, "option_amazonfire_install_location"); }
        }
        /// <summary>
        /// Sleep margin defaults to 4; as with the other int options, no bounds are checked here.
        /// </summary>
        private int m_option_amazonfire_sleep_margin = 4;
        [DataMember] public int option_amazonfire_sleep_margin
        {
            get { return GetConfigValue<int>(m_option_amazonfire_sleep_margin, "option_amazonfire_sleep_margin"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_sleep_margin, false, "option_amazonfire_sleep_margin"); }
        }

        /// <summary>
        /// Image options store a path that begins with the ${base_options_dir} placeholder.
        /// GetAllFilePaths later swaps that placeholder for ${options_dir} when checking whether
        /// the file exists.
        /// </summary>
        private string m_option_amazonfire_splash_screens_landscape = "${base_options_dir}\\amazonfire\\splash\\landscape.png";
        [DataMember] public string option_amazonfire_splash_screens_landscape
        {
            // Path options go through GetConfigOptionPath instead of GetConfigValue, and their
            // setter takes no false argument. GetAllFilePaths reads these getters, not the fields.
            get { return GetConfigOptionPath(m_option_amazonfire_splash_screens_landscape, "option_amazonfire_splash_screens_landscape"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_splash_screens_landscape, "option_amazonfire_splash_screens_landscape"); }
        }

        private string m_option_amazonfire_splash_screens_portrait = "${base_options_dir}\\amazonfire\\splash\\portrait.png";
        [DataMember] public string  option_amazonfire_splash_screens_portrait
        {
            get { return GetConfigOptionPath(m_option_amazonfire_splash_screens_portrait, "option_amazonfire_splash_screens_portrait"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_splash_screens_portrait, "option_amazonfire_splash_screens_portrait"); }
        }
        /// <summary>
        /// Splash time and launch screen fill both start at 0.
        /// </summary>
        private int m_option_amazonfire_splash_time;
        [DataMember] public int option_amazonfire_splash_time
        {
            get { return GetConfigValue<int>(m_option_amazonfire_splash_time, "option_amazonfire_splash_time"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_splash_time, false, "option_amazonfire_splash_time"); }
        }
        private int m_option_amazonfire_launchscreen_fill;
        [DataMember] public int option_amazonfire_launchscreen_fill
        {
            get { return GetConfigValue<int>(m_option_amazonfire_launchscreen_fill, "option_amazonfire_launchscreen_fill"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_launchscreen_fill, false, "option_amazonfire_launchscreen_fill"); }
        }
        /// <summary>
        /// The background colour is a uint with default 0xff, stored as given.
        /// </summary>
        private uint m_option_amazonfire_splashscreen_background_colour = 0xff;
        [DataMember] public uint option_amazonfire_splashscreen_background_colour
        {
            get { return GetConfigValue<uint>(m_option_amazonfire_splashscreen_background_colour, "option_amazonfire_splashscreen_background_colour"); }
            set { SetConfigValueAndThrowChange<uint>(value, ref m_option_amazonfire_splashscreen_background_colour, false, "option_amazonfire_splashscreen_background_colour"); }
        }

        /// <summary>
        /// The TV banner default sits directly in the amazonfire folder, and GetAllFilePaths places
        /// it at the top of the options directory rather than in a subfolder.
        /// </summary>
        private string m_option_amazonfire_tv_banner = "${base_options_dir}\\amazonfire\\tv_banner.png";
        [DataMember] public string option_amazonfire_tv_banner
        {
            get { return GetConfigOptionPath(m_option_amazonfire_tv_banner, "option_amazonfire_tv_banner"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_tv_banner, "option_amazonfire_tv_banner"); }
        }

        private bool m_option_amazonfire_interpolate_pixels;
        [DataMember] public bool option_amazonfire_interpolate_pixels
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_interpolate_pixels, "option_amazonfire_interpolate_pixels"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_interpolate_pixels, false, "option_amazonfire_interpolate_pixels"); }
        }
        /// <summary>
        /// Screen depth and scale both start at 0.
        /// </summary>
        private int m_option_amazonfire_screen_depth;
        [DataMember] public int option_amazonfire_screen_depth
        {
            get { return GetConfigValue<int>(m_option_amazonfire_screen_depth, "option_amazonfire_screen_depth"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_screen_depth, false, "option_amazonfire_screen_depth"); }
        }
        private int m_option_amazonfire_scale;
        [DataMember] public int option_amazonfire_scale
        {
            get { return GetConfigValue<int>(m_option_amazonfire_scale, "option_amazonfire_scale"); }
            set { SetConfigValueAndThrowChange<int>(value, ref m_option_amazonfire_scale, false, "option_amazonfire_scale"); }
        }

        /// <summary>
        /// The texture page size is a single width-by-height string, '2048x2048' by default, not
        /// two numbers.
        /// </summary>
        private string m_option_amazonfire_texture_page = "2048x2048";
        [DataMember] public string option_amazonfire_texture_page
        {
            get { return GetConfigValue<string>(m_option_amazonfire_texture_page, "option_amazonfire_texture_page"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_texture_page, false, "option_amazonfire_texture_page"); }
        }

        /// <summary>
        /// Icon defaults point into the android icons folder, not an amazonfire one; all six
        /// densities follow this pattern.
        /// </summary>
        private string m_option_amazonfire_icon_ldpi = "${base_options_dir}\\android\\icons\\ldpi.png";
        [DataMember] public string option_amazonfire_icon_ldpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_ldpi, "option_amazonfire_icon_ldpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_ldpi, "option_amazonfire_icon_ldpi"); }
        }

        private string m_option_amazonfire_icon_mdpi = "${base_options_dir}\\android\\icons\\mdpi.png";
        [DataMember] public string option_amazonfire_icon_mdpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_mdpi, "option_amazonfire_icon_mdpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_mdpi, "option_amazonfire_icon_mdpi"); }
        }

        private string m_option_amazonfire_icon_hdpi = "${base_options_dir}\\android\\icons\\hdpi.png";
        [DataMember] public string option_amazonfire_icon_hdpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_hdpi, "option_amazonfire_icon_hdpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_hdpi, "option_amazonfire_icon_hdpi"); }
        }

        private string m_option_amazonfire_icon_xhdpi = "${base_options_dir}\\android\\icons\\xhdpi.png";
        [DataMember] public string option_amazonfire_icon_xhdpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_xhdpi, "option_amazonfire_icon_xhdpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_xhdpi, "option_amazonfire_icon_xhdpi"); }
        }

        private string m_option_amazonfire_icon_xxhdpi = "${base_options_dir}\\android\\icons\\xxhdpi.png";
        [DataMember] public string option_amazonfire_icon_xxhdpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_xxhdpi, "option_amazonfire_icon_xxhdpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_xxhdpi, "option_amazonfire_icon_xxhdpi"); }
        }

        private string m_option_amazonfire_icon_xxxhdpi = "${base_options_dir}\\android\\icons\\xxxhdpi.png";
        [DataMember] public string option_amazonfire_icon_xxxhdpi
        {
            get { return GetConfigOptionPath(m_option_amazonfire_icon_xxxhdpi, "option_amazonfire_icon_xxxhdpi"); }
            set { SetConfigOptionPath(value, ref m_option_amazonfire_icon_xxxhdpi, "option_amazonfire_icon_xxxhdpi"); }
        }

        /// <summary>
        /// Permission flags default to false, except internet and bluetooth, which start true.
        /// </summary>
        private bool m_option_amazonfire_permission_write_external_storage;
        [DataMember] public bool option_amazonfire_permission_write_external_storage
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_write_external_storage, "option_amazonfire_permission_write_external_storage"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_write_external_storage, false, "option_amazonfire_permission_write_external_storage"); }
        }
        private bool m_option_amazonfire_permission_read_phone_state;
        [DataMember] public bool option_amazonfire_permission_read_phone_state
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_read_phone_state, "option_amazonfire_permission_read_phone_state"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_read_phone_state, false, "option_amazonfire_permission_read_phone_state"); }
        }
        private bool m_option_amazonfire_permission_network_state;
        [DataMember] public bool option_amazonfire_permission_network_state
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_network_state, "option_amazonfire_permission_network_state"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_network_state, false, "option_amazonfire_permission_network_state"); }
        }
        private bool m_option_amazonfire_permission_internet = true;
        [DataMember] public bool option_amazonfire_permission_internet
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_internet, "option_amazonfire_permission_internet"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_internet, false, "option_amazonfire_permission_internet"); }
        }
        private bool m_option_amazonfire_permission_bluetooth = true;
        [DataMember] public bool option_amazonfire_permission_bluetooth
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_bluetooth, "option_amazonfire_permission_bluetooth"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_bluetooth, false, "option_amazonfire_permission_bluetooth"); }
        }
        private bool m_option_amazonfire_permission_record_audio;
        [DataMember] public bool option_amazonfire_permission_record_audio
        {
            get { return GetConfigValue<bool>(m_option_amazonfire_permission_record_audio, "option_amazonfire_permission_record_audio"); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_amazonfire_permission_record_audio, false, "option_amazonfire_permission_record_audio"); }
        }

        /// <summary>
        /// This is free-form text, empty by default, and it is stored without any validation in
        /// this class.
        /// </summary>
        private string m_option_amazonfire_application_tag_inject = "";
        [DataMember] public string option_amazonfire_application_tag_inject
        {
            get { return GetConfigValue<string>(m_option_amazonfire_application_tag_inject, "option_amazonfire_application_tag_inject"); }
            set { SetConfigValueAndThrowChange<string>(value, ref m_option_amazonfire_application_tag_inject, false, "option_amazonfire_application_tag_inject"); }
        }

        /// <summary>
        /// The base constructor runs first, then the name for this options set is assigned.
        /// </summary>
        public GMAmazonFireOptions() : base()
        {
            mName = "Amazon Fire";
        }

        /// <summary>
        /// The list is built in a fixed order: the options path, the TV banner, icons from xxxhdpi
        /// down to ldpi, then portrait and landscape splash. Between 1 and 10 entries come back.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            // The options' own path is the first entry whether or not any image exists.
            List<string> pathList = new List<string>() { path };

            //Get the paths of the images these options use
            string file = option_amazonfire_tv_banner.Replace("${base_options_dir}", "${options_dir}");
            // The existence test uses the placeholder-swapped string. The path added is rebuilt
            // from GetDirectory() plus the file name alone, so any folders inside the stored value
            // are dropped.
            if (FileIO.CheckFileExists(file))
            {
                // The banner goes at the root of the options directory, with no subfolder.
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), FileIO.GetFileName(option_amazonfire_tv_banner)));
            }
            // Icons go through the same test. A value without the ${base_options_dir} placeholder
            // is left unchanged by Replace and checked as written.
            file = option_amazonfire_icon_xxxhdpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_xxxhdpi)));
            }
            file = option_amazonfire_icon_xxhdpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_xxhdpi)));
            }
            file = option_amazonfire_icon_xhdpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_xhdpi)));
            }
            file = option_amazonfire_icon_hdpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_hdpi)));
            }
            file = option_amazonfire_icon_mdpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                // Example: '${base_options_dir}\\android\\icons\\mdpi.png' is checked as
                // '${options_dir}\\android\\icons\\mdpi.png'. If found, it is added as
                // GetDirectory() combined with 'icons' and 'mdpi.png'.
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_mdpi)));
            }
            file = option_amazonfire_icon_ldpi.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "icons", FileIO.GetFileName(option_amazonfire_icon_ldpi)));
            }
            // Splash images go under a splash subfolder. Portrait is checked before landscape, so
            // it comes earlier in the list when both exist.
            file = option_amazonfire_splash_screens_portrait.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "splash", FileIO.GetFileName(option_amazonfire_splash_screens_portrait)));
            }
            file = option_amazonfire_splash_screens_landscape.Replace("${base_options_dir}", "${options_dir}");
            if (FileIO.CheckFileExists(file))
            {
                pathList.Add(FileIO.PathCombine(this.GetDirectory(), "splash", FileIO.GetFileName(option_amazonfire_splash_screens_landscape)));
            }

            // Images that fail the check are just skipped, so the list alone does not say which
            // ones were absent.
            return pathList;
        }
    }
}
