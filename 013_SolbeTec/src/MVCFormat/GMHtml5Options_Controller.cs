/*
 * Exposes the HTML5 options model as editable properties for the inspector and preferences layers.
 * Each getter reads the model member of the same name, and each setter writes it only while the
 * model's locked flag is false. The Inspectable attribute on each property gives a name key, a
 * tooltip key and an _order value. The Prefs attribute gives a dotted preference path, a label, a
 * string key and an ePrefType kind. Reads and writes go straight to the model in m_pObject with no
 * validation, so any view reading that same model sees a change at once.
 */
namespace SolbeTec.MVCFormat;
using System;

using SolbeTec.Inspector;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;

/// <summary>
/// The class itself uses _order 973. Its properties use values from 1002 to 1299 that rise by 11 in
/// declaration order: browser_title 1002, version 1013, foldername 1024, and so on up to
/// google_tracking_id 1299.
/// </summary>
[Inspectable("GMHtml5Options", _order: 973, IsLocalised = false)]
public class GMHtml5Options_Controller : GMOptionsBase_Controller {

    /// <summary>
    /// The as-cast gives null for a model of the wrong type, so each getter and each locked check
    /// below would then throw a NullReferenceException.
    /// </summary>
    private GMHtml5Options_Model objectModel => m_pObject as GMHtml5Options_Model;
    internal override Type ModelType => typeof(GMHtml5Options_Model);

    /// <summary>
    /// new hides the base view property behind a narrower type. The as-cast returns null, without
    /// throwing, when m_pObject.view is not a GMHtml5Options_View.
    /// </summary>
    public new GMHtml5Options_View view => m_pObject.view as GMHtml5Options_View;
    /// <summary>
    /// parent returns this same instance typed as the base controller, and parentType names that
    /// base type; neither makes a new object.
    /// </summary>
    public Type parentType => typeof(GMOptionsBase_Controller);
    public GMOptionsBase_Controller parent => this;


    /// <summary>
    /// Every Prefs entry in this class passes sort_index 2147483647, which is int.MaxValue, so that
    /// argument does not tell one entry from another.
    /// </summary>
    [Inspectable("option_html5_browser_title", "Inspector_Tooltip_option_html5_browser_title", _order: 1002, IsLocalised = false)]
    [Prefs("game.HTML5.General.browser_title", sort_index: 2147483647,  "Title for Browser", "ggs_html5_browser_title", ePrefType.text_string)]
    public string option_html5_browser_title {
        get => objectModel.option_html5_browser_title;
        // While the model is locked the assignment is silently skipped: no exception is thrown and
        // nothing is returned, so a caller can only find out by reading the value back. Every
        // setter below uses the same guard.
        set { if (!objectModel.locked) { objectModel.option_html5_browser_title = value; } }
    }

    [Inspectable("option_html5_version", "Inspector_Tooltip_option_html5_version", _order: 1013, IsLocalised = false)]
    [Prefs("game.HTML5.General.version", sort_index: 2147483647,  "Version", "ggs_version", ePrefType.children)]
    public BuildVersion option_html5_version {
        get => objectModel.option_html5_version;
        // Replaces the whole BuildVersion in a single assignment; it is not merged with the
        // earlier value. The matching prefs kind is children rather than a single-value kind.
        set { if (!objectModel.locked) { objectModel.option_html5_version = value; } }
    }

    [Inspectable("option_html5_foldername", "Inspector_Tooltip_option_html5_foldername", _order: 1024, IsLocalised = false)]
    [Prefs("game.HTML5.General.folder_name", sort_index: 2147483647,  "Name of Folder", "ggs_foldername", ePrefType.text_string)]
    public string option_html5_foldername {
        get => objectModel.option_html5_foldername;
        set { if (!objectModel.locked) { objectModel.option_html5_foldername = value; } }
    }

