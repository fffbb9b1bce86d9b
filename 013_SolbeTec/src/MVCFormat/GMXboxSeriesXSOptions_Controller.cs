/*
 * Exposes one target's build options as typed properties over a separate model object. The
 * controller holds no values of its own: every getter reads straight from the model reached
 * through the inherited m_pObject, and every setter writes there. Setters write only while the
 * model's locked flag is false. When the model is locked, a set is dropped with no exception and
 * no return value, so the only way to tell is to read the property back. Each property also
 * carries two attributes, Inspectable and Prefs, that describe it to other code. Prefs identifies
 * the property by a dotted path string, so renaming the C# property leaves that path unchanged,
 * and the reverse also holds.
 */
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// The class-level _order of 1168 is lower than every property order below it, which starts at
    /// 1197. The first argument is the class name without the _Controller suffix.
    /// </summary>
    [SolbeTec.Inspector.Inspectable( "GMXboxSeriesXSOptions", null, _order: 1168, IsLocalised = false)]
	public class GMXboxSeriesXSOptions_Controller : GMOptionsBase_Controller
	{
        /// <summary>
        /// The `as` cast yields null when m_pObject holds anything other than a
        /// GMXboxSeriesXSOptions_Model. In that case every property in this class throws
        /// NullReferenceException on first use. Build this controller only around the matching
        /// model type, which is the type the constructor's parameter demands.
        /// </summary>
        private GMXboxSeriesXSOptions_Model objectModel { get { return m_pObject as GMXboxSeriesXSOptions_Model; } }
        /// <summary>
        /// Reports the same concrete type that objectModel casts to. If one is changed without the
        /// other, they disagree about which model this controller wraps, and the cast in
        /// objectModel starts returning null.
        /// </summary>
        internal override System.Type ModelType { get { return typeof(GMXboxSeriesXSOptions_Model); } }
        /// <summary>
        /// `new` hides the base member instead of overriding it. Code holding this object through a
        /// GMOptionsBase_Controller reference gets the base view, and only code typed as this class
        /// gets this cast. The cast returns null when the model's view is of another type.
        /// </summary>
        public new GMXboxSeriesXSOptions_View view { get { return m_pObject.view as GMXboxSeriesXSOptions_View; } }
        /// <summary>
        /// Always the base class type, not the runtime type of this object. It does not depend on
        /// the wrapped model.
        /// </summary>
        public System.Type parentType { get { return typeof(GMOptionsBase_Controller); } }
        /// <summary>
        /// Returns this same instance typed as the base class. It is base-typed access to the same
        /// object and the same model, not a separate parent object.
        /// </summary>
        public GMOptionsBase_Controller parent { get { return this; } }
		/// <summary>
		/// Every property follows this shape. Inspectable takes the property name and a tooltip key
		/// made of "Inspector_Tooltip_" plus the name, and its _order values rise by 11 in
		/// declaration order, for example 1197 here and 1208 on the next. To keep the sequence
		/// rising, an inserted property needs an order value between its neighbours'. Prefs takes
		/// the dotted path, the same large integer on every entry, a label, a key string, an
		/// ePrefType and optional extra arguments.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_display_name", "Inspector_Tooltip_option_xboxseriesxs_display_name", _order: 1197, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.display_name", 2147483647, "Display Name", "ggs_displayname", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_display_name
        {
            // Reads ignore the lock, so a locked model can always be read through this controller.
            get { return objectModel.option_xboxseriesxs_display_name; }
            // A locked model drops the assignment without error. For example, with locked true,
            // setting "A" and then reading back still returns the old name. Null or empty strings
            // are stored as given, because nothing here checks them.
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_display_name = value; } }
        }
		/// <summary>
		/// The Prefs path differs from display_name's only in its final segment. Keep the segments
		/// before it identical so that these entries stay under the same dotted prefix.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_description", "Inspector_Tooltip_option_xboxseriesxs_description", _order: 1208, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.description", 2147483647, "Description", "ggs_description", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_description
        {
            get { return objectModel.option_xboxseriesxs_description; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_description = value; } }
        }
		/// <summary>
		/// The third and fourth Prefs arguments are a plain label and a key string. Renaming the
		/// label does not change the path, which remains the identifier.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_publisher", "Inspector_Tooltip_option_xboxseriesxs_publisher", _order: 1219, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.publisher", 2147483647, "Publisher", "ggs_publisher", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_publisher
        {
            get { return objectModel.option_xboxseriesxs_publisher; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_publisher = value; } }
        }
		/// <summary>
		/// The path's last segment, the property name and the key all share the text
		/// publisher_display_name, which makes this entry easy to find by any of them.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_publisher_display_name", "Inspector_Tooltip_option_xboxseriesxs_publisher_display_name", _order: 1230, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.publisher_display_name", 2147483647, "Publisher Display Name", "ggs_publisher_display_name", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_publisher_display_name
        {
            get { return objectModel.option_xboxseriesxs_publisher_display_name; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_publisher_display_name = value; } }
        }
		/// <summary>
		/// The only BuildVersion property and the only entry using ePrefType.children, with a
		/// trailing 4 handed to the attribute. The text entries around it pass nothing after their
		/// pref type.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_version", "Inspector_Tooltip_option_xboxseriesxs_version", _order: 1241, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.version", 2147483647, "Version", "ggs_version", SolbeTec.Core.Utils.Preferences.ePrefType.children , 4)]
        public SolbeTec.Core.Utils.BuildVersion option_xboxseriesxs_version
        {
            get { return objectModel.option_xboxseriesxs_version; }
            // The setter assigns whatever the caller supplies. Any checks on a version's parts are
            // up to BuildVersion or to whoever reads the model.
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_version = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_product_id", "Inspector_Tooltip_option_xboxseriesxs_product_id", _order: 1252, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.product_id", 2147483647, "Product Id", "ggs_product_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_product_id
        {
            get { return objectModel.option_xboxseriesxs_product_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_product_id = value; } }
        }
		/// <summary>
		/// The path, the property name and the key all end in title_id. Code that builds a key or
		/// path from the property name works for this entry but not for every entry in this class.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_title_id", "Inspector_Tooltip_option_xboxseriesxs_title_id", _order: 1263, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.title_id", 2147483647, "Title Id", "ggs_title_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_title_id
        {
            get { return objectModel.option_xboxseriesxs_title_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_title_id = value; } }
        }
		/// <summary>
		/// The key ends in service_configuration_id while the path and property end in
		/// service_config_id. Anything matching this entry must use the exact strings, not a name
		/// derived from another.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_service_config_id", "Inspector_Tooltip_option_xboxseriesxs_service_config_id", _order: 1274, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.service_config_id", 2147483647, "Service Configuration Id", "ggs_service_configuration_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_service_config_id
        {
            get { return objectModel.option_xboxseriesxs_service_config_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_service_config_id = value; } }
        }
		/// <summary>
		/// The label reads "Package Name" and the key ends in package_name, yet the path and
		/// property say program_id. Search by path or property name, not by the label text.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_program_id", "Inspector_Tooltip_option_xboxseriesxs_program_id", _order: 1285, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.program_id", 2147483647, "Package Name", "ggs_xboxseriesxs_package_name", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_program_id
        {
            get { return objectModel.option_xboxseriesxs_program_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_program_id = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_store_id", "Inspector_Tooltip_option_xboxseriesxs_store_id", _order: 1296, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.store_id", 2147483647, "Store ID", "ggs_xboxseriesxs_store_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_store_id
        {
            get { return objectModel.option_xboxseriesxs_store_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_store_id = value; } }
        }
		/// <summary>
		/// The label spells this "MSA App ID" while the identifiers use msaappid in lower case. The
		/// path string is matched as written, so its case matters.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_msaappid", "Inspector_Tooltip_option_xboxseriesxs_msaappid", _order: 1307, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.msaappid", 2147483647, "MSA App ID", "ggs_xboxseriesxs_msaappid", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_msaappid
        {
            get { return objectModel.option_xboxseriesxs_msaappid; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_msaappid = value; } }
        }
		/// <summary>
		/// "(Development only)" appears only in the label text. Nothing in this controller
		/// restricts reading or writing this value, or ekbid below, by build type.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_content_id", "Inspector_Tooltip_option_xboxseriesxs_content_id", _order: 1318, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.content_id", 2147483647, "Content ID (Development only)", "ggs_xboxseriesxs_content_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_content_id
        {
            get { return objectModel.option_xboxseriesxs_content_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_content_id = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_ekbid", "Inspector_Tooltip_option_xboxseriesxs_ekbid", _order: 1329, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.ekbid", 2147483647, "EKBID (Development only)", "ggs_xboxseriesxs_ekbid", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_ekbid
        {
            get { return objectModel.option_xboxseriesxs_ekbid; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_ekbid = value; } }
        }
		/// <summary>
		/// A product-information text entry like those above. Its key omits the xboxseriesxs
		/// segment that store_id and msaappid include.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_playfab_party_id", "Inspector_Tooltip_option_xboxseriesxs_playfab_party_id", _order: 1340, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Product Information.playfab_party_id", 2147483647, "PlayFab Party Id", "ggs_playfab_party_id", SolbeTec.Core.Utils.Preferences.ePrefType.text_string )]
        public string option_xboxseriesxs_playfab_party_id
        {
            get { return objectModel.option_xboxseriesxs_playfab_party_id; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_playfab_party_id = value; } }
        }
		/// <summary>
		/// The path stops at General.simplified_user_model with no Product Information segment, so
		/// this boolean sits one level higher than the text entries above it.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_simplified_user_model", "Inspector_Tooltip_option_xboxseriesxs_simplified_user_model", _order: 1351, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.simplified_user_model", 2147483647, "Simplified User Model", "ggs_simplified_user_model", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_simplified_user_model
        {
            get { return objectModel.option_xboxseriesxs_simplified_user_model; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_simplified_user_model = value; } }
        }
		/// <summary>
		/// The first of the Requirements entries. Like every bool here, a set on a locked model
		/// leaves the stored flag unchanged.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_require_xbox_live", "Inspector_Tooltip_option_xboxseriesxs_require_xbox_live", _order: 1362, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Requirements.require_xbox_live", 2147483647, "Require Xbox Live", "ggs_require_xbox_live", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_require_xbox_live
        {
            get { return objectModel.option_xboxseriesxs_require_xbox_live; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_require_xbox_live = value; } }
        }
		/// <summary>
		/// The path ends in require_gamechat, without the underscore that the property name has.
		/// Renaming the property to match would not change the path, and editing the path would
		/// move the stored entry.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_require_game_chat", "Inspector_Tooltip_option_xboxseriesxs_require_game_chat", _order: 1373, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Requirements.require_gamechat", 2147483647, "Require Game Chat", "ggs_require_game_chat", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_require_game_chat
        {
            get { return objectModel.option_xboxseriesxs_require_game_chat; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_require_game_chat = value; } }
        }
		/// <summary>
		/// The only entry using ePrefType.text_int. The path again ends in gamechat_slots rather
		/// than game_chat_slots.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_game_chat_slots", "Inspector_Tooltip_option_xboxseriesxs_game_chat_slots", _order: 1384, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Requirements.gamechat_slots", 2147483647, "Max GameChat Slots", "ggs_game_chat_slots", SolbeTec.Core.Utils.Preferences.ePrefType.text_int )]
        public int option_xboxseriesxs_game_chat_slots
        {
            get { return objectModel.option_xboxseriesxs_game_chat_slots; }
            // Any int passes straight to the model, including zero, negative values or values
            // above whatever count the model later assumes. No range check exists at this layer.
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_game_chat_slots = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_require_audio_recording", "Inspector_Tooltip_option_xboxseriesxs_require_audio_recording", _order: 1395, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Requirements.require_audio_recording", 2147483647, "Require Audio Recording", "ggs_require_audio_recording", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_require_audio_recording
        {
            get { return objectModel.option_xboxseriesxs_require_audio_recording; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_require_audio_recording = value; } }
        }
		/// <summary>
		/// The label is an empty string. The extra arguments hold two option keys followed by a
		/// string prefixed "tooltip:", so they do not form a uniform list of options. The key and
		/// option keys begin ggs_xboxone_ rather than ggs_xboxseriesxs_.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_stats_system", "Inspector_Tooltip_option_xboxseriesxs_stats_system", _order: 1406, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Config Files.stats_system", 2147483647, "", "ggs_xboxone_stats_system", SolbeTec.Core.Utils.Preferences.ePrefType.radio_group , "ggs_xboxone_stats_2017", "ggs_xboxone_stats_2013", "tooltip:ggs_xboxone_stats_system_tooltip")]
        public int option_xboxseriesxs_stats_system
        {
            get { return objectModel.option_xboxseriesxs_stats_system; }
            // The setter stores any int. Nothing here limits it to the number of option keys
            // listed in the attribute.
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_stats_system = value; } }
        }
		/// <summary>
		/// Uses ePrefType.xbox_service_config with three extras: a default file name, a key and a
		/// "*.man" pattern. The network manifest below has the same shape but a different pref
		/// type.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_service_config_manifest", "Inspector_Tooltip_option_xboxseriesxs_service_config_manifest", _order: 1417, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Config Files.service_config_manifest", 2147483647, "Service Config Manifest", "ggs_service_config_manifest", SolbeTec.Core.Utils.Preferences.ePrefType.xbox_service_config , "service_config.man", "ggs_service_config_manifest", "*.man")]
        public string option_xboxseriesxs_service_config_manifest
        {
            get { return objectModel.option_xboxseriesxs_service_config_manifest; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_service_config_manifest = value; } }
        }
		/// <summary>
		/// Identical argument layout to the service manifest except for ePrefType.text_file_copy.
		/// Swapping the two pref types would change how each entry is declared without touching the
		/// property.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_network_config_manifest", "Inspector_Tooltip_option_xboxseriesxs_network_config_manifest", _order: 1428, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.General.Config Files.network_config_manifest", 2147483647, "Network Config Manifest", "ggs_network_config_manifest", SolbeTec.Core.Utils.Preferences.ePrefType.text_file_copy , "network_config.man", "ggs_network_config_manifest", "*.man")]
        public string option_xboxseriesxs_network_config_manifest
        {
            get { return objectModel.option_xboxseriesxs_network_config_manifest; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_network_config_manifest = value; } }
        }
		/// <summary>
		/// An image_path entry taking two integers and a default file name. Unlike the logo entries
		/// below, it passes no further arguments after the file name.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_splash_screen", "Inspector_Tooltip_option_xboxseriesxs_splash_screen", _order: 1439, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Splash Screen.splash_screen", 2147483647, "Splash Screen", "ggs_splash_screen", SolbeTec.Core.Utils.Preferences.ePrefType.image_path , 1920, 1080, "SplashScreen.png")]
        public string option_xboxseriesxs_splash_screen
        {
            get { return objectModel.option_xboxseriesxs_splash_screen; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_splash_screen = value; } }
        }
		/// <summary>
		/// Colour values travel through unchanged. Whether callers get a shared instance or a copy
		/// depends on how SolbeTec.Core.Utils.Colour is defined.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_splash_screen_colour", "Inspector_Tooltip_option_xboxseriesxs_splash_screen_colour", _order: 1450, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Splash Screen.splash_screen_colour", 2147483647, "Splash Screen Colour", "ggs_splash_background_colour", SolbeTec.Core.Utils.Preferences.ePrefType.colour )]
        public SolbeTec.Core.Utils.Colour option_xboxseriesxs_splash_screen_colour
        {
            get { return objectModel.option_xboxseriesxs_splash_screen_colour; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_splash_screen_colour = value; } }
        }
		/// <summary>
		/// In an ordinary C# string "\\" is one backslash, so the default given here is
		/// logos\StoreLogo.png. The trailing "", false and "icon" arguments are repeated on every
		/// logo entry.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_logo_store", "Inspector_Tooltip_option_xboxseriesxs_logo_store", _order: 1461, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.store", 2147483647, "Store Logo", "ggs_store_logo", SolbeTec.Core.Utils.Preferences.ePrefType.image_path , 100, 100, "logos\\StoreLogo.png", "", false, "icon")]
        public string option_xboxseriesxs_logo_store
        {
            get { return objectModel.option_xboxseriesxs_logo_store; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_logo_store = value; } }
        }
		/// <summary>
		/// Same argument pattern as the store logo, with its own two integers and default file
		/// name. Only those three values and the identifiers differ between the four logo entries.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_logo_small", "Inspector_Tooltip_option_xboxseriesxs_logo_small", _order: 1472, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.small", 2147483647, "Small Logo", "ggs_small_logo", SolbeTec.Core.Utils.Preferences.ePrefType.image_path , 44, 44, "logos\\SmallLogo.png", "", false, "icon")]
        public string option_xboxseriesxs_logo_small
        {
            get { return objectModel.option_xboxseriesxs_logo_small; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_logo_small = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_logo_medium", "Inspector_Tooltip_option_xboxseriesxs_logo_medium", _order: 1483, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.medium", 2147483647, "Medium Logo", "ggs_medium_logo", SolbeTec.Core.Utils.Preferences.ePrefType.image_path , 150, 150, "logos\\Logo.png", "", false, "icon")]
        public string option_xboxseriesxs_logo_medium
        {
            get { return objectModel.option_xboxseriesxs_logo_medium; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_logo_medium = value; } }
        }
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_logo_large", "Inspector_Tooltip_option_xboxseriesxs_logo_large", _order: 1494, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.large", 2147483647, "Large Logo", "ggs_large_logo", SolbeTec.Core.Utils.Preferences.ePrefType.image_path , 480, 480, "logos\\LargeLogo.png", "", false, "icon")]
        public string option_xboxseriesxs_logo_large
        {
            get { return objectModel.option_xboxseriesxs_logo_large; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_logo_large = value; } }
        }
		/// <summary>
		/// A colour entry sharing the Images.Logos path prefix with the four logo images above.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_logo_background_colour", "Inspector_Tooltip_option_xboxseriesxs_logo_background_colour", _order: 1505, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.logo_background_colour", 2147483647, "Logo Background Colour", "ggs_logo_background_colour", SolbeTec.Core.Utils.Preferences.ePrefType.colour )]
        public SolbeTec.Core.Utils.Colour option_xboxseriesxs_logo_background_colour
        {
            get { return objectModel.option_xboxseriesxs_logo_background_colour; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_logo_background_colour = value; } }
        }
		/// <summary>
		/// A radio_group entry with two option keys, stored as an int. The attribute's key string
		/// describes a colour, but the property type is int, not Colour.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_foreground_text", "Inspector_Tooltip_option_xboxseriesxs_foreground_text", _order: 1516, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Images.Logos.foreground_text", 2147483647, "Foreground Text Colour", "ggs_logo_foreground_colour", SolbeTec.Core.Utils.Preferences.ePrefType.radio_group , "ggs_light", "ggs_dark")]
        public int option_xboxseriesxs_foreground_text
        {
            get { return objectModel.option_xboxseriesxs_foreground_text; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_foreground_text = value; } }
        }
		/// <summary>
		/// A plain boolean under the Graphics.Options prefix, which it shares with the scaling,
		/// texture page and 4k entries that follow.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_interpolate_pixels", "Inspector_Tooltip_option_xboxseriesxs_interpolate_pixels", _order: 1527, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Graphics.Options.interpolate_pixels", 2147483647, "Interpolate colour between pixels", "ggs_interpolate_pixels", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_interpolate_pixels
        {
            get { return objectModel.option_xboxseriesxs_interpolate_pixels; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_interpolate_pixels = value; } }
        }
		/// <summary>
		/// Another two-key radio_group stored as an int. As with stats_system, any int can be
		/// written, not only the two listed choices.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_scale", "Inspector_Tooltip_option_xboxseriesxs_scale", _order: 1538, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Graphics.Options.scale", 2147483647, "Scaling", "ggs_scaling", SolbeTec.Core.Utils.Preferences.ePrefType.radio_group , "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
        public int option_xboxseriesxs_scale
        {
            get { return objectModel.option_xboxseriesxs_scale; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_scale = value; } }
        }
		/// <summary>
		/// The first extra argument, "xboxone", precedes the list of sizes. The property holds a
		/// string rather than an index, so a value that is not one of the listed sizes is stored
		/// unchecked.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_texture_page", "Inspector_Tooltip_option_xboxseriesxs_texture_page", _order: 1549, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Graphics.Options.texture_page", 2147483647, "Texture Page Size", "ggs_texturepage_size", SolbeTec.Core.Utils.Preferences.ePrefType.texture_page_gadget , "xboxone", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384")]
        public string option_xboxseriesxs_texture_page
        {
            get { return objectModel.option_xboxseriesxs_texture_page; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_texture_page = value; } }
        }
		/// <summary>
		/// The key starts ggs_xboxone_, the same prefix stats_system uses, even though the path and
		/// property use xboxseriesxs. These are independent strings.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_support_4k_one_x", "Inspector_Tooltip_option_xboxseriesxs_support_4k_one_x", _order: 1560, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Graphics.Options.support_4k_one_x", 2147483647, "Support 4k on Xbox One X", "ggs_xboxone_support_4k_one_x", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_support_4k_one_x
        {
            get { return objectModel.option_xboxseriesxs_support_4k_one_x; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_support_4k_one_x = value; } }
        }
		/// <summary>
		/// The pair to the entry above, differing only in the final s instead of x in the path,
		/// property and key.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_support_4k_one_s", "Inspector_Tooltip_option_xboxseriesxs_support_4k_one_s", _order: 1571, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Graphics.Options.support_4k_one_s", 2147483647, "Support 4k on Xbox One S", "ggs_xboxone_support_4k_one_s", SolbeTec.Core.Utils.Preferences.ePrefType.boolean )]
        public bool option_xboxseriesxs_support_4k_one_s
        {
            get { return objectModel.option_xboxseriesxs_support_4k_one_s; }
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_support_4k_one_s = value; } }
        }
		/// <summary>
		/// The path "Languages.xml" is shorter than the others and has no group segment. The value
		/// is a multi-line string that nothing here parses or checks as XML.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_xboxseriesxs_languages", "Inspector_Tooltip_option_xboxseriesxs_languages", _order: 1582, IsLocalised = false)]
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Xbox Series XS.Languages.xml", 2147483647, "Languages XML", "ggs_languages_xml", SolbeTec.Core.Utils.Preferences.ePrefType.text_multiline )]
        public string option_xboxseriesxs_languages
        {
            get { return objectModel.option_xboxseriesxs_languages; }
            // Multi-line text is stored exactly as given, whitespace and line endings included,
            // and only while the model is unlocked.
            set { if(!objectModel.locked) { objectModel.option_xboxseriesxs_languages = value; } }
        }

        /// <summary>
        /// Hands the model to the base constructor and adds no state. The parameter type is what
        /// lets objectModel and view find the expected types later.
        /// </summary>
        public GMXboxSeriesXSOptions_Controller( GMXboxSeriesXSOptions_Model _model) : base( _model ) { }

        /// <summary>
        /// `new` hides the base Clone rather than overriding it. A call made through a
        /// GMOptionsBase_Controller reference runs the base version and returns the base type, and
        /// only calls on this class get the typed result.
        /// </summary>
        public new GMXboxSeriesXSOptions_Controller Clone() 
        {
            // The explicit cast throws InvalidCastException if base.Clone returns anything other
            // than this class. Any change to how the base creates its copy must keep producing
            // this exact type.
            return (GMXboxSeriesXSOptions_Controller)base.Clone();
        }
    }
}
