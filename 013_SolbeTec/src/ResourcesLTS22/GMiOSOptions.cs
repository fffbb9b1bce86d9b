/*
 * Declares the iOS platform options resource as a set of data-contract properties. Each property
 * is backed by a private field with a default, and is read or written through base-class helpers
 * keyed by the option's own name string. Plain values go through GetConfigValue and
 * SetConfigValueAndThrowChange, while image and Podfile locations go through GetConfigOptionPath
 * and SetConfigOptionPath. GetAllFilePaths reports the options file plus any splash, icon and
 * Podfile files whose check passes, each mapped to a fixed folder beside the options file. Upgrade
 * brings JSON saved by an older version up to 1.3 and stays in step with the version set in the
 * constructor.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// With DataContract on the class, serialisers that honour these attributes take only members
    /// marked DataMember, so a new option property needs that attribute to be saved and loaded.
    /// </summary>
    [DataContract]
    public class GMiOSOptions : GMOptionsBase
    {
        /// <summary>
        /// Sets the name and the current serialisation version after the base constructor has run.
        /// The version 1.3 here equals the one Upgrade stamps, so a new upgrade step should raise
        /// both together.
        /// </summary>
        public GMiOSOptions() : base()
        {
            mName = "iOS";
            version = new SerialiseVersion(1, 3);
        }

        /// <summary>
        /// Every value property follows one pattern. The getter hands GetConfigValue the backing
        /// field and a key string, and the setter hands SetConfigValueAndThrowChange the new value,
        /// a ref to that field, false and the same key. In every property here the key is identical
        /// to the property name, so copy it exactly when adding an option.
        /// </summary>
        [DataMember] public string option_ios_display_name
        {
            get { return GetConfigValue(m_option_ios_display_name, "option_ios_display_name"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_display_name, false, "option_ios_display_name"); }
        }

        [DataMember] public string option_ios_bundle_name
        {
            get { return GetConfigValue(m_option_ios_bundle_name, "option_ios_bundle_name"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_bundle_name, false, "option_ios_bundle_name"); }
        }

        [DataMember] public string option_ios_version
        {
            get { return GetConfigValue(m_option_ios_version, "option_ios_version"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_version, false, "option_ios_version"); }
        }

        /// <summary>
        /// The same two helpers take int, bool, uint and string fields in this class, so the
        /// pattern does not change with the option's type.
        /// </summary>
        [DataMember] public int option_ios_build_number
        {
            get { return GetConfigValue(m_option_ios_build_number, "option_ios_build_number"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_build_number, false, "option_ios_build_number"); }
        }

        [DataMember] public string option_ios_output_dir
        {
            get { return GetConfigValue(m_option_ios_output_dir, "option_ios_output_dir"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_output_dir, false, "option_ios_output_dir"); }
        }

        /// <summary>
        /// Its field defaults to an empty string, while the other string options start with a
        /// non-empty value.
        /// </summary>
        [DataMember]
        public string option_ios_team_id
        {
            get { return GetConfigValue(m_option_ios_team_id, "option_ios_team_id"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_team_id, false, "option_ios_team_id"); }
        }

        /// <summary>
        /// The four orientation flags share the category key Inspector_Category_Orientation, and
        /// their fields all default to true, so each starts enabled on a new object.
        /// </summary>
        [DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait
        {
            get { return GetConfigValue(m_option_ios_orientation_portrait, "option_ios_orientation_portrait"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait, false, "option_ios_orientation_portrait"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait_flipped
        {
            get { return GetConfigValue(m_option_ios_orientation_portrait_flipped, "option_ios_orientation_portrait_flipped"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait_flipped, false, "option_ios_orientation_portrait_flipped"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape
        {
            get { return GetConfigValue(m_option_ios_orientation_landscape, "option_ios_orientation_landscape"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape, false, "option_ios_orientation_landscape"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape_flipped
        {
            get { return GetConfigValue(m_option_ios_orientation_landscape_flipped, "option_ios_orientation_landscape_flipped"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape_flipped, false, "option_ios_orientation_landscape_flipped"); }
        }

        /// <summary>
        /// Stored as a plain int that defaults to 2; nothing in this class interprets or limits the
        /// number.
        /// </summary>
        [DataMember]
        public int option_ios_devices
        {
            get { return GetConfigValue(m_option_ios_devices, "option_ios_devices"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_devices, false, "option_ios_devices"); }
        }

        #region Icons
        /// <summary>
        /// Icon properties use GetConfigOptionPath and SetConfigOptionPath, whose setter takes no
        /// flag argument, and their defaults are path templates starting with ${base_options_dir}.
        /// Every icon property here is also checked in GetAllFilePaths, so a new icon property
        /// needs a matching entry there.
        /// </summary>
        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_120
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_180
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_76
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_152
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_pro_app_167
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_60
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_20
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_80
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_120
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_40
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_80
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_58
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_87
        {
            get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_29
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_58
        {
            get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58"); }
        }

        [DataMember, Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_itunes_artwork_1024
        {
            get { return GetConfigOptionPath(m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024"); }
            set { SetConfigOptionPath(value, ref m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024"); }
        }

        #endregion Icons

        /// <summary>
        /// A uint value option defaulting to 0x000000FF; it is not a path, so GetAllFilePaths does
        /// not look at it.
        /// </summary>
        [DataMember]
        public uint option_ios_splashscreen_background_colour
        {
            get { return GetConfigValue(m_option_ios_splashscreen_background_colour, "option_ios_splashscreen_background_colour"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_splashscreen_background_colour, false, "option_ios_splashscreen_background_colour"); }
        }

        /// <summary>
        /// The two launchscreen images are path options like the icons, but GetAllFilePaths places
        /// them in a splash folder rather than under icons.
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
        /// Plain int defaulting to 0; this class gives its values no meaning or range.
        /// </summary>
        [DataMember]
        public int option_ios_launchscreen_fill
        {
            get { return GetConfigValue(m_option_ios_launchscreen_fill, "option_ios_launchscreen_fill"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_launchscreen_fill, false, "option_ios_launchscreen_fill"); }
        }

        [DataMember]
        public bool option_ios_interpolate_pixels
        {
            get { return GetConfigValue(m_option_ios_interpolate_pixels, "option_ios_interpolate_pixels"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_interpolate_pixels, false, "option_ios_interpolate_pixels"); }
        }

        [DataMember]
        public bool option_ios_half_ipad1_textures
        {
            get { return GetConfigValue(m_option_ios_half_ipad1_textures, "option_ios_half_ipad1_textures"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_half_ipad1_textures, false, "option_ios_half_ipad1_textures"); }
        }

        /// <summary>
        /// Like option_ios_launchscreen_fill, an int whose default is 0 and on which this class
        /// puts no range, so any int reaches the setter helper.
        /// </summary>
        [DataMember]
        public int option_ios_scale
        {
            get { return GetConfigValue(m_option_ios_scale, "option_ios_scale"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_scale, false, "option_ios_scale"); }
        }

        /// <summary>
        /// Kept as a string in width-by-height form with default 2048x2048; the class never parses
        /// or checks it.
        /// </summary>
        [DataMember]
        public string option_ios_texture_page
        {
            get { return GetConfigValue(m_option_ios_texture_page, "option_ios_texture_page"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_texture_page, false, "option_ios_texture_page"); }
        }
        
        [DataMember]
        public bool option_ios_defer_home_indicator
        {
            get { return GetConfigValue(m_option_ios_defer_home_indicator, "option_ios_defer_home_indicator"); }
            set { SetConfigValueAndThrowChange(value, ref m_option_ios_defer_home_indicator, false, "option_ios_defer_home_indicator"); }
        }

        /// <summary>
        /// Podfile options use the path helpers, but their defaults start with ${options_dir}
        /// rather than ${base_options_dir}. The placeholder swap in GetAllFilePaths therefore
        /// leaves those defaults unchanged. Upgrade resets this property for data older than 1.1.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_path
        {
            get { return GetConfigOptionPath(m_option_ios_podfile_path, "option_ios_podfile_path"); }
            set { SetConfigOptionPath(value, ref m_option_ios_podfile_path, "option_ios_podfile_path"); }
        }
        
        /// <summary>
        /// Upgrade writes this default both to the property and into the returned JSON for data
        /// older than 1.3.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_lock_path
        {
            get { return GetConfigOptionPath(m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path"); }
            set { SetConfigOptionPath(value, ref m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path"); }
        }

        #region Members

        /// <summary>
        /// Defaults for a new object. Placeholders such as ${base_options_dir} and ${options_dir}
        /// stay literal in these strings; this class only swaps one for the other inside
        /// GetAllFilePaths and never expands them.
        /// </summary>
        private string m_option_ios_display_name = "Created with GameMaker";
        private string m_option_ios_bundle_name = "com.company.game";
        private string m_option_ios_version = "1.0.0.0";
        /// <summary>
        /// The build number starts at 0, and nothing in this class increments it.
        /// </summary>
        private int m_option_ios_build_number = 0;
        private string m_option_ios_output_dir = "~/gamemakerstudio2";
        private string m_option_ios_team_id = "";

        private bool m_option_ios_orientation_portrait = true;
        private bool m_option_ios_orientation_portrait_flipped = true;
        private bool m_option_ios_orientation_landscape = true;
        private bool m_option_ios_orientation_landscape_flipped = true;

        private bool m_option_ios_defer_home_indicator = false;
        private int m_option_ios_devices = 2;

        // Icons
        private string m_option_ios_icon_iphone_app_120 = @"${base_options_dir}\ios\icons\app\iphone_120.png";
        /// <summary>
        /// Each icon default has the form ${base_options_dir}\ios\icons\group\file.png.
        /// GetAllFilePaths keeps only the file name and re-roots it under icons and the same group
        /// folder these defaults name, such as app or settings.
        /// </summary>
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

        // Splash screens
        private uint m_option_ios_splashscreen_background_colour = 0x000000FF;
        /// <summary>
        /// Launchscreen defaults sit under ios\splash. GetAllFilePaths re-roots them by file name
        /// under a splash folder, for example launchscreen-landscape.png.
        /// </summary>
        private string m_option_ios_launchscreen_image = @"${base_options_dir}\ios\splash\launchscreen.png";
        private string m_option_ios_launchscreen_image_landscape = @"${base_options_dir}\ios\splash\launchscreen-landscape.png";
        private int m_option_ios_launchscreen_fill = 0;
        private bool m_option_ios_interpolate_pixels = false;
        private bool m_option_ios_half_ipad1_textures = false;
        private int m_option_ios_scale = 0;

        private string m_option_ios_texture_page = "2048x2048";
        /// <summary>
        /// These two defaults are the same strings Upgrade assigns, so data upgraded from older
        /// versions ends with the same Podfile paths a new object starts with.
        /// </summary>
        private string m_option_ios_podfile_path = @"${options_dir}\ios\Podfile";
        private string m_option_ios_podfile_lock_path = @"${options_dir}\ios\Podfile.lock";
        #endregion

        #region File paths
        /// <summary>
        /// Builds the list of files this resource owns. The options file's path comes first. Then,
        /// for each splash, icon and Podfile option whose existence check passes, the method adds a
        /// path built from GetDirectory(null), a fixed subfolder and only the file name of the
        /// option's value. Failed checks are skipped silently, so the list may hold only the first
        /// path. Splash and icon options are tested in reverse of their declaration order and the
        /// two Podfiles last, which sets the order of the result.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            // path is the base member for the options file itself; it is the first entry even when
            // no other check passes.
            List<string> result = new List<string> { path };

            // Splash screens
            if (FileIO.CheckFileExists(option_ios_launchscreen_image_landscape.Replace("${base_options_dir}", "${options_dir}")))
            {
                // Worked case: the default
                // ${base_options_dir}\ios\splash\launchscreen-landscape.png is checked as
                // ${options_dir}\ios\splash\launchscreen-landscape.png. If that passes, the entry
                // is GetDirectory(null) combined with splash and launchscreen-landscape.png. The
                // check uses the full rewritten value but the entry uses only its file name, so a
                // file chosen elsewhere keeps its name under the fixed splash folder.
                result.Add(FileIO.PathCombine(GetDirectory(null), "splash", FileIO.GetFileName(option_ios_launchscreen_image_landscape))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_launchscreen_image.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "splash", FileIO.GetFileName(option_ios_launchscreen_image))); // Path relative to the options file
            }
            // Icons
            if (FileIO.CheckFileExists(option_ios_icon_itunes_artwork_1024.Replace("${base_options_dir}", "${options_dir}")))
            {
                // Icons take the same steps with a second folder level: icons plus the group, here
                // itunes.
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "itunes", FileIO.GetFileName(option_ios_icon_itunes_artwork_1024))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_58.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_58))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_29.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_29))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_87.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_87))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_58.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_58))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_80))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_40))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_120.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_120))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_80))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_40))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_20.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_20))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_60.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_60))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_40))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_pro_app_167.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_pro_app_167))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_152.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_152))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_76.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_76))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_180.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_180))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_120.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_120))); // Path relative to the options file
            }
            // Podfile defaults already start with ${options_dir}, so the Replace changes nothing
            // for them. Their entries go straight under GetDirectory(null) with no subfolder, for
            // example Podfile and Podfile.lock.
            if (FileIO.CheckFileExists(option_ios_podfile_path.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_ios_podfile_path))); // Path relative to the options file
            }
            if (FileIO.CheckFileExists( option_ios_podfile_lock_path.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_ios_podfile_lock_path))); // Path relative to the options file
            }
            // Each option adds at most one entry, so the result holds between 1 and 23 paths. Two
            // options whose file names map to the same folder give duplicate entries, and nothing
            // here removes them.
            return result;
        }
        #endregion

        #region Upgrade
        /// <summary>
        /// Parses the saved JSON text and applies each step whose threshold the loaded version is
        /// below. It then stamps the current version and returns the object re-serialised with the
        /// shared default settings. It reads loadedVersion but never sets it. Steps are cumulative:
        /// data at 1.0 runs both, 1.2 only the second and 1.3 neither, leaving only resourceVersion
        /// rewritten.
        /// </summary>
        public override string Upgrade(string _object)
        {
            // Parsing first means malformed text throws here, before any property of this object
            // is changed.
            JObject o = JObject.Parse(_object);

            if (loadedVersion < "1.1")
            {
                // For data older than 1.1, the in-memory Podfile path is reset to the same default
                // its field uses.
                option_ios_podfile_path = @"${options_dir}\ios\Podfile";
            }
            
            if (loadedVersion < "1.3")
            {
                option_ios_podfile_lock_path = @"${options_dir}\ios\Podfile.lock";
                // Setting the key through the JObject indexer adds it when absent and replaces any
                // saved value, so the returned JSON always carries this default after the step.
                o["option_ios_podfile_lock_path"] = @"${options_dir}\ios\Podfile.lock";
            }

            // Marks this object as current, matching the version the constructor sets.
            version = new SerialiseVersion(1, 3);
            // The resourceVersion field of the parsed JSON is rewritten here. Of the property
            // assignments above, only the Podfile.lock path is also written into the object o that
            // is serialised and returned.
            o["resourceVersion"] = resourceVersion.ToString();
            // The returned string is built from the parsed input, so every key of the saved data
            // survives apart from the two written above.
            return Newtonsoft.Json.JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
        }
        #endregion
    }
}