    [Inspectable("option_html5_outputname", "Inspector_Tooltip_option_html5_outputname", _order: 1035, IsLocalised = false)]
    [Prefs("game.HTML5.General.output_name", sort_index: 2147483647,  "Output Name", "ggs_outputname", ePrefType.text_string)]
    public string option_html5_outputname {
        get => objectModel.option_html5_outputname;
        set { if (!objectModel.locked) { objectModel.option_html5_outputname = value; } }
    }

    /// <summary>
    /// This entry and the icon entry are the only image_path prefs here. Both pass -1, -1 and a
    /// default file name, and the icon entry adds further arguments after that.
    /// </summary>
    [Inspectable("option_html5_splash_png", "Inspector_Tooltip_option_html5_splash_png", _order: 1046, IsLocalised = false)]
    [Prefs("game.HTML5.Images.splash", sort_index: 2147483647,  "Splash Screen", "ggs_splash_screen", ePrefType.image_path, -1, -1, "splash.png")]
    public string option_html5_splash_png {
        get => objectModel.option_html5_splash_png;
        set { if (!objectModel.locked) { objectModel.option_html5_splash_png = value; } }
    }


    /// <summary>
    /// Stored apart from the splash path, so a path can be set while this flag is false, and the
    /// other way round; nothing here links the two.
    /// </summary>
    [Inspectable("option_html5_usesplash", "Inspector_Tooltip_option_html5_usesplash", _order: 1057, IsLocalised = false)]
    [Prefs("game.HTML5.Images.use_splash", sort_index: 2147483647,  "Use Splash Screen", "ggs_use_splash_screen", ePrefType.boolean)]
    public bool option_html5_usesplash {
        get => objectModel.option_html5_usesplash;
        set { if (!objectModel.locked) { objectModel.option_html5_usesplash = value; } }
    }

    [Inspectable("option_html5_outputdebugtoconsole", "Inspector_Tooltip_option_html5_outputdebugtoconsole", _order: 1068, IsLocalised = false)]
    [Prefs("game.HTML5.General.Options.output_debug_to_console", sort_index: 2147483647, "Output Debug to Console", "ggs_output_debug_to_console", ePrefType.boolean)]
    public bool option_html5_outputdebugtoconsole {
        get => objectModel.option_html5_outputdebugtoconsole;
        set { if (!objectModel.locked) { objectModel.option_html5_outputdebugtoconsole = value; } }
    }

    [Inspectable("option_html5_display_cursor", "Inspector_Tooltip_option_html5_display_cursor", _order: 1079, IsLocalised = false)]
    [Prefs("game.HTML5.General.Options.display_cursor", sort_index: 2147483647,  "Display Cursor", "ggs_display_cursor", ePrefType.boolean)]
    public bool option_html5_display_cursor {
        get => objectModel.option_html5_display_cursor;
        set { if (!objectModel.locked) { objectModel.option_html5_display_cursor = value; } }
    }

    /// <summary>
    /// The preference path ends in outside_server_error rather than the property name, so a search
    /// on the property name will not find it. The label uses escaped quotes so that it shows
    /// quotation marks.
    /// </summary>
    [Inspectable("option_html5_localrunalert", "Inspector_Tooltip_option_html5_localrunalert", _order: 1090, IsLocalised = false)]
    [Prefs("game.HTML5.General.Options.outside_server_error", sort_index: 2147483647,  "Display \"Running outside server\" alert", "ggs_display_outside_server_alert", ePrefType.boolean)]
    public bool option_html5_localrunalert {
        get => objectModel.option_html5_localrunalert;
        set { if (!objectModel.locked) { objectModel.option_html5_localrunalert = value; } }
    }

    /// <summary>
    /// The html5index kind is used only by this entry. The value is stored as a plain string, with
    /// no check that the named file exists.
    /// </summary>
    [Inspectable("option_html5_index", "Inspector_Tooltip_option_html5_index", _order: 1101, IsLocalised = false)]
    [Prefs("game.HTML5.General.Advanced.index", sort_index: 2147483647,  "Included File as index.html", "ggs_included_file_as_index.html", ePrefType.html5index)]
    public string option_html5_index {
        get => objectModel.option_html5_index;
        set { if (!objectModel.locked) { objectModel.option_html5_index = value; } }
    }

