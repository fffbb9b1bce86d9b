/*
 * Holds the HTML5 export settings as a data-contract object in which each public property fronts a
 * private field that starts with a default value. Each getter passes its backing field and its own
 * property name to an inherited lookup. Each setter passes the new value, a reference to the field
 * and the name to an inherited setter, so every read and write of a setting goes through the base
 * class. The splash image and the icon use path-specific base methods instead. GetAllFilePaths
 * reports the options' own path, plus the icon and splash files when they exist.
 */
using SolbeTec.Inspector23;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Json23;
using SolbeTec.TTP98;

namespace SolbeTec.ResourcesJUN23;

/// <summary>
/// As a data contract, only members marked DataMember are serialised. The private fields carry no
/// attribute, so their values are read and written through the public properties and therefore
/// through the inherited getters and setters.
/// </summary>
[DataContract]
public class GMHtml5Options : GMOptionsBase
{
    /// <summary>
    /// Each field below holds a setting's starting value until a setter replaces it. Getters do not
    /// return the field directly; they hand it to GetConfigValue or GetConfigOptionPath.
    /// </summary>
    private string m_option_html5_browser_title = "Created with GameMaker";
    private string m_option_html5_version = "1.0.0.0";
    private string m_option_html5_foldername = "html5game";
    private string m_option_html5_outputname = "index.html";
    /// <summary>
    /// The splash and icon defaults begin with the ${base_options_dir} token, which GetAllFilePaths
    /// rewrites to ${options_dir} before checking that the file exists.
    /// </summary>
    private string m_option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
    private bool m_option_html5_outputdebugtoconsole = true;
    private bool m_option_html5_display_cursor = true;
    private bool m_option_html5_localrunalert = true;
    /// <summary>
    /// Index, loading bar and prepend start as empty strings, as do the ID and display-name fields
    /// further down.
    /// </summary>
    private string m_option_html5_index = "";
    private string m_option_html5_loadingbar = "";
    private string m_option_html5_jsprepend = "";
    private string m_option_html5_icon = "${base_options_dir}\\html5\\fav.ico";
    private bool m_option_html5_allow_fullscreen = true;
    private bool m_option_html5_interpolate_pixels = true;
    /// <summary>
    /// With no initialiser, usesplash and centregame default to false and scale defaults to 0,
    /// while most other flags here start as true.
    /// </summary>
    private bool m_option_html5_usesplash;
    private bool m_option_html5_usebuiltinparticles = true;
    private bool m_option_html5_usebuiltinfont = true;
    /// <summary>
    /// Stored as a plain int that defaults to 2, and its setter accepts any int without a range
    /// check in this class.
    /// </summary>
    private int m_option_html5_webgl = 2;
    /// <summary>
    /// Kept as width-x-height text rather than as two numbers, and not parsed anywhere in this
    /// class.
    /// </summary>
    private string m_option_html5_texture_page = "2048x2048";
    private bool m_option_html5_centregame;
    private int m_option_html5_scale;
    /// <summary>
    /// Each of the three integrations pairs an enable flag, false by default, with an ID string
    /// that starts empty. These are independent settings, so enabling a flag does not check that
    /// its ID is filled in.
    /// </summary>
    private bool m_option_html5_use_facebook = false;
    private string m_option_html5_facebook_id = "";
    private string m_option_html5_facebook_app_display_name = "";
    private bool m_option_html5_flurry_enable = false;
    private string m_option_html5_flurry_id = "";
    private bool m_option_html5_google_analytics_enable = false;
    private string m_option_html5_google_tracking_id = "";

