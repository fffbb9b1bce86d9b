/*
 * Holds the per-project option set for one console platform, each setting backed by a private
 * field whose initializer is the default value. Plain values are read and written through
 * GetConfigValue and SetConfigValueAndThrowChange, and image or manifest paths through
 * GetConfigOptionPath and SetConfigOptionPath; each call passes the field and a key string equal
 * to the property name. GetAllFilePaths turns the image path settings into the list of files that
 * belong with the options file. Upgrade patches older saved JSON before it is loaded, and the
 * constructor sets the same current version that Upgrade writes.
 */
namespace SolbeTec.ResourcesLTS22 {
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
[DataContract]
public class GMXboxSeriesXSOptions : GMOptionsBase
{
    /// <summary>
    /// Every backing field follows this shape: a private default, then a DataMember property whose
    /// getter and setter pass that field and the property's name as the key.
    /// </summary>
    private string m_option_xboxseriesxs_display_name = "Created with GameMaker";
    /// <summary>
    /// Collects the options file's own path first, then one entry per image that exists, checked in
    /// the order large, store, small, medium, then splash screen.
    /// </summary>
    public override List<string> GetAllFilePaths()
    {
        var ret = new List<string>();
        ret.Add(path);
        // Existence is tested after swapping ${base_options_dir} for ${options_dir}. A value left
        // at the default store logo path is therefore checked as
        // ${options_dir}\xboxseriesxs\logos\StoreLogo.png, and a path without that macro is
        // checked unchanged.
        if (FileIO.CheckFileExists(option_xboxseriesxs_logo_large.Replace("${base_options_dir}", "${options_dir}")))
        {
            // Only the file name is kept from the setting and joined under this options
            // directory's logos folder. For the default large logo the added entry is
            // GetDirectory() combined with logos and LargeLogo.png, whatever subfolder the setting
            // named.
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
            // Unlike the logos, the splash screen is listed directly in the options directory,
            // with no logos folder.
            ret.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_xboxseriesxs_splash_screen)));
        }
        return ret;
    }
    [DataMember]
    public string option_xboxseriesxs_display_name
    {
        // The false flag is passed unchanged by every plain-value setter in this class; the path
        // properties use SetConfigOptionPath, which takes no such flag.
        get { return GetConfigValue(m_option_xboxseriesxs_display_name, "option_xboxseriesxs_display_name"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_display_name, false, "option_xboxseriesxs_display_name"); }
    }
    private string m_option_xboxseriesxs_description = "Your Description";
    [DataMember]
    public string option_xboxseriesxs_description
    {
        get { return GetConfigValue(m_option_xboxseriesxs_description, "option_xboxseriesxs_description"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_description, false, "option_xboxseriesxs_description"); }
    }
    private string m_option_xboxseriesxs_publisher = "Company Name";
    [DataMember]
    public string option_xboxseriesxs_publisher
    {
        get { return GetConfigValue(m_option_xboxseriesxs_publisher, "option_xboxseriesxs_publisher"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher, false, "option_xboxseriesxs_publisher"); }
    }
    private string m_option_xboxseriesxs_publisher_display_name = "Company Display Name";
    [DataMember]
    public string option_xboxseriesxs_publisher_display_name
    {
        get { return GetConfigValue(m_option_xboxseriesxs_publisher_display_name, "option_xboxseriesxs_publisher_display_name"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_publisher_display_name, false, "option_xboxseriesxs_publisher_display_name"); }
    }
    private string m_option_xboxseriesxs_version = "1.0.0.0";
    [DataMember]
    public string option_xboxseriesxs_version
    {
        get { return GetConfigValue(m_option_xboxseriesxs_version, "option_xboxseriesxs_version"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_version, false, "option_xboxseriesxs_version"); }
    }
    /// <summary>
    /// Several identifier options start as empty strings, so a project gets no value for them until
    /// one is entered.
    /// </summary>
    private string m_option_xboxseriesxs_product_id = "";
    [DataMember]
    public string option_xboxseriesxs_product_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_product_id, "option_xboxseriesxs_product_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_product_id, false, "option_xboxseriesxs_product_id"); }
    }
    private string m_option_xboxseriesxs_title_id = "01234567";
    [DataMember]
    public string option_xboxseriesxs_title_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_title_id, "option_xboxseriesxs_title_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_title_id, false, "option_xboxseriesxs_title_id"); }
    }
    private string m_option_xboxseriesxs_service_config_id = "00000000-0000-0000-0000-000000000000";
    [DataMember]
    public string option_xboxseriesxs_service_config_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_service_config_id, "option_xboxseriesxs_service_config_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_service_config_id, false, "option_xboxseriesxs_service_config_id"); }
    }
    private string m_option_xboxseriesxs_program_id = "ExactName.InPartnerCenter";
    [DataMember]
    public string option_xboxseriesxs_program_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_program_id, "option_xboxseriesxs_program_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_program_id, false, "option_xboxseriesxs_program_id"); }
    }
    private string m_option_xboxseriesxs_store_id = "";
    [DataMember]
    public string option_xboxseriesxs_store_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_store_id, "option_xboxseriesxs_store_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_store_id, false, "option_xboxseriesxs_store_id"); }
    }
    private string m_option_xboxseriesxs_msaappid = "";
    [DataMember]
    public string option_xboxseriesxs_msaappid
    {
        get { return GetConfigValue(m_option_xboxseriesxs_msaappid, "option_xboxseriesxs_msaappid"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_msaappid, false, "option_xboxseriesxs_msaappid"); }
    }
    private string m_option_xboxseriesxs_content_id = "";
    [DataMember]
    public string option_xboxseriesxs_content_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_content_id, "option_xboxseriesxs_content_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_content_id, false, "option_xboxseriesxs_content_id"); }
    }
    private string m_option_xboxseriesxs_ekbid = "";
    [DataMember]
    public string option_xboxseriesxs_ekbid
    {
        get { return GetConfigValue(m_option_xboxseriesxs_ekbid, "option_xboxseriesxs_ekbid"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_ekbid, false, "option_xboxseriesxs_ekbid"); }
    }
    private string m_option_xboxseriesxs_playfab_party_id = "00000";
    [DataMember]
    public string option_xboxseriesxs_playfab_party_id
    {
        get { return GetConfigValue(m_option_xboxseriesxs_playfab_party_id, "option_xboxseriesxs_playfab_party_id"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_playfab_party_id, false, "option_xboxseriesxs_playfab_party_id"); }
    }
    /// <summary>
    /// With no initializer this is false; Upgrade also writes false into older saved data that
    /// lacks the key.
    /// </summary>
    private bool m_option_xboxseriesxs_simplified_user_model;
    [DataMember]
    public bool option_xboxseriesxs_simplified_user_model
    {
        get { return GetConfigValue(m_option_xboxseriesxs_simplified_user_model, "option_xboxseriesxs_simplified_user_model"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_simplified_user_model, false, "option_xboxseriesxs_simplified_user_model"); }
    }
    private bool m_option_xboxseriesxs_require_xbox_live;
    /// <summary>
    /// The four options tagged with this category appear together in the inspector's permissions
    /// group; options without an Inspectable attribute carry no category here.
    /// </summary>
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Permissions")]
    public bool option_xboxseriesxs_require_xbox_live
    {
        get { return GetConfigValue(m_option_xboxseriesxs_require_xbox_live, "option_xboxseriesxs_require_xbox_live"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_xbox_live, false, "option_xboxseriesxs_require_xbox_live"); }
    }
    private bool m_option_xboxseriesxs_require_game_chat;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Permissions")]
    public bool option_xboxseriesxs_require_game_chat
    {
        get { return GetConfigValue(m_option_xboxseriesxs_require_game_chat, "option_xboxseriesxs_require_game_chat"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_game_chat, false, "option_xboxseriesxs_require_game_chat"); }
    }
    /// <summary>
    /// Unlike the other permission options, this one is an integer count with a non-zero default.
    /// </summary>
    private int m_option_xboxseriesxs_game_chat_slots = 4;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Permissions")]
    public int option_xboxseriesxs_game_chat_slots
    {
        get { return GetConfigValue(m_option_xboxseriesxs_game_chat_slots, "option_xboxseriesxs_game_chat_slots"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_game_chat_slots, false, "option_xboxseriesxs_game_chat_slots"); }
    }
    private bool m_option_xboxseriesxs_require_audio_recording;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Permissions")]
    public bool option_xboxseriesxs_require_audio_recording
    {
        get { return GetConfigValue(m_option_xboxseriesxs_require_audio_recording, "option_xboxseriesxs_require_audio_recording"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_require_audio_recording, false, "option_xboxseriesxs_require_audio_recording"); }
    }
    /// <summary>
    /// An int with no initializer, so it starts at zero.
    /// </summary>
    private int m_option_xboxseriesxs_stats_system;
    [DataMember]
    public int option_xboxseriesxs_stats_system
    {
        get { return GetConfigValue(m_option_xboxseriesxs_stats_system, "option_xboxseriesxs_stats_system"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_stats_system, false, "option_xboxseriesxs_stats_system"); }
    }
    /// <summary>
    /// Both manifest options go through the option-path accessors but start empty, so
    /// GetAllFilePaths never lists them.
    /// </summary>
    private string m_option_xboxseriesxs_service_config_manifest = "";
    [DataMember]
    public string option_xboxseriesxs_service_config_manifest
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_service_config_manifest, "option_xboxseriesxs_service_config_manifest"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_service_config_manifest, "option_xboxseriesxs_service_config_manifest"); }
    }
    private string m_option_xboxseriesxs_network_config_manifest = "";
    [DataMember]
    public string option_xboxseriesxs_network_config_manifest
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_network_config_manifest, "option_xboxseriesxs_network_config_manifest"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_network_config_manifest, "option_xboxseriesxs_network_config_manifest"); }
    }
    /// <summary>
    /// The default points into the base options directory through a macro, which is the form
    /// GetAllFilePaths rewrites before its existence check.
    /// </summary>
    private string m_option_xboxseriesxs_splash_screen = "${base_options_dir}\\xboxseriesxs\\SplashScreen.png";
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Splash")]
    public string option_xboxseriesxs_splash_screen
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_splash_screen, "option_xboxseriesxs_splash_screen"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_splash_screen, "option_xboxseriesxs_splash_screen"); }
    }
    /// <summary>
    /// Colours are stored as unsigned integers; the splash and logo background options share the
    /// same default.
    /// </summary>
    private uint m_option_xboxseriesxs_splash_screen_colour = 0xff464646;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Splash")]
    public uint option_xboxseriesxs_splash_screen_colour
    {
        get { return GetConfigValue(m_option_xboxseriesxs_splash_screen_colour, "option_xboxseriesxs_splash_screen_colour"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_splash_screen_colour, false, "option_xboxseriesxs_splash_screen_colour"); }
    }
    /// <summary>
    /// The four logo defaults differ only in file name, all under a logos subfolder, matching where
    /// GetAllFilePaths places the copies.
    /// </summary>
    private string m_option_xboxseriesxs_logo_store = "${base_options_dir}\\xboxseriesxs\\logos\\StoreLogo.png";
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public string option_xboxseriesxs_logo_store
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_store, "option_xboxseriesxs_logo_store"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_store, "option_xboxseriesxs_logo_store"); }
    }
    private string m_option_xboxseriesxs_logo_small = "${base_options_dir}\\xboxseriesxs\\logos\\SmallLogo.png";
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public string option_xboxseriesxs_logo_small
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_small, "option_xboxseriesxs_logo_small"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_small, "option_xboxseriesxs_logo_small"); }
    }
    private string m_option_xboxseriesxs_logo_medium = "${base_options_dir}\\xboxseriesxs\\logos\\Logo.png";
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public string option_xboxseriesxs_logo_medium
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_medium, "option_xboxseriesxs_logo_medium"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_medium, "option_xboxseriesxs_logo_medium"); }
    }
    private string m_option_xboxseriesxs_logo_large = "${base_options_dir}\\xboxseriesxs\\logos\\LargeLogo.png";
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public string option_xboxseriesxs_logo_large
    {
        get { return GetConfigOptionPath(m_option_xboxseriesxs_logo_large, "option_xboxseriesxs_logo_large"); }set { SetConfigOptionPath(value, ref m_option_xboxseriesxs_logo_large, "option_xboxseriesxs_logo_large"); }
    }
    private uint m_option_xboxseriesxs_logo_background_colour = 0xff464646;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public uint option_xboxseriesxs_logo_background_colour
    {
        get { return GetConfigValue(m_option_xboxseriesxs_logo_background_colour, "option_xboxseriesxs_logo_background_colour"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_logo_background_colour, false, "option_xboxseriesxs_logo_background_colour"); }
    }
    /// <summary>
    /// An integer option in the logo category starting at zero.
    /// </summary>
    private int m_option_xboxseriesxs_foreground_text = 0;
    [DataMember]
    [Inspectable(Category = "Inspector_Category_Logo")]
    public int option_xboxseriesxs_foreground_text
    {
        get { return GetConfigValue(m_option_xboxseriesxs_foreground_text, "option_xboxseriesxs_foreground_text"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_foreground_text, false, "option_xboxseriesxs_foreground_text"); }
    }
    private bool m_option_xboxseriesxs_interpolate_pixels = false;
    [DataMember]
    public bool option_xboxseriesxs_interpolate_pixels
    {
        get { return GetConfigValue(m_option_xboxseriesxs_interpolate_pixels, "option_xboxseriesxs_interpolate_pixels"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_interpolate_pixels, false, "option_xboxseriesxs_interpolate_pixels"); }
    }
    /// <summary>
    /// Scale is stored as an integer starting at zero, beside the interpolation flag.
    /// </summary>
    private int m_option_xboxseriesxs_scale = 0;
    [DataMember]
    public int option_xboxseriesxs_scale
    {
        get { return GetConfigValue(m_option_xboxseriesxs_scale, "option_xboxseriesxs_scale"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_scale, false, "option_xboxseriesxs_scale"); }
    }
    /// <summary>
    /// Texture page size is held as a width-by-height string, not as two numbers.
    /// </summary>
    private string m_option_xboxseriesxs_texture_page = "2048x2048";
    [DataMember]
    public string option_xboxseriesxs_texture_page
    {
        get { return GetConfigValue(m_option_xboxseriesxs_texture_page, "option_xboxseriesxs_texture_page"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_texture_page, false, "option_xboxseriesxs_texture_page"); }
    }
    private bool m_option_xboxseriesxs_support_4k_one_x = false;
    [DataMember]
    public bool option_xboxseriesxs_support_4k_one_x
    {
        get { return GetConfigValue(m_option_xboxseriesxs_support_4k_one_x, "option_xboxseriesxs_support_4k_one_x"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_x, false, "option_xboxseriesxs_support_4k_one_x"); }
    }
    private bool m_option_xboxseriesxs_support_4k_one_s = false;
    [DataMember]
    public bool option_xboxseriesxs_support_4k_one_s
    {
        get { return GetConfigValue(m_option_xboxseriesxs_support_4k_one_s, "option_xboxseriesxs_support_4k_one_s"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_support_4k_one_s, false, "option_xboxseriesxs_support_4k_one_s"); }
    }
    /// <summary>
    /// The default holds only XML comment lines, so until edited it carries no language entries.
    /// </summary>
    private string m_option_xboxseriesxs_languages = "<!-- Add languages you support here -->\n" +