    /// <summary>
    /// The html5loading kind is used only here. As with the index entry, the string goes to the
    /// model unchecked.
    /// </summary>
    [Inspectable("option_html5_loadingbar", "Inspector_Tooltip_option_html5_loadingbar", _order: 1112, IsLocalised = false)]
    [Prefs("game.HTML5.General.Advanced.loading_bar", sort_index: 2147483647,  "Loading Bar Extension", "ggs_loading_bar_extension", ePrefType.html5loading)]
    public string option_html5_loadingbar {
        get => objectModel.option_html5_loadingbar;
        set { if (!objectModel.locked) { objectModel.option_html5_loadingbar = value; } }
    }

    /// <summary>
    /// This is the only text_multiline pref in the class, and the string is stored exactly as
    /// given, line breaks included.
    /// </summary>
    [Inspectable("option_html5_jsprepend", "Inspector_Tooltip_option_html5_jsprepend", _order: 1123, IsLocalised = false)]
    [Prefs("game.HTML5.General.Advanced.prepend_js", sort_index: 2147483647,  "Prepend output .js with", "ggs_prepend_js", ePrefType.text_multiline)]
    public string option_html5_jsprepend {
        get => objectModel.option_html5_jsprepend;
        set { if (!objectModel.locked) { objectModel.option_html5_jsprepend = value; } }
    }


    [Inspectable("option_html5_icon", "Inspector_Tooltip_option_html5_icon", _order: 1134, IsLocalised = false)] 
    [Prefs("game.HTML5.Images.icon", sort_index: 2147483647,  "Icon", "ggs_icon", ePrefType.image_path, -1, -1, "fav.ico", "ico", false, "icon")]
    public string option_html5_icon {
        get => objectModel.option_html5_icon;
        set { if (!objectModel.locked) { objectModel.option_html5_icon = value; } }
    }

