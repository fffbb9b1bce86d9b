/*
 * Exposes the Windows platform settings of a project resource as typed properties, tagged with
 * attributes so an inspector and a preferences system can list, read and edit them. Every property
 * reaches its data by casting the adapter's Resource to GMWindowsOptions and reading or writing
 * the field of the same name. The adapter adds no fields of its own, so each write lands on the
 * resource at once. Most values pass through unchanged. The display name goes through macro
 * expansion on both read and write, and the version is converted between a stored string and a
 * BuildVersion object. The constructor ends by rewriting the display name so that the resource
 * holds its expanded form.
 */
using System;
using Utils = SolbeTec.Core.Utils;
using System.Text.Json;
using System.IO;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Each property pairs two attributes. The InspectableAttribute repeats the property name and a
    /// tooltip key. The Prefs attribute gives a dotted key under game.Windows, a label, a "ggs_"
    /// key, a pref type and extra arguments for that type. Every accessor casts with as, so if
    /// Resource is not a GMWindowsOptions the cast yields null and the access throws
    /// NullReferenceException. The whole adapter therefore requires a GMWindowsOptions resource.
    /// </summary>
    public class GMWindowsOptionsAdapter : GMOptionsAdapter
    {
        [InspectableAttribute("option_windows_display_name", "Inspector_Tooltip_option_windows_display_name", 15, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.display_name", int.MaxValue, "Display Name", "ggs_displayname", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_display_name
        {
            // Expansion runs on every read, so the inspector sees expanded text even when the
            // stored field still holds raw text, for example a value written to the resource
            // directly rather than through this setter.
            get { return SolbeTec.Core.Utils.MacroExpansion.Expand((Resource as GMWindowsOptions).option_windows_display_name); }
            // The setter calls value.ToString() first, so assigning null throws before anything is
            // stored. The resource keeps the result of Expand, not the text that was typed, so
            // expansion happens at write time as well as on each later read.
            set { (Resource as GMWindowsOptions).option_windows_display_name = SolbeTec.Core.Utils.MacroExpansion.Expand(value.ToString()); }
        }

        [InspectableAttribute("option_windows_executable_name", "Inspector_Tooltip_option_windows_executable_name", 26, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.exe_name", int.MaxValue, "Executable Name", "ggs_exename", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_executable_name
        {
            // Unlike the display name, the executable name gets no macro expansion in either
            // direction; the string, null included, is handed straight to the resource.
            get { return (Resource as GMWindowsOptions).option_windows_executable_name; }
            set { (Resource as GMWindowsOptions).option_windows_executable_name = value; }
        }

        [InspectableAttribute("option_windows_version", "Inspector_Tooltip_option_windows_version", 37, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.version", int.MaxValue, "Version", "ggs_version", Core.Utils.Preferences.ePrefType.text_string, new object[] { 4 })]
        public Core.Utils.BuildVersion option_windows_version
        {
            // A new BuildVersion is parsed from the stored string on every read. Changing the
            // returned object therefore does not change the resource until it is assigned back
            // through the setter. The 4 passed here matches the single extra argument in this
            // property's Prefs attribute.
            get { return new Core.Utils.BuildVersion((Resource as GMWindowsOptions).option_windows_version, 4); }
            // Only the text from BuildVersion.ToString() is stored, not the object. The next read
            // parses that text again, and a null value throws here before the resource is touched.
            set { (Resource as GMWindowsOptions).option_windows_version = value.ToString() ; }
        }

        [InspectableAttribute("option_windows_company_info", "Inspector_Tooltip_option_windows_company_info", 48, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.company_info", int.MaxValue, "Company Info", "ggs_company", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_company_info
        {
            get { return (Resource as GMWindowsOptions).option_windows_company_info; }
            set { (Resource as GMWindowsOptions).option_windows_company_info = value ; }
        }


        [InspectableAttribute("option_windows_product_info", "Inspector_Tooltip_option_windows_product_info", 59, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.product_info", int.MaxValue, "Product Info", "ggs_product", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_product_info
        {
            get { return (Resource as GMWindowsOptions).option_windows_product_info; }
            set { (Resource as GMWindowsOptions).option_windows_product_info = value; }
        }


        [InspectableAttribute("option_windows_copyright_info", "Inspector_Tooltip_option_windows_copyright_info", 70, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.copyright_info", int.MaxValue, "Copyright Info", "ggs_copyright", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_copyright_info
        {
            get { return (Resource as GMWindowsOptions).option_windows_copyright_info; }
            set { (Resource as GMWindowsOptions).option_windows_copyright_info = value; }
        }

        [InspectableAttribute("option_windows_description_info", "Inspector_Tooltip_option_windows_description_info", 81, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Product Information.description", int.MaxValue, "Description", "ggs_description", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
        public string option_windows_description_info
        {
            get { return (Resource as GMWindowsOptions).option_windows_description_info; }
            set { (Resource as GMWindowsOptions).option_windows_description_info = value; }
        }

        [InspectableAttribute("option_windows_display_cursor", "Inspector_Tooltip_option_windows_display_cursor", 92, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.display_cursor", int.MaxValue, "Display the cursor", "ggs_display_cursor", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_display_cursor
        {
            // The boolean options in this class are each stored in their own field. No setter
            // reads or adjusts any other option, so combinations are not checked here.
            get { return (Resource as GMWindowsOptions).option_windows_display_cursor; }
            set { (Resource as GMWindowsOptions).option_windows_display_cursor = value; }
        }

        /// <summary>
        /// For image_path settings the extra arguments start with a pair of numbers and a default
        /// relative path. The icon and splash screen both use -1,-1, while the two installer images
        /// below give fixed pairs. The icon alone adds an extension, a flag, a name and an
        /// ImageFormat value.
        /// </summary>
        [InspectableAttribute("option_windows_icon", "Inspector_Tooltip_option_windows_icon", 103, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Images.game_icon", int.MaxValue, "Game Icon", "ggs_icon", Core.Utils.Preferences.ePrefType.image_path, new object[] { -1,-1, "icons\\icon.ico", "ico", false, "icon", ImageFormat.ICO })]
        public string option_windows_icon
        {
            get { return (Resource as GMWindowsOptions).option_windows_icon; }
            set { (Resource as GMWindowsOptions).option_windows_icon = value; }
        }

        [InspectableAttribute("option_windows_save_location", "Inspector_Tooltip_option_windows_save_location", 114, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Options.save_location", int.MaxValue, "Save Location", "ggs_save_location", Core.Utils.Preferences.ePrefType.Enum, new object[] { "ggs_windows_save_localappdata", "ggs_windows_save_appdata" })]
        public int option_windows_save_location
        {
            // The value is stored as a plain int with no range check. The Prefs attribute lists
            // two option keys, but any int, including one outside those two choices, is written to
            // the resource unchanged.
            get { return (Resource as GMWindowsOptions).option_windows_save_location; }
            set { (Resource as GMWindowsOptions).option_windows_save_location = value; }
        }

        [InspectableAttribute("option_windows_splash_screen", "Inspector_Tooltip_option_windows_splash_screen", 125, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Images.splash_screen", int.MaxValue, "Splash Screen", "ggs_splash_screen", Core.Utils.Preferences.ePrefType.image_path, new object[] { -1,-1, "splash\\splash.png" })]
        public string option_windows_splash_screen
        {
            // The splash image path and the display flag below are separate fields. Setting a path
            // does not turn the splash on, and clearing the flag keeps the path.
            get { return (Resource as GMWindowsOptions).option_windows_splash_screen; }
            set { (Resource as GMWindowsOptions).option_windows_splash_screen = value; }
        }

        [InspectableAttribute("option_windows_use_splash", "Inspector_Tooltip_option_windows_use_splash", 136, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Images.display_splash", int.MaxValue, "Display Splash Screen", "ggs_use_splash_screen", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_use_splash
        {
            get { return (Resource as GMWindowsOptions).option_windows_use_splash; }
            set { (Resource as GMWindowsOptions).option_windows_use_splash = value; }
        }

        [InspectableAttribute("option_windows_start_fullscreen", "Inspector_Tooltip_option_windows_start_fullscreen", 147, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.start_fullscreen", int.MaxValue, "Start in fullscreen mode", "ggs_start_fullscreen", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_start_fullscreen
        {
            // Starting in fullscreen and allowing fullscreen switching are independent fields.
            // Setting one never changes the other, so a project can start fullscreen while
            // switching is off.
            get { return (Resource as GMWindowsOptions).option_windows_start_fullscreen; }
            set { (Resource as GMWindowsOptions).option_windows_start_fullscreen = value; }
        }

        [InspectableAttribute("option_windows_allow_fullscreen_switching", "Inspector_Tooltip_option_windows_allow_fullscreen_switching", 158, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.allow_fullscreen", int.MaxValue, "Allow switching to fullscreen", "ggs_allow_fullscreen", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_allow_fullscreen_switching
        {
            get { return (Resource as GMWindowsOptions).option_windows_allow_fullscreen_switching; }
            set { (Resource as GMWindowsOptions).option_windows_allow_fullscreen_switching = value; }
        }

        [InspectableAttribute("option_windows_interpolate_pixels", "Inspector_Tooltip_option_windows_interpolate_pixels", 169, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_interpolate_pixels
        {
            get { return (Resource as GMWindowsOptions).option_windows_interpolate_pixels; }
            set { (Resource as GMWindowsOptions).option_windows_interpolate_pixels = value; }
        }

        [InspectableAttribute("option_windows_vsync", "Inspector_Tooltip_option_windows_vsync", 180, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.vsync", int.MaxValue, "Use synchronization to avoid tearing", "ggs_vsync", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_vsync
        {
            get { return (Resource as GMWindowsOptions).option_windows_vsync; }
            set { (Resource as GMWindowsOptions).option_windows_vsync = value; }
        }

        [InspectableAttribute("option_windows_resize_window", "Inspector_Tooltip_option_windows_resize_window", 191, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.resize_window", int.MaxValue, "Allow the player to resize the game window", "ggs_player_resize_window", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_resize_window
        {
            // Window resizing and the borderless flag below are kept apart as well; neither setter
            // looks at the other value.
            get { return (Resource as GMWindowsOptions).option_windows_resize_window; }
            set { (Resource as GMWindowsOptions).option_windows_resize_window = value; }
        }

        [InspectableAttribute("option_windows_borderless", "Inspector_Tooltip_option_windows_borderless", 202, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.borderless", int.MaxValue, "Borderless window", "ggs_borderless", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_borderless
        {
            get { return (Resource as GMWindowsOptions).option_windows_borderless; }
            set { (Resource as GMWindowsOptions).option_windows_borderless = value; }
        }

        [InspectableAttribute("option_windows_d3dswapeffectdiscard", "Inspector_Tooltip_option_windows_d3dswapeffectdiscard", 213, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.d3dswapeffectdiscard", int.MaxValue, "Use legacy Discard swap chain effect", "ggs_d3dswapeffectdiscard", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_d3dswapeffectdiscard
        {
            // This flag is edited as a boolean like the other graphics options. Its getter and
            // setter do no more than forward the value to the resource.
            get { return (Resource as GMWindowsOptions).option_windows_d3dswapeffectdiscard; }
            set { (Resource as GMWindowsOptions).option_windows_d3dswapeffectdiscard = value; }
        }

        [InspectableAttribute("option_windows_use_raw_mouse", "Inspector_Tooltip_option_windows_use_raw_mouse", 224, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.use_raw_mouse", int.MaxValue, "Use raw mouse input", "ggs_use_raw_mouse_input", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_use_raw_mouse
        {
            get { return (Resource as GMWindowsOptions).option_windows_use_raw_mouse; }
            set { (Resource as GMWindowsOptions).option_windows_use_raw_mouse = value; }
        }

        [InspectableAttribute("option_windows_scale", "Inspector_Tooltip_option_windows_scale", 235, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", Core.Utils.Preferences.ePrefType.Enum, new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" })]
        public int option_windows_scale
        {
            // This follows the same pattern as the save location: an int whose Prefs attribute
            // lists two option keys, stored without any check against them.
            get { return (Resource as GMWindowsOptions).option_windows_scale; }
            set { (Resource as GMWindowsOptions).option_windows_scale = value; }
        }

        [InspectableAttribute("option_windows_copy_exe_to_dest", "Inspector_Tooltip_option_windows_copy_exe_to_dest", 246, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Options.copy_runner", int.MaxValue, "Copy runner exe to output folder", "ggs_copy_runner_to_dest", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_copy_exe_to_dest
        {
            // The runner-copy flag is a plain forwarded boolean; its Prefs key sits under
            // General.Options rather than Graphics.Options.
            get { return (Resource as GMWindowsOptions).option_windows_copy_exe_to_dest; }
            set { (Resource as GMWindowsOptions).option_windows_copy_exe_to_dest = value; }
        }

        [InspectableAttribute("option_windows_sleep_margin", "Inspector_Tooltip_option_windows_sleep_margin", 257, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Options.sleep_margin", int.MaxValue, "Sleep Margin in ms", "ggs_sleep_margin_windows", Core.Utils.Preferences.ePrefType.text_int, new object[] { })]
        public int option_windows_sleep_margin
        {
            // The pref type is text_int, but this setter does no bounds check, so zero or a
            // negative margin in milliseconds is stored as given.
            get { return (Resource as GMWindowsOptions).option_windows_sleep_margin; }
            set { (Resource as GMWindowsOptions).option_windows_sleep_margin = value; }
        }

        [InspectableAttribute("option_windows_texture_page", "Inspector_Tooltip_option_windows_texture_page", 268, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", Core.Utils.Preferences.ePrefType.texture_page_gadget, new object[] { "windows", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192" })]
        public string option_windows_texture_page
        {
            // The Prefs argument list starts with "windows" and then gives six sizes, from 256x256
            // up to 8192x8192, each side doubling from the one before. The property itself is a
            // string, and the setter does not check that the value matches any entry in that list.
            get { return (Resource as GMWindowsOptions).option_windows_texture_page; }
            set { (Resource as GMWindowsOptions).option_windows_texture_page = value; }
        }

        [InspectableAttribute("option_windows_installer_finished", "Inspector_Tooltip_option_windows_installer_finished", 279, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Installer.Images.installer_finished", int.MaxValue, "Installer Finished Image", "ggs_installer_finished_image", Core.Utils.Preferences.ePrefType.image_path, new object[] { 164,314, "installer\\finished.bmp", "bmp" })]
        public string option_windows_installer_finished
        {
            // The installer finished and header images use the image_path type with fixed number
            // pairs and a "bmp" extension. As with the other paths, the setter stores the string
            // without opening or checking the file.
            get { return (Resource as GMWindowsOptions).option_windows_installer_finished; }
            set { (Resource as GMWindowsOptions).option_windows_installer_finished = value; }
        }

        [InspectableAttribute("option_windows_installer_header", "Inspector_Tooltip_option_windows_installer_header", 290, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Installer.Images.installer_header", int.MaxValue, "Installer Header Image", "ggs_installer_header_image", Core.Utils.Preferences.ePrefType.image_path, new object[] { 150, 57, "installer\\header.bmp", "bmp" })]
        public string option_windows_installer_header
        {
            get { return (Resource as GMWindowsOptions).option_windows_installer_header; }
            set { (Resource as GMWindowsOptions).option_windows_installer_header = value; }
        }

        [InspectableAttribute("option_windows_license", "Inspector_Tooltip_option_windows_license", 301, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Installer.license", int.MaxValue, "License Agreement", "ggs_license_agreement", Core.Utils.Preferences.ePrefType.text_filename, new object[] { "search:UseDefaultLicenseAgreement" })]
        public string option_windows_license
        {
            // The license and NSI script settings use text_filename with a "search:" argument
            // each. Their setters store whatever path string they are given and do not test that
            // the file exists.
            get { return (Resource as GMWindowsOptions).option_windows_license; }
            set { (Resource as GMWindowsOptions).option_windows_license = value; }
        }

        [InspectableAttribute("option_windows_nsis_file", "Inspector_Tooltip_option_windows_nsis_file", 312, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.Installer.nsis_file", int.MaxValue, "Installer NSI Script", "ggs_installer_nsi_script", Core.Utils.Preferences.ePrefType.text_filename, new object[] { "search:UseDefaultNSISScript" })]
        public string option_windows_nsis_file
        {
            get { return (Resource as GMWindowsOptions).option_windows_nsis_file; }
            set { (Resource as GMWindowsOptions).option_windows_nsis_file = value; }
        }

        [InspectableAttribute("option_windows_steam_use_alternative_launcher", "Inspector_Tooltip_option_windows_steam_use_alternative_launcher", 334, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Options.steam_use_alternative_launcher", int.MaxValue, "Use Steam alternative launcher", "ggs_steam_alternative_launcher", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_steam_use_alternative_launcher
        {
            // The Steam launcher flag is a plain forwarded boolean stored under General.Options,
            // with no link to any other option here.
            get { return (Resource as GMWindowsOptions).option_windows_steam_use_alternative_launcher; }
            set { (Resource as GMWindowsOptions).option_windows_steam_use_alternative_launcher = value; }
        }
		
		[InspectableAttribute("option_windows_disable_sandbox", "Inspector_Tooltip_option_windows_disable_sandbox", 345, IsLocalised = false)]
        [Core.Utils.Preferences.Prefs("game.Windows.General.Options.disable_sandbox", int.MaxValue, "Disable file sandboxing", "ggs_disable_sandbox", Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
        public bool option_windows_disable_sandbox
        {
            // The sandbox flag is forwarded like the others; nothing in this adapter reads it back
            // or acts on it.
            get { return (Resource as GMWindowsOptions).option_windows_disable_sandbox; }
            set { (Resource as GMWindowsOptions).option_windows_disable_sandbox = value; }
        }

        /// <summary>
        /// The base constructor runs before this body and must leave Resource pointing at a
        /// GMWindowsOptions, because the body reads through it. The single statement reads the
        /// display name through the getter, which expands once, and expands that result again. It
        /// then assigns it through the setter, which expands a third time before storing. The
        /// effect is that the resource's stored display name is replaced by its expanded form as
        /// soon as an adapter is created, even if no one edits it.
        /// </summary>
        public GMWindowsOptionsAdapter(ResourceBase _res) : base(_res)
        {
            option_windows_display_name = Core.Utils.MacroExpansion.Expand(option_windows_display_name);
        }
    }
}
