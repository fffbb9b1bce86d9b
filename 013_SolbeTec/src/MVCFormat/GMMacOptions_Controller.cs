/*
 * Exposes the macOS target settings of a project options model to the property inspector and the
 * Prefs system, and forwards every property to the GMMacOptions_Model behind it. Each property
 * carries an Inspectable attribute and a Prefs attribute. The Prefs attribute gives a dotted key
 * under game.macOS, a display label, a string key and an ePrefType such as text_string, boolean,
 * image_path, radio_group or combobox_string. Getters read straight from the model. Setters write
 * only while the model is unlocked and otherwise drop the value without error. GMMacOptions_View
 * offers the same values read-only.
 */
using System;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Registered with the inspector under the name GMMacOptions. The class inherits the shared
	/// options behaviour from GMOptionsBase_Controller and adds only option_mac_ members plus its
	/// typed wrappers.
	/// </summary>
	[Inspectable("GMMacOptions", null, 920, IsLocalised = false)]
	public class GMMacOptions_Controller : GMOptionsBase_Controller
	{
        #region MVC Wrapping

        /// <summary>
        /// Typed access to the wrapped object. The as-cast yields null when m_pObject is not a
        /// GMMacOptions_Model, and every property below would then throw NullReferenceException on
        /// first use.
        /// </summary>
        private GMMacOptions_Model objectModel { get { return m_pObject as GMMacOptions_Model; } }

        /// <summary>
        /// Reports GMMacOptions_Model as the model type this controller wraps, in place of the base
        /// answer.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMMacOptions_Model); } }

        /// <summary>
        /// Hides the base view property with the macOS-typed view, cast from m_pObject.view. It is
        /// null if that view is not a GMMacOptions_View.
        /// </summary>
        public new GMMacOptions_View view { get { return m_pObject.view as GMMacOptions_View; } }
        
        /// <summary>
        /// Always the base controller type. It pairs with parent, which returns this same instance
        /// typed as GMOptionsBase_Controller, so callers can reach base members without a cast.
        /// </summary>
        public Type parentType
        {
            get
            {
                return typeof(GMOptionsBase_Controller);
            }
        }
        
        public GMOptionsBase_Controller parent
        {
            get
            {
                return this;
            }
        }

        
        #endregion
        #region Persistent members

        [Inspectable("option_mac_display_name", "Inspector_Tooltip_option_mac_display_name", 949, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.display_name", int.MaxValue, "Display Name", "ggs_displayname", ePrefType.text_string)]
        public string option_mac_display_name
        {
        	get { return objectModel.option_mac_display_name; }
        	// The locked check guards every setter in this class. While objectModel.locked is true
        	// an assignment is ignored silently, with no exception and no change. Code that sets a
        	// value and reads it back may therefore still see the old one.
        	set { if (!objectModel.locked) { objectModel.option_mac_display_name = value; } }
        }
        
        [Inspectable("option_mac_app_id", "Inspector_Tooltip_option_mac_app_id", 960, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.app_id", int.MaxValue, "App Id", "ggs_app_id", ePrefType.text_string)]
        public string option_mac_app_id
        {
        	get { return objectModel.option_mac_app_id; }
        	set { if (!objectModel.locked) { objectModel.option_mac_app_id = value; } }
        }
        
        /// <summary>
        /// Unlike the string and bool settings, the version is a BuildVersion object handed through
        /// as is. Its Prefs entry uses ePrefType.children with an extra argument of 3 rather than a
        /// single-value widget.
        /// </summary>
        [Inspectable("option_mac_version", "Inspector_Tooltip_option_mac_version", 971, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.version", int.MaxValue, "Version", "ggs_version", ePrefType.children, 3)]
        public SolbeTec.Core.Utils.BuildVersion option_mac_version
        {
        	get { return objectModel.option_mac_version; }
        	set { if (!objectModel.locked) { objectModel.option_mac_version = value; } }
        }
        
        [Inspectable("option_mac_output_dir", "Inspector_Tooltip_option_mac_output_dir", 982, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.app_output", int.MaxValue, "App Output", "ggs_app_output", ePrefType.text_string)]
        public string option_mac_output_dir
        {
        	get { return objectModel.option_mac_output_dir; }
        	set { if (!objectModel.locked) { objectModel.option_mac_output_dir = value; } }
        }
        
        /// <summary>
        /// Team ID and signing identity are the only two settings whose Prefs entries add a
        /// tooltip: argument naming a further ggs_ key.
        /// </summary>
        [Inspectable("option_mac_team_id", "Inspector_Tooltip_option_mac_team_id", 993, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.team_id", int.MaxValue, "Team ID", "ggs_team_id", ePrefType.text_string, new object[] { "tooltip:ggs_team_id_tooltip" } )]
        public string option_mac_team_id
        {
        	get { return objectModel.option_mac_team_id; }
        	set { if (!objectModel.locked) { objectModel.option_mac_team_id = value; } }
        }
        
        [Inspectable("option_mac_signing_identity", "Inspector_Tooltip_option_mac_signing_identity", 1004, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.signing_identity", int.MaxValue, "Signing Identity", "ggs_signing_id", ePrefType.text_string, new object[] { "tooltip:ggs_signing_id_tooltip" } )]
        public string option_mac_signing_identity
        {
        	get { return objectModel.option_mac_signing_identity; }
        	set { if (!objectModel.locked) { objectModel.option_mac_signing_identity = value; } }
        }
        
        [Inspectable("option_mac_copyright", "Inspector_Tooltip_option_mac_copyright", 1015, IsLocalised = false)]
        [Prefs("game.macOS.General.Product Information.copyright", int.MaxValue, "Copyright", "ggs_copyright", ePrefType.text_string)]
        public string option_mac_copyright
        {
        	get { return objectModel.option_mac_copyright; }
        	set { if (!objectModel.locked) { objectModel.option_mac_copyright = value; } }
        }
        
        /// <summary>
        /// The extra Prefs arguments are passed as an object array. The splash path is a regular
        /// string literal with an escaped backslash, so it holds splash\splash.png with a single
        /// separator, the same form the verbatim icon path below produces.
        /// </summary>
        [Inspectable("option_mac_splash_png", "Inspector_Tooltip_option_mac_splash_png", 1026, IsLocalised = false)]
        [Prefs("game.macOS.Images.splash", int.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, new object[] { -1, -1, "splash\\splash.png"} )]
        public string option_mac_splash_png
        {
        	get { return objectModel.option_mac_splash_png; }
        	set { if (!objectModel.locked) { objectModel.option_mac_splash_png = value; } }
        }
        
        /// <summary>
        /// The icon entry passes six extra arguments: the 1024 pair, a relative icons path, a png
        /// string, a flag and an icon string. This class only hands them to the attribute.
        /// </summary>
        [Inspectable("option_mac_icon_png", "Inspector_Tooltip_option_mac_icon_png", 1037, IsLocalised = false)]
        [Prefs("game.macOS.Images.icon", int.MaxValue, "Icon", "ggs_icon", ePrefType.image_path, new object[] { 1024, 1024, @"icons\1024.png", "png", true, "icon" } )]
        public string option_mac_icon_png
        {
        	get { return objectModel.option_mac_icon_png; }
        	set { if (!objectModel.locked) { objectModel.option_mac_icon_png = value; } }
        }
        
        [Inspectable("option_mac_menu_dock", "Inspector_Tooltip_option_mac_menu_dock", 1048, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.menu_dock", int.MaxValue, "Allow Menu and Dock in Fullscreen", "ggs_allow_menu_dock_fullscreen", ePrefType.boolean)]
        public bool option_mac_menu_dock
        {
        	get { return objectModel.option_mac_menu_dock; }
        	set { if (!objectModel.locked) { objectModel.option_mac_menu_dock = value; } }
        }
        
        [Inspectable("option_mac_display_cursor", "Inspector_Tooltip_option_mac_display_cursor", 1059, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.display_cursor", int.MaxValue, "Display Cursor", "ggs_display_cursor", ePrefType.boolean)]
        public bool option_mac_display_cursor
        {
        	get { return objectModel.option_mac_display_cursor; }
        	set { if (!objectModel.locked) { objectModel.option_mac_display_cursor = value; } }
        }
        
        [Inspectable("option_mac_start_fullscreen", "Inspector_Tooltip_option_mac_start_fullscreen", 1070, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.start_fullscreen", int.MaxValue, "Start Fullscreen", "ggs_start_fullscreen", ePrefType.boolean)]
        public bool option_mac_start_fullscreen
        {
        	get { return objectModel.option_mac_start_fullscreen; }
        	set { if (!objectModel.locked) { objectModel.option_mac_start_fullscreen = value; } }
        }
        
        [Inspectable("option_mac_allow_fullscreen", "Inspector_Tooltip_option_mac_allow_fullscreen", 1081, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.allow_fullscreen", int.MaxValue, "Allow Fullscreen Switching", "ggs_allow_fullscreen", ePrefType.boolean)]
        public bool option_mac_allow_fullscreen
        {
        	get { return objectModel.option_mac_allow_fullscreen; }
        	set { if (!objectModel.locked) { objectModel.option_mac_allow_fullscreen = value; } }
        }
        
        [Inspectable("option_mac_interpolate_pixels", "Inspector_Tooltip_option_mac_interpolate_pixels", 1092, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
        public bool option_mac_interpolate_pixels
        {
        	get { return objectModel.option_mac_interpolate_pixels; }
        	set { if (!objectModel.locked) { objectModel.option_mac_interpolate_pixels = value; } }
        }
        
        [Inspectable("option_mac_vsync", "Inspector_Tooltip_option_mac_vsync", 1103, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.vsync", int.MaxValue, "Use synchronization to avoid tearing", "ggs_vsync", ePrefType.boolean)]
        public bool option_mac_vsync
        {
        	get { return objectModel.option_mac_vsync; }
        	set { if (!objectModel.locked) { objectModel.option_mac_vsync = value; } }
        }
        
        [Inspectable("option_mac_resize_window", "Inspector_Tooltip_option_mac_resize_window", 1114, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.resize_window", int.MaxValue, "Allow player to resize window", "ggs_player_resize_window", ePrefType.boolean)]
        public bool option_mac_resize_window
        {
        	get { return objectModel.option_mac_resize_window; }
        	set { if (!objectModel.locked) { objectModel.option_mac_resize_window = value; } }
        }
        
        [Inspectable("option_mac_enable_retina", "Inspector_Tooltip_option_mac_enable_retina", 1125, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.enable_retina", int.MaxValue, "Enable Retina", "ggs_enable_retina", ePrefType.boolean)]
        public bool option_mac_enable_retina
        {
        	get { return objectModel.option_mac_enable_retina; }
        	set { if (!objectModel.locked) { objectModel.option_mac_enable_retina = value; } }
        }
        
        /// <summary>
        /// Scaling is stored as an int while its Prefs entry is a radio_group listing two label
        /// keys. The setter does not bound the value, so any int reaches the model when it is
        /// unlocked.
        /// </summary>
        [Inspectable("option_mac_scale", "Inspector_Tooltip_option_mac_scale", 1136, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.radio_group, new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" } )]
        public int option_mac_scale
        {
        	get { return objectModel.option_mac_scale; }
        	set { if (!objectModel.locked) { objectModel.option_mac_scale = value; } }
        }
        
        /// <summary>
        /// The texture page size is kept as a string. The Prefs arguments begin with mac and then
        /// list six sizes, each doubling the last, from 256x256 to 8192x8192. The setter accepts
        /// any string without checking it against that list.
        /// </summary>
        [Inspectable("option_mac_texture_page", "Inspector_Tooltip_option_mac_texture_page", 1147, IsLocalised = false)]
        [Prefs("game.macOS.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, new object[] { "mac", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192" } )]
        public string option_mac_texture_page
        {
        	get { return objectModel.option_mac_texture_page; }
        	set { if (!objectModel.locked) { objectModel.option_mac_texture_page = value; } }
        }
        
        [Inspectable("option_mac_build_app_store", "Inspector_Tooltip_option_mac_build_app_store", 1158, IsLocalised = false)]
        [Prefs("game.macOS.Packaging.App Store.build_app_store", int.MaxValue, "Build for Mac App Store", "ggs_build_mac_app_store", ePrefType.boolean)]
        public bool option_mac_build_app_store
        {
        	get { return objectModel.option_mac_build_app_store; }
        	set { if (!objectModel.locked) { objectModel.option_mac_build_app_store = value; } }
        }
        
        [Inspectable("option_mac_allow_incoming_network", "Inspector_Tooltip_option_mac_allow_incoming_network", 1169, IsLocalised = false)]
        [Prefs("game.macOS.Packaging.App Store.Permissions.allow_incoming_network", int.MaxValue, "Allow Incoming Network Connections", "ggs_allow_incoming_network_connections", ePrefType.boolean)]
        public bool option_mac_allow_incoming_network
        {
        	get { return objectModel.option_mac_allow_incoming_network; }
        	set { if (!objectModel.locked) { objectModel.option_mac_allow_incoming_network = value; } }
        }
        
        [Inspectable("option_mac_allow_outgoing_network", "Inspector_Tooltip_option_mac_allow_outgoing_network", 1180, IsLocalised = false)]
        [Prefs("game.macOS.Packaging.App Store.Permissions.allow_outgoing_network", int.MaxValue, "Allow Outgoing Network Connections", "ggs_allow_outgoing_network_connections", ePrefType.boolean)]
        public bool option_mac_allow_outgoing_network
        {
        	get { return objectModel.option_mac_allow_outgoing_network; }
        	set { if (!objectModel.locked) { objectModel.option_mac_allow_outgoing_network = value; } }
        }
        
        /// <summary>
        /// The category is a free string as well. The combobox_string list of store categories is
        /// only handed to the Prefs attribute, and nothing here rejects a value outside it.
        /// </summary>
        [Inspectable("option_mac_app_category", "Inspector_Tooltip_option_mac_app_category", 1191, IsLocalised = false)]
        [Prefs("game.macOS.Packaging.App Store.app_category", int.MaxValue, "Mac App Store Category", "ggs_mac_app_category", ePrefType.combobox_string, new object[] { @"Business",
													@"Developer Tools",
													@"Education",
													@"Entertainment",
													@"Finance",
													@"Games",
													@"Games - Action Games",
													@"Games - Adventure Games",
													@"Games - Arcade Games",
													@"Games - Board Games",
													@"Games - Card Games",
													@"Games - Casino Games",
													@"Games - Dice Games",
													@"Games - Educational Games",
													@"Games - Family Games",
													@"Games - Kids Games",
													@"Games - Music Games",
													@"Games - Puzzle Games",
													@"Games - Racing Games",
													@"Games - Role Playing Games",
													@"Games - Simulation Games",
													@"Games - Sports Games",
													@"Games - Strategy Games",
													@"Games - Trivia Games",
													@"Games - Word Games",
													@"Graphics Design",
													@"Healthcare & Fitness",
													@"Lifestyle",
													@"Medical",
													@"Music",
													@"News",
													@"Photography",
													@"Productivity",
													@"Reference",
													@"Social Networking",
													@"Sports",
													@"Travel",
													@"Utilities",
													@"Video",
													@"Weather" } )]
        public string option_mac_app_category
        {
        	get { return objectModel.option_mac_app_category; }
        	set { if (!objectModel.locked) { objectModel.option_mac_app_category = value; } }
        }
        
        /// <summary>
        /// This key sits directly under game.macOS.General, outside the Product Information group
        /// used by the earlier text settings.
        /// </summary>
        [Inspectable("option_mac_enable_steam", "Inspector_Tooltip_option_mac_enable_steam", 1202, IsLocalised = false)]
        [Prefs("game.macOS.General.enable", int.MaxValue, "Enable Steam", "ggs_enable_steam", ePrefType.boolean)]
        public bool option_mac_enable_steam
        {
        	get { return objectModel.option_mac_enable_steam; }
        	set { if (!objectModel.locked) { objectModel.option_mac_enable_steam = value; } }
        }

        [Inspectable("option_mac_disable_sandbox", "Inspector_Tooltip_option_mac_disable_sandbox", 1213, IsLocalised = false)]
        [Prefs("game.macOS.General.disable_sandbox", int.MaxValue, "Disable file sandboxing", "ggs_disable_sandbox", ePrefType.boolean)]
        public bool option_mac_disable_sandbox
        {
        	get { return objectModel.option_mac_disable_sandbox; }
        	set { if (!objectModel.locked) { objectModel.option_mac_disable_sandbox = value; } }
        }

        /// <summary>
        /// The only setting placed under game.macOS.Social.
        /// </summary>
        [Inspectable("option_mac_apple_sign_in", "Inspector_Tooltip_option_mac_apple_sign_in", 1224, IsLocalised = false)]
        [Prefs("game.macOS.Social.apple_sign_in", int.MaxValue, "Enable Apple Sign In", "ggs_enable_apple_sign_in", ePrefType.boolean)]
        public bool option_mac_apple_sign_in
        {
        	get { return objectModel.option_mac_apple_sign_in; }
        	set { if (!objectModel.locked) { objectModel.option_mac_apple_sign_in = value; } }
        }

        [Inspectable("option_mac_min_version", "Inspector_Tooltip_option_mac_min_version", 1232, IsLocalised = false)]
        [Prefs("game.macOS.General.option_mac_min_version", int.MaxValue, "Min Version", "ios_min_version", ePrefType.boolean)]
        public string option_mac_min_version
        {
        	get { return objectModel.option_mac_min_version; }
        	set { if (!objectModel.locked) { objectModel.option_mac_min_version = value; } }
        }
        

        #endregion

        /// <summary>
        /// The model passed here is what objectModel and view later expect to find in m_pObject.
        /// </summary>
        public GMMacOptions_Controller(GMMacOptions_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Hides the base Clone with a typed version. The as-cast returns null rather than throwing
        /// if the base produces some other type.
        /// </summary>
        public new GMMacOptions_Controller Clone()
        {
            return base.Clone() as GMMacOptions_Controller;
        }
    }
}