    [DataMember]
    public string option_html5_browser_title
    {
        // What a caller reads is whatever GetConfigValue returns for this field and name, which
        // need not be the field itself; every plain property below follows the same pattern.
        get => GetConfigValue<string>(m_option_html5_browser_title, nameof(option_html5_browser_title));
        // Every plain setter here passes the literal false. The field is passed by ref so the
        // inherited setter can write the new value into it.
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_browser_title, false, nameof(option_html5_browser_title));
    }

    [DataMember]
    public string option_html5_version
    {
        get => GetConfigValue<string>(m_option_html5_version, nameof(option_html5_version));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_version, false, nameof(option_html5_version));
    }

    [DataMember]
    public string option_html5_foldername
    {
        get => GetConfigValue<string>(m_option_html5_foldername, nameof(option_html5_foldername));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_foldername, false, nameof(option_html5_foldername));
    }

    [DataMember]
    public string option_html5_outputname
    {
        get => GetConfigValue<string>(m_option_html5_outputname, nameof(option_html5_outputname));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputname, false, nameof(option_html5_outputname));
    }

    /// <summary>
    /// The two splash properties are the only ones in this class marked Inspectable, and they share
    /// the same category string.
    /// </summary>
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Splash")]
    public string option_html5_splash_png
    {
        // Unlike the plain settings, this property uses the path-specific getter and setter, with
        // no false argument; option_html5_icon is the only other property handled this way.
        get => GetConfigOptionPath(m_option_html5_splash_png, nameof(option_html5_splash_png));
        set => SetConfigOptionPath(value, ref m_option_html5_splash_png, nameof(option_html5_splash_png));
    }

    [DataMember]
    [Inspectable(Category = "Inspector_Category_Splash")]
    public bool option_html5_usesplash
    {
        get => GetConfigValue(m_option_html5_usesplash, nameof(option_html5_usesplash));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_usesplash, false, nameof(option_html5_usesplash));
    }

    [DataMember]
    public bool option_html5_outputdebugtoconsole
    {
        get => GetConfigValue(m_option_html5_outputdebugtoconsole, nameof(option_html5_outputdebugtoconsole));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputdebugtoconsole, false, nameof(option_html5_outputdebugtoconsole));
    }

    [DataMember]
    public bool option_html5_display_cursor
    {
        get => GetConfigValue(m_option_html5_display_cursor, nameof(option_html5_display_cursor));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_display_cursor, false, nameof(option_html5_display_cursor));
    }

    [DataMember]
    public bool option_html5_localrunalert
    {
        get => GetConfigValue(m_option_html5_localrunalert, nameof(option_html5_localrunalert));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_localrunalert, false, nameof(option_html5_localrunalert));
    }

    [DataMember]
    public string option_html5_index
    {
        get => GetConfigValue<string>(m_option_html5_index, nameof(option_html5_index));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_index, false, nameof(option_html5_index));
    }

    [DataMember]
    public string option_html5_loadingbar
    {
        get => GetConfigValue<string>(m_option_html5_loadingbar, nameof(option_html5_loadingbar));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_loadingbar, false, nameof(option_html5_loadingbar));
    }

    [DataMember]
    public string option_html5_jsprepend
    {
        get => GetConfigValue<string>(m_option_html5_jsprepend, nameof(option_html5_jsprepend));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_jsprepend, false, nameof(option_html5_jsprepend));
    }

    [DataMember]
    public string option_html5_icon
    {
        get => GetConfigOptionPath(m_option_html5_icon, nameof(option_html5_icon));
        set => SetConfigOptionPath(value, ref m_option_html5_icon, nameof(option_html5_icon));
    }

    [DataMember]
    public bool option_html5_allow_fullscreen
    {
        get => GetConfigValue(m_option_html5_allow_fullscreen, nameof(option_html5_allow_fullscreen));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_allow_fullscreen, false, nameof(option_html5_allow_fullscreen));
    }

    [DataMember]
    public bool option_html5_interpolate_pixels
    {
        get => GetConfigValue(m_option_html5_interpolate_pixels, nameof(option_html5_interpolate_pixels));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_interpolate_pixels, false, nameof(option_html5_interpolate_pixels));
    }

    [DataMember]
    public bool option_html5_centregame
    {
        get => GetConfigValue(m_option_html5_centregame, nameof(option_html5_centregame));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_centregame, false, nameof(option_html5_centregame));
    }

    [DataMember]
    public bool option_html5_usebuiltinparticles
    {
        get => GetConfigValue(m_option_html5_usebuiltinparticles, nameof(option_html5_usebuiltinparticles));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinparticles, false, nameof(option_html5_usebuiltinparticles));
    }

    [DataMember]
    public bool option_html5_usebuiltinfont
    {
        get => GetConfigValue(m_option_html5_usebuiltinfont, nameof(option_html5_usebuiltinfont));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinfont, false, nameof(option_html5_usebuiltinfont));
    }

    [DataMember]
    public int option_html5_webgl
    {
        get => GetConfigValue(m_option_html5_webgl, nameof(option_html5_webgl));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_webgl, false, nameof(option_html5_webgl));
    }

    [DataMember]
    public int option_html5_scale
    {
        get => GetConfigValue(m_option_html5_scale, nameof(option_html5_scale));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_scale, false, nameof(option_html5_scale));
    }

    [DataMember]
    public string option_html5_texture_page
    {
        get => GetConfigValue<string>(m_option_html5_texture_page, nameof(option_html5_texture_page));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_texture_page, false, nameof(option_html5_texture_page));
    }

    [DataMember]
    public bool option_html5_use_facebook
    {
        get => GetConfigValue(m_option_html5_use_facebook, nameof(option_html5_use_facebook));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_use_facebook, false, nameof(option_html5_use_facebook));
    }

    [DataMember]
    public string option_html5_facebook_id
    {
        get => GetConfigValue<string>(m_option_html5_facebook_id, nameof(option_html5_facebook_id));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_id, false, nameof(option_html5_facebook_id));
    }

    [DataMember]
    public string option_html5_facebook_app_display_name
    {
        get => GetConfigValue<string>(m_option_html5_facebook_app_display_name, nameof(option_html5_facebook_app_display_name));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_app_display_name, false, nameof(option_html5_facebook_app_display_name));
    }

    [DataMember]
    public bool option_html5_flurry_enable
    {
        get => GetConfigValue(m_option_html5_flurry_enable, nameof(option_html5_flurry_enable));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_enable, false, nameof(option_html5_flurry_enable));
    }

    [DataMember]
    public string option_html5_flurry_id
    {
        get => GetConfigValue<string>(m_option_html5_flurry_id, nameof(option_html5_flurry_id));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_id, false, nameof(option_html5_flurry_id));
    }

    [DataMember]
    public bool option_html5_google_analytics_enable
    {
        get => GetConfigValue(m_option_html5_google_analytics_enable, nameof(option_html5_google_analytics_enable));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_analytics_enable, false, nameof(option_html5_google_analytics_enable));
    }

    [DataMember]
    public string option_html5_google_tracking_id
    {
        get => GetConfigValue<string>(m_option_html5_google_tracking_id, nameof(option_html5_google_tracking_id));
        set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_tracking_id, false, nameof(option_html5_google_tracking_id));
    }

    public GMHtml5Options()
    {
        // Field initialisers run before this body, so all the defaults above are already in place
        // when the inherited name is set.
        mName = "HTML5";
    }

    /// <summary>
    /// Builds the list of files that belong to these options. The inherited path always comes
    /// first, then the icon, then the splash image, and each of the last two is added only if its
    /// file is found, so the list has one to three entries in that order.
    /// </summary>
    public override List<string> GetAllFilePaths()
    {
        List<string> _list = new() { path };

        // The existence check uses the getter's value with ${base_options_dir} replaced by
        // ${options_dir}; for the default icon, the text checked is ${options_dir}\html5\fav.ico.
        if (FileIO.CheckFileExists(option_html5_icon.Replace("${base_options_dir}", "${options_dir}")))
        {
            // The entry added is not the path that was checked: only the name from
            // FileIO.GetFileName is kept and joined to GetDirectory(null), so the default icon
            // gives that directory combined with fav.ico.
            _list.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_icon)));
        }
        // The splash image goes through the same steps: by default ${options_dir}\html5\splash.png
        // is checked and splash.png under GetDirectory(null) is added. The usesplash flag is not
        // consulted, so the file is listed whenever it exists.
        if (FileIO.CheckFileExists(option_html5_splash_png.Replace("${base_options_dir}", "${options_dir}")))
        {
            _list.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_splash_png)));
        }

        return _list;
    }
}
