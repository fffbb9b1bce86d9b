/*
 * Declares one data-contract options class per target, each deriving from GMOptionsBase. Every
 * setting pairs a private field, whose initialiser is the value a newly constructed instance
 * holds, with a [DataMember] property. Every getter reads through GetConfigValue and every setter
 * writes through SetConfigValueAndThrowChange, so all settings share the base class's single read
 * and change path, and a new setting must follow the same pattern to join it. Three classes
 * declare no settings and rely wholly on GMOptionsBase. Only GMSwitch2Options adds a method, which
 * hands its nmeta file path to a separate GMSwitchOptions instance for reading.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;

// The platform option resources the provider registers:
// each is an options resource of its platform, stored as
// options/NAME/options_NAME.yy, with the settings its file holds.
namespace SolbeTec.Resources
{
    /// <summary>
    /// Holds the general settings kept apart from the per-target classes below. Like every class
    /// here, it keeps no logic beyond field defaults and property plumbing.
    /// </summary>
    [DataContract] public class GMMainOptions : GMOptionsBase
    {
        /// <summary>
        /// This is an int, so only whole frame counts per second can be stored; a new instance
        /// starts at 60.
        /// </summary>
        private int mOption_game_speed = 60;
        /// <summary>Game frames per second (the 2.2 conversion copies it and times sprite sequences by it).</summary>
        [DataMember] public int option_game_speed { get { return GetConfigValue(mOption_game_speed); } set { SetConfigValueAndThrowChange(value, ref mOption_game_speed); } }
        /// <summary>
        /// Starts false, as do most flags in this class; option_remove_unused_assets below is the
        /// only one here that starts true.
        /// </summary>
        private bool mOption_allow_instance_change = false;
        [DataMember] public bool option_allow_instance_change { get { return GetConfigValue(mOption_allow_instance_change); } set { SetConfigValueAndThrowChange(value, ref mOption_allow_instance_change); } }
        private bool mOption_audio_error_behaviour = false;
        [DataMember] public bool option_audio_error_behaviour { get { return GetConfigValue(mOption_audio_error_behaviour); } set { SetConfigValueAndThrowChange(value, ref mOption_audio_error_behaviour); } }
        /// <summary>
        /// Author text is stored exactly as given; this class neither trims nor checks it.
        /// </summary>
        private string mOption_author = "";
        [DataMember] public string option_author { get { return GetConfigValue(mOption_author); } set { SetConfigValueAndThrowChange(value, ref mOption_author); } }
        private bool mOption_collision_compatibility = false;
        [DataMember] public bool option_collision_compatibility { get { return GetConfigValue(mOption_collision_compatibility); } set { SetConfigValueAndThrowChange(value, ref mOption_collision_compatibility); } }
        private bool mOption_copy_on_write_enabled = false;
        [DataMember] public bool option_copy_on_write_enabled { get { return GetConfigValue(mOption_copy_on_write_enabled); } set { SetConfigValueAndThrowChange(value, ref mOption_copy_on_write_enabled); } }
        /// <summary>
        /// Both colour defaults in this class have the top bit set and lie above int.MaxValue. That
        /// is why the colours are uint: the default would not fit in an int without going negative.
        /// </summary>
        private uint mOption_draw_colour = 0xffffffff;
        [DataMember] public uint option_draw_colour { get { return GetConfigValue(mOption_draw_colour); } set { SetConfigValueAndThrowChange(value, ref mOption_draw_colour); } }
        /// <summary>
        /// Stored as plain text; this class neither generates an id nor checks its format.
        /// </summary>
        private string mOption_gameguid = "";
        /// <summary>The game's own id (a project made from a template gets a new one).</summary>
        [DataMember] public string option_gameguid { get { return GetConfigValue(mOption_gameguid); } set { SetConfigValueAndThrowChange(value, ref mOption_gameguid); } }
        /// <summary>
        /// The four legacy_ flags that follow each start false, so a new instance has all of them
        /// off.
        /// </summary>
        private bool mOption_legacy_json_parsing = false;
        [DataMember] public bool option_legacy_json_parsing { get { return GetConfigValue(mOption_legacy_json_parsing); } set { SetConfigValueAndThrowChange(value, ref mOption_legacy_json_parsing); } }
        private bool mOption_legacy_number_conversion = false;
        [DataMember] public bool option_legacy_number_conversion { get { return GetConfigValue(mOption_legacy_number_conversion); } set { SetConfigValueAndThrowChange(value, ref mOption_legacy_number_conversion); } }
        private bool mOption_legacy_other_behaviour = false;
        [DataMember] public bool option_legacy_other_behaviour { get { return GetConfigValue(mOption_legacy_other_behaviour); } set { SetConfigValueAndThrowChange(value, ref mOption_legacy_other_behaviour); } }
        private bool mOption_legacy_primitive_drawing = false;
        [DataMember] public bool option_legacy_primitive_drawing { get { return GetConfigValue(mOption_legacy_primitive_drawing); } set { SetConfigValueAndThrowChange(value, ref mOption_legacy_primitive_drawing); } }
        /// <summary>
        /// The only flag in this class whose default is true.
        /// </summary>
        private bool mOption_remove_unused_assets = true;
        [DataMember] public bool option_remove_unused_assets { get { return GetConfigValue(mOption_remove_unused_assets); } set { SetConfigValueAndThrowChange(value, ref mOption_remove_unused_assets); } }
        /// <summary>
        /// These two flags start false.
        /// </summary>
        private bool mOption_sci_usesci = false;
        [DataMember] public bool option_sci_usesci { get { return GetConfigValue(mOption_sci_usesci); } set { SetConfigValueAndThrowChange(value, ref mOption_sci_usesci); } }
        private bool mOption_spine_licence = false;
        [DataMember] public bool option_spine_licence { get { return GetConfigValue(mOption_spine_licence); } set { SetConfigValueAndThrowChange(value, ref mOption_spine_licence); } }
        /// <summary>
        /// The template description, icon and image are three independent strings, each starting
        /// empty.
        /// </summary>
        private string mOption_template_description = "";
        [DataMember] public string option_template_description { get { return GetConfigValue(mOption_template_description); } set { SetConfigValueAndThrowChange(value, ref mOption_template_description); } }
        private string mOption_template_icon = "";
        [DataMember] public string option_template_icon { get { return GetConfigValue(mOption_template_icon); } set { SetConfigValueAndThrowChange(value, ref mOption_template_icon); } }
        private string mOption_template_image = "";
        [DataMember] public string option_template_image { get { return GetConfigValue(mOption_template_image); } set { SetConfigValueAndThrowChange(value, ref mOption_template_image); } }
        /// <summary>
        /// Its default differs from option_draw_colour's, though it uses the same uint storage and
        /// the same getter and setter pattern.
        /// </summary>
        private uint mOption_window_colour = 0xff000000;
        [DataMember] public uint option_window_colour { get { return GetConfigValue(mOption_window_colour); } set { SetConfigValueAndThrowChange(value, ref mOption_window_colour); } }
    }
    /// <summary>
    /// Holds settings for the Windows target. String defaults that use ${...} placeholders are
    /// stored exactly as written; nothing in this class replaces them.
    /// </summary>
    [DataContract] public class GMWindowsOptions : GMOptionsBase
    {
        /// <summary>
        /// Most flags here start false; option_windows_display_cursor is the exception.
        /// </summary>
        private bool mOption_windows_allow_fullscreen_switching = false;
        [DataMember] public bool option_windows_allow_fullscreen_switching { get { return GetConfigValue(mOption_windows_allow_fullscreen_switching); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_allow_fullscreen_switching); } }
        private bool mOption_windows_borderless = false;
        [DataMember] public bool option_windows_borderless { get { return GetConfigValue(mOption_windows_borderless); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_borderless); } }
        private string mOption_windows_company_info = "";
        [DataMember] public string option_windows_company_info { get { return GetConfigValue(mOption_windows_company_info); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_company_info); } }
        private bool mOption_windows_copy_exe_to_dest = false;
        [DataMember] public bool option_windows_copy_exe_to_dest { get { return GetConfigValue(mOption_windows_copy_exe_to_dest); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_copy_exe_to_dest); } }
        private string mOption_windows_copyright_info = "";
        [DataMember] public string option_windows_copyright_info { get { return GetConfigValue(mOption_windows_copyright_info); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_copyright_info); } }
        private bool mOption_windows_d3dswapeffectdiscard = false;
        [DataMember] public bool option_windows_d3dswapeffectdiscard { get { return GetConfigValue(mOption_windows_d3dswapeffectdiscard); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_d3dswapeffectdiscard); } }
        private string mOption_windows_description_info = "";
        [DataMember] public string option_windows_description_info { get { return GetConfigValue(mOption_windows_description_info); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_description_info); } }
        private bool mOption_windows_disable_sandbox = false;
        [DataMember] public bool option_windows_disable_sandbox { get { return GetConfigValue(mOption_windows_disable_sandbox); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_disable_sandbox); } }
        /// <summary>
        /// This flag starts true, unlike the other Windows flags.
        /// </summary>
        private bool mOption_windows_display_cursor = true;
        [DataMember] public bool option_windows_display_cursor { get { return GetConfigValue(mOption_windows_display_cursor); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_display_cursor); } }
        /// <summary>
        /// The display name and the executable name both default to the same ${project_name}
        /// placeholder text. Changing one does not change the other.
        /// </summary>
        private string mOption_windows_display_name = "${project_name}";
        [DataMember] public string option_windows_display_name { get { return GetConfigValue(mOption_windows_display_name); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_display_name); } }
        private string mOption_windows_executable_name = "${project_name}";
        [DataMember] public string option_windows_executable_name { get { return GetConfigValue(mOption_windows_executable_name); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_executable_name); } }
        /// <summary>
        /// The default icon path is built from the ${base_options_dir} placeholder plus a
        /// forward-slash relative path, matching the Linux icon default's form.
        /// </summary>
        private string mOption_windows_icon = "${base_options_dir}/windows/icons/icon.ico";
        [DataMember] public string option_windows_icon { get { return GetConfigValue(mOption_windows_icon); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_icon); } }
        /// <summary>
        /// The installer finished and header strings start empty, as do the license and nsis file
        /// settings below.
        /// </summary>
        private string mOption_windows_installer_finished = "";
        [DataMember] public string option_windows_installer_finished { get { return GetConfigValue(mOption_windows_installer_finished); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_installer_finished); } }
        private string mOption_windows_installer_header = "";
        [DataMember] public string option_windows_installer_header { get { return GetConfigValue(mOption_windows_installer_header); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_installer_header); } }
        private bool mOption_windows_interpolate_pixels = false;
        [DataMember] public bool option_windows_interpolate_pixels { get { return GetConfigValue(mOption_windows_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_interpolate_pixels); } }
        private string mOption_windows_license = "";
        [DataMember] public string option_windows_license { get { return GetConfigValue(mOption_windows_license); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_license); } }
        private string mOption_windows_nsis_file = "";
        [DataMember] public string option_windows_nsis_file { get { return GetConfigValue(mOption_windows_nsis_file); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_nsis_file); } }
        private string mOption_windows_product_info = "";
        [DataMember] public string option_windows_product_info { get { return GetConfigValue(mOption_windows_product_info); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_product_info); } }
        private bool mOption_windows_resize_window = false;
        [DataMember] public bool option_windows_resize_window { get { return GetConfigValue(mOption_windows_resize_window); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_resize_window); } }
        /// <summary>
        /// Held as an int starting at 0. This class attaches no names to the numbers it accepts.
        /// </summary>
        private int mOption_windows_save_location = 0;
        [DataMember] public int option_windows_save_location { get { return GetConfigValue(mOption_windows_save_location); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_save_location); } }
        /// <summary>
        /// Starts at 0, the same default as the scale settings in GMSwitch2Options and
        /// GMRedditOptions.
        /// </summary>
        private int mOption_windows_scale = 0;
        [DataMember] public int option_windows_scale { get { return GetConfigValue(mOption_windows_scale); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_scale); } }
        /// <summary>
        /// An int starting at 10, the only non-zero int default in this class.
        /// </summary>
        private int mOption_windows_sleep_margin = 10;
        [DataMember] public int option_windows_sleep_margin { get { return GetConfigValue(mOption_windows_sleep_margin); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_sleep_margin); } }
        /// <summary>
        /// The splash screen path starts empty, and option_windows_use_splash below starts false.
        /// </summary>
        private string mOption_windows_splash_screen = "";
        [DataMember] public string option_windows_splash_screen { get { return GetConfigValue(mOption_windows_splash_screen); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_splash_screen); } }
        private bool mOption_windows_start_fullscreen = false;
        [DataMember] public bool option_windows_start_fullscreen { get { return GetConfigValue(mOption_windows_start_fullscreen); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_start_fullscreen); } }
        private bool mOption_windows_steam_use_alternative_launcher = false;
        [DataMember] public bool option_windows_steam_use_alternative_launcher { get { return GetConfigValue(mOption_windows_steam_use_alternative_launcher); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_steam_use_alternative_launcher); } }
        /// <summary>
        /// Held as text in WIDTHxHEIGHT form rather than as two numbers. GMSwitch2Options and
        /// GMRedditOptions use the same default string.
        /// </summary>
        private string mOption_windows_texture_page = "2048x2048";
        [DataMember] public string option_windows_texture_page { get { return GetConfigValue(mOption_windows_texture_page); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_texture_page); } }
        private bool mOption_windows_use_raw_mouse = false;
        [DataMember] public bool option_windows_use_raw_mouse { get { return GetConfigValue(mOption_windows_use_raw_mouse); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_use_raw_mouse); } }
        private bool mOption_windows_use_splash = false;
        [DataMember] public bool option_windows_use_splash { get { return GetConfigValue(mOption_windows_use_splash); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_use_splash); } }
        /// <summary>
        /// The version is a string of four dot-separated parts, not a numeric type, so its format
        /// is not checked here.
        /// </summary>
        private string mOption_windows_version = "1.0.0.0";
        [DataMember] public string option_windows_version { get { return GetConfigValue(mOption_windows_version); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_version); } }
        /// <summary>
        /// Starts false.
        /// </summary>
        private bool mOption_windows_vsync = false;
        [DataMember] public bool option_windows_vsync { get { return GetConfigValue(mOption_windows_vsync); } set { SetConfigValueAndThrowChange(value, ref mOption_windows_vsync); } }
    }
    /// <summary>
    /// Holds settings for the Mac target; all three defaults are plain strings or flags with no
    /// logic attached.
    /// </summary>
    [DataContract] public class GMMacOptions : GMOptionsBase
    {
        /// <summary>
        /// The default is a reverse-domain style id. It is the same text that GMAndroidOptions'
        /// three package parts form when read in domain, company, product order.
        /// </summary>
        private string mOption_mac_app_id = "com.company.game";
        [DataMember] public string option_mac_app_id { get { return GetConfigValue(mOption_mac_app_id); } set { SetConfigValueAndThrowChange(value, ref mOption_mac_app_id); } }
        private bool mOption_mac_build_app_store = false;
        [DataMember] public bool option_mac_build_app_store { get { return GetConfigValue(mOption_mac_build_app_store); } set { SetConfigValueAndThrowChange(value, ref mOption_mac_build_app_store); } }
        /// <summary>
        /// The default begins with the ~ home-folder shorthand and is stored unexpanded.
        /// </summary>
        private string mOption_mac_output_dir = "~/GameMakerStudio2/Mac";
        [DataMember] public string option_mac_output_dir { get { return GetConfigValue(mOption_mac_output_dir); } set { SetConfigValueAndThrowChange(value, ref mOption_mac_output_dir); } }
    }
    /// <summary>
    /// Holds a single setting, a default icon path under the ${base_options_dir} placeholder.
    /// </summary>
    [DataContract] public class GMLinuxOptions : GMOptionsBase
    {
        private string mOption_linux_icon = "${base_options_dir}/linux/icons/64.png";
        [DataMember] public string option_linux_icon { get { return GetConfigValue(mOption_linux_icon); } set { SetConfigValueAndThrowChange(value, ref mOption_linux_icon); } }
    }
    /// <summary>
    /// Holds settings for the Android target: CPU architectures, SDK and tool versions, the package
    /// name parts and build flags.
    /// </summary>
    [DataContract] public class GMAndroidOptions : GMOptionsBase
    {
        /// <summary>
        /// Of the three architecture flags, only arm64 starts true. A new instance therefore
        /// selects a single architecture.
        /// </summary>
        private bool mOption_android_arch_arm64 = true;
        [DataMember] public bool option_android_arch_arm64 { get { return GetConfigValue(mOption_android_arch_arm64); } set { SetConfigValueAndThrowChange(value, ref mOption_android_arch_arm64); } }
        private bool mOption_android_arch_armv7 = false;
        [DataMember] public bool option_android_arch_armv7 { get { return GetConfigValue(mOption_android_arch_armv7); } set { SetConfigValueAndThrowChange(value, ref mOption_android_arch_armv7); } }
        private bool mOption_android_arch_x86_64 = false;
        [DataMember] public bool option_android_arch_x86_64 { get { return GetConfigValue(mOption_android_arch_x86_64); } set { SetConfigValueAndThrowChange(value, ref mOption_android_arch_x86_64); } }
        /// <summary>
        /// The build tools, compile SDK and target SDK versions start empty, while the minimum SDK
        /// starts as "21". All four are kept as strings even where they hold numbers.
        /// </summary>
        private string mOption_android_build_tools = "";
        [DataMember] public string option_android_build_tools { get { return GetConfigValue(mOption_android_build_tools); } set { SetConfigValueAndThrowChange(value, ref mOption_android_build_tools); } }
        private string mOption_android_compile_sdk = "";
        [DataMember] public string option_android_compile_sdk { get { return GetConfigValue(mOption_android_compile_sdk); } set { SetConfigValueAndThrowChange(value, ref mOption_android_compile_sdk); } }
        private string mOption_android_minimum_sdk = "21";
        [DataMember] public string option_android_minimum_sdk { get { return GetConfigValue(mOption_android_minimum_sdk); } set { SetConfigValueAndThrowChange(value, ref mOption_android_minimum_sdk); } }
        private string mOption_android_target_sdk = "";
        [DataMember] public string option_android_target_sdk { get { return GetConfigValue(mOption_android_target_sdk); } set { SetConfigValueAndThrowChange(value, ref mOption_android_target_sdk); } }
        private string mOption_android_support_lib = "";
        [DataMember] public string option_android_support_lib { get { return GetConfigValue(mOption_android_support_lib); } set { SetConfigValueAndThrowChange(value, ref mOption_android_support_lib); } }
        /// <summary>
        /// The package id is stored as three separate parts: domain "com", company "company" and
        /// product "game". Nothing in this class joins or checks them.
        /// </summary>
        private string mOption_android_package_company = "company";
        [DataMember] public string option_android_package_company { get { return GetConfigValue(mOption_android_package_company); } set { SetConfigValueAndThrowChange(value, ref mOption_android_package_company); } }
        private string mOption_android_package_domain = "com";
        [DataMember] public string option_android_package_domain { get { return GetConfigValue(mOption_android_package_domain); } set { SetConfigValueAndThrowChange(value, ref mOption_android_package_domain); } }
        private string mOption_android_package_product = "game";
        [DataMember] public string option_android_package_product { get { return GetConfigValue(mOption_android_package_product); } set { SetConfigValueAndThrowChange(value, ref mOption_android_package_product); } }
        /// <summary>
        /// Both proguard flags start false.
        /// </summary>
        private bool mOption_android_proguard_minifying = false;
        [DataMember] public bool option_android_proguard_minifying { get { return GetConfigValue(mOption_android_proguard_minifying); } set { SetConfigValueAndThrowChange(value, ref mOption_android_proguard_minifying); } }
        private bool mOption_android_proguard_shrinking = false;
        [DataMember] public bool option_android_proguard_shrinking { get { return GetConfigValue(mOption_android_proguard_shrinking); } set { SetConfigValueAndThrowChange(value, ref mOption_android_proguard_shrinking); } }
    }
    /// <summary>
    /// These three classes declare no settings of their own. Everything they store comes from
    /// GMOptionsBase.
    /// </summary>
    [DataContract] public class GMtvOSOptions : GMOptionsBase { }
    [DataContract] public class GMPS4Options : GMOptionsBase { }
    [DataContract] public class GMWasmOptions : GMOptionsBase { }
    /// <summary>The Switch 2 target's options (the options adapter's settings).</summary>
    [DataContract] public class GMSwitch2Options : GMOptionsBase
    {
        /// <summary>The files the nmeta file names (the same nmeta format as the Switch target's).</summary>
        public System.Collections.Generic.List<string> GetNMetaSaveFiles(string _nmetaPath = null) =>
            new GMSwitchOptions().GetNMetaSaveFiles(_nmetaPath ?? FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_switch2_project_nmeta)));
        /// <summary>
        /// The debug output, nsp publish error checking and file access checking flags all start
        /// true. The npln libraries flag below starts false.
        /// </summary>
        private bool mOption_switch2_allow_debug_output = true;
        [DataMember] public bool option_switch2_allow_debug_output { get { return GetConfigValue(mOption_switch2_allow_debug_output); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_allow_debug_output); } }
        private bool mOption_switch2_check_nsp_publish_errors = true;
        [DataMember] public bool option_switch2_check_nsp_publish_errors { get { return GetConfigValue(mOption_switch2_check_nsp_publish_errors); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_check_nsp_publish_errors); } }
        private bool mOption_switch2_enable_fileaccess_checking = true;
        [DataMember] public bool option_switch2_enable_fileaccess_checking { get { return GetConfigValue(mOption_switch2_enable_fileaccess_checking); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_enable_fileaccess_checking); } }
        private bool mOption_switch2_enable_npln_libraries = false;
        [DataMember] public bool option_switch2_enable_npln_libraries { get { return GetConfigValue(mOption_switch2_enable_npln_libraries); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_enable_npln_libraries); } }
        /// <summary>
        /// An int starting at 0; the setter stores whatever whole number it is given.
        /// </summary>
        private int mOption_switch2_gfx_mem_mb = 0;
        [DataMember] public int option_switch2_gfx_mem_mb { get { return GetConfigValue(mOption_switch2_gfx_mem_mb); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_gfx_mem_mb); } }
        /// <summary>
        /// Starts true, while the Windows target's option_windows_interpolate_pixels starts false.
        /// </summary>
        private bool mOption_switch2_interpolate_pixels = true;
        [DataMember] public bool option_switch2_interpolate_pixels { get { return GetConfigValue(mOption_switch2_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_interpolate_pixels); } }
        /// <summary>
        /// GetNMetaSaveFiles uses only what FileIO.GetFileName returns for this value, joined to
        /// GetDirectory(). With the default, that gives application.nmeta inside this resource's
        /// own folder; the ${options_dir}/switch2 part is not carried into the path. Passing
        /// _nmetaPath bypasses this value entirely. The file is then read by a newly created
        /// GMSwitchOptions.
        /// </summary>
        private string mOption_switch2_project_nmeta = "${options_dir}/switch2/application.nmeta";
        [DataMember] public string option_switch2_project_nmeta { get { return GetConfigValue(mOption_switch2_project_nmeta); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_project_nmeta); } }
        /// <summary>
        /// Starts at 0, matching the scale defaults of the Windows and Reddit classes.
        /// </summary>
        private int mOption_switch2_scale = 0;
        [DataMember] public int option_switch2_scale { get { return GetConfigValue(mOption_switch2_scale); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_scale); } }
        /// <summary>
        /// The splash screen path starts empty, and option_switch2_use_splash below starts false.
        /// </summary>
        private string mOption_switch2_splash_screen = "";
        [DataMember] public string option_switch2_splash_screen { get { return GetConfigValue(mOption_switch2_splash_screen); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_splash_screen); } }
        private string mOption_switch2_texture_page = "2048x2048";
        [DataMember] public string option_switch2_texture_page { get { return GetConfigValue(mOption_switch2_texture_page); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_texture_page); } }
        private bool mOption_switch2_use_splash = false;
        [DataMember] public bool option_switch2_use_splash { get { return GetConfigValue(mOption_switch2_use_splash); } set { SetConfigValueAndThrowChange(value, ref mOption_switch2_use_splash); } }
    }
    /// <summary>The Reddit target's options (the options adapter's settings).</summary>
    [DataContract] public class GMRedditOptions : GMOptionsBase
    {
        /// <summary>
        /// The cursor and pixel interpolation flags start true; the transparent background flag
        /// below starts false.
        /// </summary>
        private bool mOption_reddit_display_cursor = true;
        [DataMember] public bool option_reddit_display_cursor { get { return GetConfigValue(mOption_reddit_display_cursor); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_display_cursor); } }
        private bool mOption_reddit_interpolate_pixels = true;
        [DataMember] public bool option_reddit_interpolate_pixels { get { return GetConfigValue(mOption_reddit_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_interpolate_pixels); } }
        private bool mOption_reddit_transparent_background = false;
        [DataMember] public bool option_reddit_transparent_background { get { return GetConfigValue(mOption_reddit_transparent_background); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_transparent_background); } }
        /// <summary>
        /// An int starting at 0, the same default as the other targets' scale settings.
        /// </summary>
        private int mOption_reddit_scale = 0;
        [DataMember] public int option_reddit_scale { get { return GetConfigValue(mOption_reddit_scale); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_scale); } }
        /// <summary>
        /// Uses the same WIDTHxHEIGHT text default as the Windows and Switch 2 classes.
        /// </summary>
        private string mOption_reddit_texture_page = "2048x2048";
        [DataMember] public string option_reddit_texture_page { get { return GetConfigValue(mOption_reddit_texture_page); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_texture_page); } }
        /// <summary>
        /// Defaults to the same ${project_name} placeholder text as the Windows display name,
        /// stored unexpanded.
        /// </summary>
        private string mOption_reddit_game_name = "${project_name}";
        [DataMember] public string option_reddit_game_name { get { return GetConfigValue(mOption_reddit_game_name); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_game_name); } }
        /// <summary>
        /// The devvit project id and project path both start empty and are independent strings.
        /// </summary>
        private string mOption_reddit_devvit_project_id = "";
        [DataMember] public string option_reddit_devvit_project_id { get { return GetConfigValue(mOption_reddit_devvit_project_id); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_devvit_project_id); } }
        private string mOption_reddit_devvit_project_path = "";
        [DataMember] public string option_reddit_devvit_project_path { get { return GetConfigValue(mOption_reddit_devvit_project_path); } set { SetConfigValueAndThrowChange(value, ref mOption_reddit_devvit_project_path); } }
    }
}
