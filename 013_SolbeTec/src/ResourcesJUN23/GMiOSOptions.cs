/*
 * Holds a project's iOS build settings as data-contract properties, each backed by a private field
 * that carries its starting value. Every getter hands its field and its own property name to
 * GetConfigValue (plain values) or GetConfigOptionPath (file paths), and every setter goes through
 * SetConfigValueAndThrowChange or SetConfigOptionPath with the same name. GetAllFilePaths gathers
 * the options file path plus the splash, icon and Podfile files that exist under the
 * ${options_dir} form of their paths. Upgrade parses stored JSON, fills in Podfile paths for data
 * saved before version 1.1 or 1.3, stamps version 1.3 and serialises the result again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialisation, so the private m_
    /// fields are stored solely through their public properties.
    /// </summary>
    [DataContract]
    public class GMiOSOptions : GMOptionsBase
    {
        #region Variables

        /// <summary>
        /// Starting values for the General options; each is only read back through its property,
        /// which passes the field together with the property's name as key.
        /// </summary>
        private string m_option_ios_display_name = "Created with GameMaker";
        private string m_option_ios_bundle_name = "com.company.game";
        private string m_option_ios_version = "1.0.0.0";
        private string m_option_ios_output_dir = "~/gamemakerstudio2";
        private string m_option_ios_team_id = "";
        private string m_option_ios_min_version = "10.0";
        /// <summary>
        /// CocoaPods support starts switched on; the Podfile path options further down are kept
        /// separately from this flag.
        /// </summary>
        private bool m_option_ios_cocoapods_checkbox = true;

        /// <summary>
        /// All four orientations start enabled; they are independent flags and nothing in this
        /// class stops all four from being cleared.
        /// </summary>
        private bool m_option_ios_orientation_portrait = true;
        private bool m_option_ios_orientation_portrait_flipped = true;
        private bool m_option_ios_orientation_landscape = true;
        private bool m_option_ios_orientation_landscape_flipped = true;

        /// <summary>
        /// Kept as a plain integer code rather than an enum, and exposed unchanged through
        /// option_ios_devices; no values are checked here.
        /// </summary>
        private int m_option_ios_devices = 2;

        /// <summary>
        /// Icon defaults point at ${base_options_dir} and use backslash separators; GetAllFilePaths
        /// swaps that placeholder for ${options_dir} before testing whether a file exists.
        /// </summary>
        private string m_option_ios_icon_iphone_app_120 = @"${base_options_dir}\ios\icons\app\iphone_120.png";
        private string m_option_ios_icon_iphone_app_180 = @"${base_options_dir}\ios\icons\app\iphone_180.png";
        private string m_option_ios_icon_ipad_app_76 = @"${base_options_dir}\ios\icons\app\ipad_76.png";
        private string m_option_ios_icon_ipad_app_152 = @"${base_options_dir}\ios\icons\app\ipad_152.png";
        private string m_option_ios_icon_ipad_pro_app_167 = @"${base_options_dir}\ios\icons\app\ipad_pro_167.png";
        private string m_option_ios_icon_iphone_notification_40 = @"${base_options_dir}\ios\icons\notification\iphone_40.png";
        private string m_option_ios_icon_iphone_notification_60 = @"${base_options_dir}\ios\icons\notification\iphone_60.png";
        private string m_option_ios_icon_ipad_notification_20 = @"${base_options_dir}\ios\icons\notification\ipad_20.png";
        private string m_option_ios_icon_ipad_notification_40 = @"${base_options_dir}\ios\icons\notification\ipad_40.png";
        private string m_option_ios_icon_iphone_spotlight_80 = @"${base_options_dir}\ios\icons\spotlight\iphone_80.png";
        private string m_option_ios_icon_iphone_spotlight_120 = @"${base_options_dir}\ios\icons\spotlight\iphone_120.png";
        private string m_option_ios_icon_ipad_spotlight_40 = @"${base_options_dir}\ios\icons\spotlight\ipad_40.png";
        private string m_option_ios_icon_ipad_spotlight_80 = @"${base_options_dir}\ios\icons\spotlight\ipad_80.png";
        private string m_option_ios_icon_iphone_settings_58 = @"${base_options_dir}\ios\icons\settings\iphone_58.png";
        private string m_option_ios_icon_iphone_settings_87 = @"${base_options_dir}\ios\icons\settings\iphone_87.png";
        private string m_option_ios_icon_ipad_settings_29 = @"${base_options_dir}\ios\icons\settings\ipad_29.png";
        private string m_option_ios_icon_ipad_settings_58 = @"${base_options_dir}\ios\icons\settings\ipad_58.png";
        private string m_option_ios_icon_itunes_artwork_1024 = @"${base_options_dir}\ios\icons\itunes\itunes_1024.png";

        /// <summary>
        /// Held as UInt32 and exposed with the same type, so the setter gets no sign or range check
        /// beyond what UInt32 allows.
        /// </summary>
        private UInt32 m_option_ios_splashscreen_background_colour = 255;
        /// <summary>
        /// Portrait and landscape launch screens are separate paths; GetAllFilePaths checks and
        /// adds each one on its own.
        /// </summary>
        private string m_option_ios_launchscreen_image = @"${base_options_dir}\ios\splash\launchscreen.png";
        private string m_option_ios_launchscreen_image_landscape = @"${base_options_dir}\ios\splash\launchscreen-landscape.png";

        private bool m_option_ios_defer_home_indicator = false;
        /// <summary>
        /// Integer code with no validation here, like option_ios_scale below.
        /// </summary>
        private int m_option_ios_launchscreen_fill = 0;
        private bool m_option_ios_interpolate_pixels = false;
        private bool m_option_ios_half_ipad1_textures = false;

        private int m_option_ios_scale = 0;

        /// <summary>
        /// Size is kept as text; nothing in this class parses it into a width and height.
        /// </summary>
        private string m_option_ios_texture_page = "2048x2048";

        /// <summary>
        /// Unlike the icons, the Podfile defaults already use ${options_dir}; Upgrade writes these
        /// exact literals, so a change to the default needs the same change there.
        /// </summary>
        private string m_option_ios_podfile_path = "${options_dir}\\ios\\Podfile";
        private string m_option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";

        #endregion

        #region Constructor

        /// <summary>
        /// Both fields set here are the ones Upgrade relies on: the version stamped below is the
        /// same 1.3 that Upgrade writes back.
        /// </summary>
        public GMiOSOptions()
        {
            // mName is set in the constructor, so every instance carries the "iOS" name from the
            // start, before any data is read.
            mName = "iOS";

            // Keep this in step with the version written by Upgrade and with the highest version
            // it compares against, otherwise newly created and upgraded objects would report
            // different versions.
            version = new SerialiseVersion(1, 3);
        }

        #endregion

        #region Serialisable Variables

        #region General

        /// <summary>
        /// Value properties all follow this shape: the getter passes field and key to
        /// GetConfigValue&lt;T&gt;, and the setter passes the new value, the field by ref, false,
        /// and the same key, which must match the property name.
        /// </summary>
        [DataMember]
        public string option_ios_display_name
        {
            get { return GetConfigValue<string>(m_option_ios_display_name, "option_ios_display_name"); }
            // The field is passed by ref so SetConfigValueAndThrowChange can write it directly;
            // the key string is a literal and is not tied to the property name by the compiler, so
            // renaming the property needs the string renamed too.
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_display_name, false, "option_ios_display_name"); }
        }

        [DataMember]
        public string option_ios_bundle_name
        {
            get { return GetConfigValue<string>(m_option_ios_bundle_name, "option_ios_bundle_name"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_bundle_name, false, "option_ios_bundle_name"); }
        }

        [DataMember]
        public string option_ios_version
        {
            get { return GetConfigValue<string>(m_option_ios_version, "option_ios_version"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_version, false, "option_ios_version"); }
        }

        [DataMember]
        public string option_ios_output_dir
        {
            get { return GetConfigValue<string>(m_option_ios_output_dir, "option_ios_output_dir"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_output_dir, false, "option_ios_output_dir"); }
        }

        [DataMember]
        public string option_ios_team_id
        {
            get { return GetConfigValue<string>(m_option_ios_team_id, "option_ios_team_id"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_team_id, false, "option_ios_team_id"); }
        }

        [DataMember]
        public string option_ios_min_version
        {
            get { return GetConfigValue<string>(m_option_ios_min_version, "option_ios_min_version"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_min_version, false, "option_ios_min_version"); }
        }

        [DataMember]
        public bool option_ios_cocoapods_checkbox
        {
            get { return GetConfigValue<bool>(m_option_ios_cocoapods_checkbox, "option_ios_cocoapods_checkbox"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_cocoapods_checkbox, false, "option_ios_cocoapods_checkbox"); }
        }

        #endregion

        #region Orientation

        /// <summary>
        /// Orientation and icon properties are the only ones here with an Inspectable category; the
        /// rest carry DataMember alone.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait
        {
            get { return GetConfigValue<bool>(m_option_ios_orientation_portrait, "option_ios_orientation_portrait"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait, false, "option_ios_orientation_portrait"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait_flipped
        {
            get { return GetConfigValue<bool>(m_option_ios_orientation_portrait_flipped, "option_ios_orientation_portrait_flipped"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait_flipped, false, "option_ios_orientation_portrait_flipped"); }
        }


        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape
        {
            get { return GetConfigValue<bool>(m_option_ios_orientation_landscape, "option_ios_orientation_landscape"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape, false, "option_ios_orientation_landscape"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape_flipped
        {
            get { return GetConfigValue<bool>(m_option_ios_orientation_landscape_flipped, "option_ios_orientation_landscape_flipped"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape_flipped, false, "option_ios_orientation_landscape_flipped"); }
        }

        #endregion

        #region Resources

        /// <summary>
        /// Integer code stored as Int32 with no range check in the setter.
        /// </summary>
        [DataMember]
        public Int32 option_ios_devices
        {
            get { return GetConfigValue<Int32>(m_option_ios_devices, "option_ios_devices"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_devices, false, "option_ios_devices"); }
        }

        /// <summary>
        /// Plain boolean stored and read through the same value calls as the other flags.
        /// </summary>
        [DataMember]
        public bool option_ios_defer_home_indicator
        {
            get { return GetConfigValue<bool>(m_option_ios_defer_home_indicator, "option_ios_defer_home_indicator"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_defer_home_indicator, false, "option_ios_defer_home_indicator"); }
        }

        #endregion

        #region Icons

        /// <summary>
        /// Path properties use GetConfigOptionPath and SetConfigOptionPath instead of the value
        /// calls, and the setter takes no false argument.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_120
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120"); }
        }

        /// <summary>
        /// The field defaults of all icon properties share the
        /// ${base_options_dir}\ios\icons\&lt;group&gt;\ layout, and the &lt;group&gt; segment is
        /// the same subfolder name GetAllFilePaths uses when it builds the returned path.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_180
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_76
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_152
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_pro_app_167
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_60
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_20
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40"); }
        }


        /// <summary>
        /// Spotlight icons, gathered by GetAllFilePaths under the "spotlight" subfolder.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_80
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_120
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_80
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80"); }
        }


        /// <summary>
        /// Settings icons, gathered under the "settings" subfolder.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_58
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_87
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_29
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29"); }
        }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_58
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58"); }
        }

        /// <summary>
        /// Largest icon; it is the first icon checked in GetAllFilePaths and lands in the "itunes"
        /// subfolder.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_itunes_artwork_1024
        {
            get { return GetConfigOptionPath(m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024"); }
        }

        #endregion

        #region Splash

        /// <summary>
        /// Colour passes through the value calls unchanged; no packing or unpacking of components
        /// happens in this class.
        /// </summary>
        [DataMember]
        public UInt32 option_ios_splashscreen_background_colour
        {
            get { return GetConfigValue<UInt32>(m_option_ios_splashscreen_background_colour, "option_ios_splashscreen_background_colour"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_splashscreen_background_colour, false, "option_ios_splashscreen_background_colour"); }
        }

        /// <summary>
        /// Path option; GetAllFilePaths adds it under the "splash" subfolder when the
        /// ${options_dir} form of the path exists.
        /// </summary>
        [DataMember]
        public string option_ios_launchscreen_image
        {
            get { return GetConfigOptionPath(m_option_ios_launchscreen_image, "option_ios_launchscreen_image"); }
            set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image, "option_ios_launchscreen_image"); }
        }

        [DataMember]
        public string option_ios_launchscreen_image_landscape
        {
            get { return GetConfigOptionPath(m_option_ios_launchscreen_image_landscape, "option_ios_launchscreen_image_landscape"); }
            set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image_landscape, "option_ios_launchscreen_image_landscape"); }
        }

        /// <summary>
        /// Integer code for the launch screen fill, validated nowhere in this class.
        /// </summary>
        [DataMember]
        public Int32 option_ios_launchscreen_fill
        {
            get { return GetConfigValue<Int32>(m_option_ios_launchscreen_fill, "option_ios_launchscreen_fill"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_launchscreen_fill, false, "option_ios_launchscreen_fill"); }
        }

        #endregion

        #region Graphics

        /// <summary>
        /// Graphics flags, both starting false.
        /// </summary>
        [DataMember]
        public bool option_ios_interpolate_pixels
        {
            get { return GetConfigValue<bool>(m_option_ios_interpolate_pixels, "option_ios_interpolate_pixels"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_interpolate_pixels, false, "option_ios_interpolate_pixels"); }
        }

        [DataMember]
        public bool option_ios_half_ipad1_textures
        {
            get { return GetConfigValue<bool>(m_option_ios_half_ipad1_textures, "option_ios_half_ipad1_textures"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_half_ipad1_textures, false, "option_ios_half_ipad1_textures"); }
        }
        #endregion

        #region Resippies

        /// <summary>
        /// Integer code exposed unchanged through the value calls.
        /// </summary>
        [DataMember]
        public Int32 option_ios_scale
        {
            get { return GetConfigValue<Int32>(m_option_ios_scale, "option_ios_scale"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_scale, false, "option_ios_scale"); }
        }

        #endregion

        #region Texture

        /// <summary>
        /// Any string is accepted; the default is the text "2048x2048".
        /// </summary>
        [DataMember]
        public string option_ios_texture_page
        {
            get { return GetConfigValue<string>(m_option_ios_texture_page, "option_ios_texture_page"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_texture_page, false, "option_ios_texture_page"); }
        }

        #endregion

        #region CocoaPod

        /// <summary>
        /// GetAllFilePaths adds this file directly under GetDirectory(null) with no subfolder, even
        /// though the default path sits under ios\.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_path
        {
            get { return GetConfigOptionPath(m_option_ios_podfile_path, "option_ios_podfile_path"); }
            set { SetConfigOptionPath(value, ref m_option_ios_podfile_path, "option_ios_podfile_path"); }
        }

        /// <summary>
        /// Added in serialised version 1.3; Upgrade assigns it for data loaded below that version.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_lock_path
        {
            get { return GetConfigOptionPath(m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path"); }
            set { SetConfigOptionPath(value, ref m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path"); }
        }

        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Builds the list from path plus up to 22 asset files, 23 entries at most, and no entry is
        /// de-duplicated. For each asset option, the value has ${base_options_dir} replaced by
        /// ${options_dir}, FileIO.CheckFileExists tests that form, and on success the file name
        /// alone is joined onto GetDirectory(null) and a fixed subfolder. Example: the default
        /// iphone_120 icon is tested as ${options_dir}\ios\icons\app\iphone_120.png and, if found,
        /// added as GetDirectory(null) + icons + app + iphone_120.png.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            // path is added first and without any existence test, so the list is never empty.
            List<string> paths = new List<string>() { path };
            // Only the file name of the option is kept for the returned entry; a user path in
            // another folder is still reported under the splash subfolder of GetDirectory(null).
            // Landscape is checked before portrait, which sets their order in the list.
            if (FileIO.CheckFileExists(option_ios_launchscreen_image_landscape.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "splash", FileIO.GetFileName(option_ios_launchscreen_image_landscape)));
            if (FileIO.CheckFileExists(option_ios_launchscreen_image.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "splash", FileIO.GetFileName(option_ios_launchscreen_image)));

            // Icons are visited in reverse of their declaration order, from the 1024 artwork down
            // to iphone_app_120, and the list order follows.
            if (FileIO.CheckFileExists(option_ios_icon_itunes_artwork_1024.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "itunes", FileIO.GetFileName(option_ios_icon_itunes_artwork_1024)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_58.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_58)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_29.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_29)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_87.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_87)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_58.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_58)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_80)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_40.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_40)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_120.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_120)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_80)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_40.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_40)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_20.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_20)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_60.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_60)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_40.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_40)));
            // App icons go under "icons/app"; iPad Pro, iPad and iPhone sizes share that
            // subfolder.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_pro_app_167.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_pro_app_167)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_152.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_152)));
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_76.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_76)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_180.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_180)));
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_120.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_120)));

            // For the default value the Replace changes nothing, since the Podfile path already
            // uses ${options_dir}.
            if (FileIO.CheckFileExists(option_ios_podfile_path.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_ios_podfile_path)));
            if (FileIO.CheckFileExists(option_ios_podfile_lock_path.Replace("${base_options_dir}", "${options_dir}")))
                paths.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_ios_podfile_lock_path)));

            // Entries appear in the order tested: path, two splash images, eighteen icons, then
            // the two Podfile files.
            return paths;
        }

        #region Upgrade

        /// <summary>
        /// Gates on loadedVersion: loaded 1.0 runs both blocks, 1.2 runs only the Podfile.lock
        /// block, and 1.3 runs neither, yet the version stamp and JSON rewrite still happen.
        /// JObject.Parse throws on malformed JSON, so a bad input leaves the object unchanged.
        /// </summary>
        public override string Upgrade(string _object)
        {
            // The input is parsed first so keys can be rewritten in the JSON tree before it is
            // serialised again.
            JObject obj = JObject.Parse(_object);
            if (loadedVersion < "1.1")
            {
                // Assigned through the property setter, so it goes through SetConfigOptionPath;
                // the literal matches the field default.
                option_ios_podfile_path = "${options_dir}\\ios\\Podfile";
            }

            if (loadedVersion < "1.3")
            {
                // Set on both the object and the parsed JSON, so the returned text carries the key
                // even if the stored data lacked it.
                option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";
                obj["option_ios_podfile_lock_path"] = "${options_dir}\\ios\\Podfile.lock";
            }

            // Restamps the object to the current version regardless of which blocks ran above.
            version = new SerialiseVersion(1, 3);
            // The returned JSON is the parsed input with the Podfile.lock path and resourceVersion
            // replaced; the Podfile path set above lives on this object only.
            obj["resourceVersion"] = resourceVersion.ToString();
            // Serialised with JSONSerialiseInfo.DefaultSettings so the output follows the same
            // settings used elsewhere with that member.
            return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }

        #endregion

        #endregion
    }
}