" <!-- os_get_language will only return languages listed -->\n" +
" <!-- \"en-us\" is supported by default, do not add it here-->\n" +
" <!-- See \"NLS APIs and Localization\" white paper -->\n" +
" <!-- from developer.xboxlive.com for info -->";
    [DataMember]
    public string option_xboxseriesxs_languages
    {
        get { return GetConfigValue(m_option_xboxseriesxs_languages, "option_xboxseriesxs_languages"); }set { SetConfigValueAndThrowChange(value, ref m_option_xboxseriesxs_languages, false, "option_xboxseriesxs_languages"); }
    }
    /// <summary>
    /// Runs on the raw saved JSON before deserialisation, returning the text with any missing keys
    /// added and the version stamped.
    /// </summary>
    public override string Upgrade(string _object)
    {
        var tempObj = Newtonsoft.Json.Linq.JObject.Parse(_object);
        // A null loadedVersion is handled as an old file, so data with no recorded version gets
        // the same patch as data below 1.1.
        if (null == this.loadedVersion || this.loadedVersion < "1.1")
        {
            // The key is added only if absent, so a value already saved is kept.
            if (!tempObj.ContainsKey("option_xboxseriesxs_simplified_user_model"))
            {
                tempObj["option_xboxseriesxs_simplified_user_model"] = false;
            }
        }
        // The version is set after the patch whatever the loaded version was, so the output always
        // carries 1.1.
        version = new SerialiseVersion(1, 1);
        tempObj["resourceVersion"] = resourceVersion.ToString();
        // Reserialised with the shared default settings, so the patched text has the same JSON
        // shape the loader expects.
        return Newtonsoft.Json.JsonConvert.SerializeObject(tempObj, JSONSerialiseInfo.DefaultSettings);
    }
    /// <summary>
    /// Sets the same version Upgrade writes, so a newly created options object counts as current.
    /// </summary>
    public GMXboxSeriesXSOptions() : base()
    {
        version = new SerialiseVersion(1, 1);
        mName = "Xbox Series XS";
    }
}
}