    /* Global Graphics Options */
    [Inspectable("option_html5_allow_fullscreen", "Inspector_Tooltip_option_html5_allow_fullscreen", _order: 1145, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.allow_fullscreen", sort_index: 2147483647,  "Allow Fullscreen", "ggs_allow_fullscreen", ePrefType.boolean)]
    public bool option_html5_allow_fullscreen {
        get => objectModel.option_html5_allow_fullscreen;
        set { if (!objectModel.locked) { objectModel.option_html5_allow_fullscreen = value; } }
    }

    [Inspectable("option_html5_interpolate_pixels", "Inspector_Tooltip_option_html5_interpolate_pixels", _order: 1156, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.interpolate_pixels", sort_index: 2147483647,  "Interpolate colour between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
    public bool option_html5_interpolate_pixels {
        get => objectModel.option_html5_interpolate_pixels;
        set { if (!objectModel.locked) { objectModel.option_html5_interpolate_pixels = value; } }
    }

    [Inspectable("option_html5_centregame", "Inspector_Tooltip_option_html5_centregame", _order: 1167, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.centre_game", sort_index: 2147483647,  "Centre game in browser window", "ggs_centre_game_in_browser", ePrefType.boolean)]
    public bool option_html5_centregame {
        get => objectModel.option_html5_centregame;
        set { if (!objectModel.locked) { objectModel.option_html5_centregame = value; } }
    }

    [Inspectable("option_html5_usebuiltinparticles", "Inspector_Tooltip_option_html5_usebuiltinparticles", _order: 1178, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.use_builtin_particles", sort_index: 2147483647,  "Use Built-in Particles", "ggs_use_builtin_particles", ePrefType.boolean)]
    public bool option_html5_usebuiltinparticles {
        get => objectModel.option_html5_usebuiltinparticles;
        set { if (!objectModel.locked) { objectModel.option_html5_usebuiltinparticles = value; } }
    }

    [Inspectable("option_html5_usebuiltinfont", "Inspector_Tooltip_option_html5_usebuiltinfont", _order: 1189, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.use_builtin_font", sort_index: 2147483647,  "Use Built-in Font", "ggs_use_builtin_font", ePrefType.boolean)]
    public bool option_html5_usebuiltinfont {
        get => objectModel.option_html5_usebuiltinfont;
        set { if (!objectModel.locked) { objectModel.option_html5_usebuiltinfont = value; } }
    }

    /// <summary>
    /// The prefs entry lists three option keys, for disabled, required and autodetect, but the
    /// setter takes any int and passes it to the model unchanged.
    /// </summary>
    [Inspectable("option_html5_webgl", "Inspector_Tooltip_option_html5_webgl", _order: 1200, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.webgl", sort_index: 2147483647,  "WebGL", "ggs_webgl", ePrefType.radio_group, "ggs_webgl_disabled", "ggs_webgl_required", "ggs_webgl_autodetect")]
    public int option_html5_webgl {
        get => objectModel.option_html5_webgl;
        set { if (!objectModel.locked) { objectModel.option_html5_webgl = value; } }
    }

    /// <summary>
    /// Two option keys are listed, keep-aspect-ratio and full scale, and the int is stored without
    /// any range check, as with webgl.
    /// </summary>
    [Inspectable("option_html5_scale", "Inspector_Tooltip_option_html5_scale", _order: 1211, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.scale", sort_index: 2147483647,  "Scaling", "ggs_scaling", ePrefType.radio_group, "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
    public int option_html5_scale {
        get => objectModel.option_html5_scale;
        set { if (!objectModel.locked) { objectModel.option_html5_scale = value; } }
    }

    /// <summary>
    /// The value is a size string, not a number. After an html5 argument the attribute lists six
    /// sizes, each side doubling: 256, 512, 1024, 2048, 4096 and 8192. The setter does not limit
    /// the string to that list.
    /// </summary>
    [Inspectable("option_html5_texture_page", "Inspector_Tooltip_option_html5_texture_page", _order: 1222, IsLocalised = false)] 
    [Prefs("game.HTML5.Graphics.Options.texture_page", sort_index: 2147483647,  "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, "html5", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192")]
    public string option_html5_texture_page {
        get => objectModel.option_html5_texture_page;
        set { if (!objectModel.locked) { objectModel.option_html5_texture_page = value; } }
    }

    /// <summary>
    /// This uses the extension_checkbox kind, which takes extra string arguments after the label
    /// keys, but on the model the property is only a bool.
    /// </summary>
    [Inspectable("option_html5_use_facebook", "Inspector_Tooltip_option_html5_use_facebook", _order: 1233, IsLocalised = false)] 
    [Prefs("game.HTML5.Social.Facebook.use_facebook", sort_index: 2147483647,  "Use Facebook", "ggs_use_facebook", 
        ePrefType.extension_checkbox, "ggs_use_facebook_extension", "com.zenlarel.facebookextension2", "com.zenlarel.facebookextension2", 
        "https://assetstag.vendor.example/assets/259/facebook-as-extension", "https://marketplace.vendor.example/redirect/studio_fba")
    ]
    public bool option_html5_use_facebook {
        get => objectModel.option_html5_use_facebook;
        set { if (!objectModel.locked) { objectModel.option_html5_use_facebook = value; } }
    }

    /// <summary>
    /// The id and the display name below are kept whether or not the flag above is on; nothing here
    /// clears them when it is switched off.
    /// </summary>
    [Inspectable("option_html5_facebook_id", "Inspector_Tooltip_option_html5_facebook_id", _order: 1244, IsLocalised = false)] 
    [Prefs("game.HTML5.Social.Facebook.facebook_id", sort_index: 2147483647,  "Facebook App Id", "ggs_facebook_id", ePrefType.text_string)]
    public string option_html5_facebook_id {
        get => objectModel.option_html5_facebook_id;
        set { if (!objectModel.locked) { objectModel.option_html5_facebook_id = value; } }
    }

    [Inspectable("option_html5_facebook_app_display_name", "Inspector_Tooltip_option_html5_facebook_app_display_name", _order: 1255, IsLocalised = false)] 
    [Prefs("game.HTML5.Social.Facebook.facebook_app_display_name", sort_index: 2147483647,  "Facebook Display Name", "ggs_facebook_app_name", ePrefType.text_string)]
    public string option_html5_facebook_app_display_name {
        get => objectModel.option_html5_facebook_app_display_name;
        set { if (!objectModel.locked) { objectModel.option_html5_facebook_app_display_name = value; } }
    }

    /// <summary>
    /// The enable flag and the id that follows are independent fields. Turning the flag on does not
    /// require an id to be set.
    /// </summary>
    [Inspectable("option_html5_flurry_enable", "Inspector_Tooltip_option_html5_flurry_enable", _order: 1266, IsLocalised = false)] 
    [Prefs("game.HTML5.Analytics.Flurry.enable", sort_index: 2147483647,  "Enable Flurry Analytics", "ggs_enable_flurry", ePrefType.boolean)]
    public bool option_html5_flurry_enable {
        get => objectModel.option_html5_flurry_enable;
        set { if (!objectModel.locked) { objectModel.option_html5_flurry_enable = value; } }
    }

    [Inspectable("option_html5_flurry_id", "Inspector_Tooltip_option_html5_flurry_id", _order: 1277, IsLocalised = false)] 
    [Prefs("game.HTML5.Analytics.Flurry.id", sort_index: 2147483647,  "Flurry Id", "ggs_flurry_id", ePrefType.text_string)]
    public string option_html5_flurry_id {
        get => objectModel.option_html5_flurry_id;
        set { if (!objectModel.locked) { objectModel.option_html5_flurry_id = value; } }
    }

    /// <summary>
    /// Same pairing as the entry above: an enable flag here and a tracking id below, each written
    /// on its own under the lock guard.
    /// </summary>
    [Inspectable("option_html5_google_analytics_enable", "Inspector_Tooltip_option_html5_google_analytics_enable", _order: 1288, IsLocalised = false)] 
    [Prefs("game.HTML5.Analytics.Google.enable", sort_index: 2147483647,  "Enable Google Analytics", "ggs_enable_google_analytics", ePrefType.boolean)]
    public bool option_html5_google_analytics_enable {
        get => objectModel.option_html5_google_analytics_enable;
        set { if (!objectModel.locked) { objectModel.option_html5_google_analytics_enable = value; } }
    }

    [Inspectable("option_html5_google_tracking_id", "Inspector_Tooltip_option_html5_google_tracking_id", _order: 1299, IsLocalised = false)] 
    [Prefs("game.HTML5.Analytics.Google.id", sort_index: 2147483647,  "Google Analytics Id", "ggs_google_analytics_id", ePrefType.text_string)]
    public string option_html5_google_tracking_id {
        get => objectModel.option_html5_google_tracking_id;
        set { if (!objectModel.locked) { objectModel.option_html5_google_tracking_id = value; } }
    }

    /// <summary>
    /// Passes the model to the base constructor and does nothing else; the model's type is only
    /// checked later, by the as-casts.
    /// </summary>
    public GMHtml5Options_Controller(GMHtml5Options_Model _model) : base(_model) { }
    /// <summary>
    /// Hides the base Clone with new and casts its result. A call through a base-typed reference
    /// skips this cast, and a result of any other type throws InvalidCastException.
    /// </summary>
    public new GMHtml5Options_Controller Clone() => (GMHtml5Options_Controller)base.Clone();
}
