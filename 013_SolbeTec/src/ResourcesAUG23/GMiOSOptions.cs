/*
 * Holds the iOS export settings of a project as a serialisable options object derived from
 * GMOptionsBase. Each public property wraps a private field that carries a default value, and
 * routes reads and writes through inherited helpers. Plain values go through GetConfigValue and
 * SetConfigValueAndThrowChange, while file paths go through GetConfigOptionPath and
 * SetConfigOptionPath, which also receive the property's own name. The constructor tags the object
 * as "iOS" at format 1.3, and Upgrade brings JSON saved at an older format forward to 1.3, both on
 * this object and in the returned text. GetAllFilePaths then reads the path properties back to
 * list each referenced file for which FileIO.CheckFileExists succeeds.
 */
using SolbeTec.Configurations;
using SolbeTec.Inspector23;
using System.Runtime.Serialization;
using Type = System.Type;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Marked as a data contract, so serialisers that honour DataContract, such as the
    /// Newtonsoft.Json used here, take only members marked DataMember. The private fields below are
    /// therefore reached only through their properties, and the property accessors run whenever the
    /// object is written or read.
    /// </summary>
    [DataContractAttribute]
    public class GMiOSOptions : GMOptionsBase
    {
        /// <summary>
        /// Each backing field's initialiser is the value a new options object starts with. No
        /// getter hands out its field directly; each one passes the field through an inherited
        /// getter helper.
        /// </summary>
        private string m_option_ios_display_name = "Created with GameMaker";
        private string m_option_ios_bundle_name = "com.company.game";
        private string m_option_ios_version = "1.0.0.0";
        private string m_option_ios_output_dir = "~/gamemakerstudio2";
        private string m_option_ios_team_id = "";
        private string m_option_ios_min_version = "10.0";
        private bool m_option_ios_cocoapods_checkbox = true;
        private bool m_option_ios_orientation_portrait = true;
        private bool m_option_ios_orientation_portrait_flipped = true;
        private bool m_option_ios_orientation_landscape = true;
        private bool m_option_ios_orientation_landscape_flipped = true;
        private int m_option_ios_devices = 2;
        private bool m_option_ios_defer_home_indicator = false;
        /// <summary>
        /// Icon and launch-screen defaults begin with the ${base_options_dir} macro.
        /// GetAllFilePaths rewrites that macro to ${options_dir} before checking whether the file
        /// exists, so these defaults are checked under ${options_dir} instead.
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
        private uint m_option_ios_splashscreen_background_colour = 0xFF;
        private string m_option_ios_launchscreen_image = @"${base_options_dir}\ios\splash\launchscreen.png";
        private string m_option_ios_launchscreen_image_landscape = @"${base_options_dir}\ios\splash\launchscreen-landscape.png";
        private int m_option_ios_launchscreen_fill = 0;
        private bool m_option_ios_interpolate_pixels = false;
        private bool m_option_ios_half_ipad1_textures = false;
        private int m_option_ios_scale = 0;
        /// <summary>
        /// Stored as text of the form width x height rather than as two numbers, and nothing in
        /// this class parses it.
        /// </summary>
        private string m_option_ios_texture_page = "2048x2048";
        /// <summary>
        /// Unlike the icon paths, the Podfile defaults already use ${options_dir}, so the macro
        /// rewrite in GetAllFilePaths leaves them unchanged. Upgrade writes these same strings when
        /// it fills them in for older data.
        /// </summary>
        private string m_option_ios_podfile_path = @"${options_dir}\ios\Podfile";
        private string m_option_ios_podfile_lock_path = @"${options_dir}\ios\Podfile.lock";

        /// <summary>
        /// This is the pattern for every non-path setting. The getter returns the backing field
        /// through GetConfigValue&lt;T&gt;, and the setter passes the new value and a reference to
        /// the field to SetConfigValueAndThrowChange&lt;T&gt;, which gets the field by ref so it
        /// can assign it itself.
        /// </summary>
        [DataMember]
        public string option_ios_display_name { get { return GetConfigValue<string>(m_option_ios_display_name); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_display_name); } }

        [DataMember]
        public string option_ios_bundle_name { get { return GetConfigValue<string>(m_option_ios_bundle_name); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_bundle_name); } }

        [DataMember]
        public string option_ios_version { get { return GetConfigValue<string>(m_option_ios_version); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_version); } }

        [DataMember]
        public string option_ios_output_dir { get { return GetConfigValue<string>(m_option_ios_output_dir); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_output_dir); } }

        [DataMember]
        public string option_ios_team_id { get { return GetConfigValue<string>(m_option_ios_team_id); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_team_id); } }

        [DataMember]
        public string option_ios_min_version { get { return GetConfigValue<string>(m_option_ios_min_version); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_min_version); } }

        [DataMember]
        public bool option_ios_cocoapods_checkbox { 
            get { return GetConfigValue<bool>(m_option_ios_cocoapods_checkbox); }
            set {SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_cocoapods_checkbox); }}

        /// <summary>
        /// Only the four orientation properties and the eighteen icon properties carry Inspectable,
        /// with one category key per group. The remaining settings are serialised but carry no such
        /// attribute.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait { 
            get { return GetConfigValue<bool>(m_option_ios_orientation_portrait); }
            set {SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_portrait); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_portrait_flipped { 
            get { return GetConfigValue<bool>(m_option_ios_orientation_portrait_flipped); } 
            set {SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_portrait_flipped); }}

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape { 
            get { return GetConfigValue<bool>(m_option_ios_orientation_landscape); } 
            set {SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_landscape);}}

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape_flipped { 
            get { return GetConfigValue<bool>(m_option_ios_orientation_landscape_flipped); } 
            set {SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_landscape_flipped); }}

        [DataMember]
        public int option_ios_devices { get { return GetConfigValue<int>(m_option_ios_devices); } set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_devices); } }

        [DataMember]
        public bool option_ios_defer_home_indicator { get { return GetConfigValue<bool>(m_option_ios_defer_home_indicator); } set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_defer_home_indicator); } }

        /// <summary>
        /// This is the pattern for every path setting. GetConfigOptionPath and SetConfigOptionPath
        /// receive the backing field plus a string that, in every case here, equals the property's
        /// own name, so renaming a property means changing that string to match.
        /// </summary>
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_120 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_120, "option_ios_icon_iphone_app_120"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_app_180 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_180, "option_ios_icon_iphone_app_180"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_76 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_76, "option_ios_icon_ipad_app_76"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_app_152 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_152, "option_ios_icon_ipad_app_152"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_pro_app_167 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_pro_app_167, "option_ios_icon_ipad_pro_app_167"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_40 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_40, "option_ios_icon_iphone_notification_40"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_notification_60 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_60, "option_ios_icon_iphone_notification_60"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_20 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_20, "option_ios_icon_ipad_notification_20"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_notification_40 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_40, "option_ios_icon_ipad_notification_40"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_80 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_80, "option_ios_icon_iphone_spotlight_80"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_spotlight_120 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_120, "option_ios_icon_iphone_spotlight_120"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_40 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_40, "option_ios_icon_ipad_spotlight_40"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_spotlight_80 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_80, "option_ios_icon_ipad_spotlight_80"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_58 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_58, "option_ios_icon_iphone_settings_58"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_iphone_settings_87 { get { return (GetConfigOptionPath(m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_87, "option_ios_icon_iphone_settings_87"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_29 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_29, "option_ios_icon_ipad_settings_29"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_ipad_settings_58 { get { return (GetConfigOptionPath(m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_58, "option_ios_icon_ipad_settings_58"); } }

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Icons")]
        public string option_ios_icon_itunes_artwork_1024 { get { return (GetConfigOptionPath(m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024")); } set { SetConfigOptionPath(value, ref m_option_ios_icon_itunes_artwork_1024, "option_ios_icon_itunes_artwork_1024"); } }

        /// <summary>
        /// A uint colour, stored through the plain value helpers rather than the path helpers.
        /// </summary>
        [DataMember]
        public uint option_ios_splashscreen_background_colour { get { return GetConfigValue<uint>(m_option_ios_splashscreen_background_colour); } set { SetConfigValueAndThrowChange<uint>(value, ref m_option_ios_splashscreen_background_colour); } }

        /// <summary>
        /// The launch-screen images use the path helpers like the icons but are not Inspectable.
        /// GetAllFilePaths lists them under a splash subfolder.
        /// </summary>
        [DataMember]
        public string option_ios_launchscreen_image { get { return (GetConfigOptionPath(m_option_ios_launchscreen_image, "option_ios_launchscreen_image")); } set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image, "option_ios_launchscreen_image"); } }

        [DataMember]
        public string option_ios_launchscreen_image_landscape { get { return (GetConfigOptionPath(m_option_ios_launchscreen_image_landscape, "option_ios_launchscreen_image_landscape")); } set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image_landscape, "option_ios_launchscreen_image_landscape"); } }

        [DataMember]
        public int option_ios_launchscreen_fill { get { return GetConfigValue<int>(m_option_ios_launchscreen_fill); } set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_launchscreen_fill); } }

        [DataMember]
        public bool option_ios_interpolate_pixels { get { return GetConfigValue<bool>(m_option_ios_interpolate_pixels); } set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_interpolate_pixels); } }

        [DataMember]
        public bool option_ios_half_ipad1_textures { get { return GetConfigValue<bool>(m_option_ios_half_ipad1_textures); } set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_half_ipad1_textures); } }

        [DataMember]
        public int option_ios_scale { get { return GetConfigValue<int>(m_option_ios_scale); } set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_scale); } }

        [DataMember]
        public string option_ios_texture_page { get { return GetConfigValue<string>(m_option_ios_texture_page); } set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_texture_page); } }

        /// <summary>
        /// Read by GetAllFilePaths, and also assigned by Upgrade for data older than 1.1.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_path { get { return (GetConfigOptionPath(m_option_ios_podfile_path, "option_ios_podfile_path")); } set { SetConfigOptionPath(value, ref m_option_ios_podfile_path, "option_ios_podfile_path"); } }

        /// <summary>
        /// Assigned by Upgrade for data older than 1.3, and written into the upgraded JSON at the
        /// same time.
        /// </summary>
        [DataMember]
        public string option_ios_podfile_lock_path { get { return (GetConfigOptionPath(m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path")); } set { SetConfigOptionPath(value, ref m_option_ios_podfile_lock_path, "option_ios_podfile_lock_path"); } }

        /// <summary>
        /// Calls the base constructor first and then sets the name and format version, so these two
        /// values replace whatever the base constructor leaves in them.
        /// </summary>
        public GMiOSOptions() : base()
        {
            mName = "iOS";
            // 1.3 is the newest format this class handles. Upgrade sets version to the same value,
            // so both places need changing together if the format moves on.
            version = new SerialiseVersion(1, 3);
        }


        /// <summary>
        /// Brings settings saved by an older format up to 1.3. The property setters update this
        /// object, while the returned text is the parsed input with the Podfile.lock path and
        /// resourceVersion replaced.
        /// </summary>
        public override string Upgrade(string _object)
        {
            // The input is parsed before any setting is touched, so malformed text makes
            // JObject.Parse throw a JsonReaderException while this object is still unchanged.
            JObject json = JObject.Parse(_object);

            // The checks are separate ifs, not else-if, so old data passes through every step
            // newer than it. Loaded 1.0 runs both blocks, 1.2 runs only the Podfile.lock block,
            // and 1.3 runs neither.
            if (loadedVersion < "1.1")
            {
                // Assigned through the property, so the setter helper stores it on this object.
                // The parsed JSON is not changed in this block.
                option_ios_podfile_path = @"${options_dir}\ios\Podfile";
            }

            if (loadedVersion < "1.3")
            {
                // The lock path is set twice: here on this object through its setter, and on the
                // next line in the JSON node of the same name, so the returned text carries the
                // new value too.
                option_ios_podfile_lock_path = @"${options_dir}\ios\Podfile.lock";
                json["option_ios_podfile_lock_path"] = @"${options_dir}\ios\Podfile.lock";
            }

            // Set after the upgrade steps, so the object reports the format the data now matches.
            version = new SerialiseVersion(1, 3);
            
            // resourceVersion comes from the base class. Its text form overwrites any
            // resourceVersion key the input had, or adds the key if it was missing, since the
            // JObject indexer creates absent properties.
            json["resourceVersion"] = resourceVersion.ToString();

            // The JObject is written with the shared JSONSerialiseInfo.DefaultSettings, so the
            // returned text follows those settings rather than the layout of the input string.
            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Builds the list of files this options object refers to: its own path first, then one
        /// entry per splash image, icon and Podfile whose file is found. Each entry is rebuilt as
        /// GetDirectory() plus a fixed subfolder plus only the setting's file name, so a setting
        /// pointing to another folder is still listed under opsDir. Nothing removes duplicates if
        /// two settings share a file name in the same subfolder.
        /// </summary>
        public override List<string> GetAllFilePaths()
        {
            // path comes from the base class and is always the first entry, even when none of the
            // asset checks below succeed.
            List<string> aFileList = new List<string>{ path };// Add the inherited files from the base GMOptions class

            // Read once and reused as the root of every entry below.
            string opsDir = GetDirectory();
            
            // Add splash
            if (FileIO.CheckFileExists(option_ios_launchscreen_image_landscape.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "splash", FileIO.GetFileName(option_ios_launchscreen_image_landscape)));

            // Worked example with the default value:
            // ${base_options_dir}\ios\splash\launchscreen.png is checked as
            // ${options_dir}\ios\splash\launchscreen.png, and if it is found the list gains opsDir
            // combined with splash and launchscreen.png. A null property value would make Replace
            // throw here.
            if (FileIO.CheckFileExists(option_ios_launchscreen_image.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "splash", FileIO.GetFileName(option_ios_launchscreen_image)));

            // Add Icons
            if (FileIO.CheckFileExists(option_ios_icon_itunes_artwork_1024.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "itunes", FileIO.GetFileName(option_ios_icon_itunes_artwork_1024)));

            // Icons are checked in this order: the 1024 artwork, then settings, spotlight,
            // notification and app, which is the reverse of their declaration order. The subfolder
            // name is hard-coded in each call rather than taken from the setting, so it must match
            // the icon's group.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_58.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_58)));
            
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_29.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_29)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_87.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_87)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_58.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_58)));

            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_80)));
            
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_40.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_40)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_120.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_120)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_80)));

            // With the defaults, the notification ipad_40.png and the spotlight ipad_40.png share
            // a file name but land in different subfolders, so they give two distinct entries. The
            // same holds for the iphone_120.png used by the app and spotlight groups.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_40.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_40)));
            
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_20.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_20)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_60.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_60)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_40.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_40)));

            if (FileIO.CheckFileExists(option_ios_icon_ipad_pro_app_167.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_pro_app_167)));
            
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_152.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_152)));
            
            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_76.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_76)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_180.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_180)));
            
            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_120.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_120)));

            // The Podfile entries go straight under opsDir with no subfolder. Their defaults
            // contain no ${base_options_dir}, so Replace changes nothing unless the setting was
            // given that macro.
            if (FileIO.CheckFileExists(option_ios_podfile_path.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, FileIO.GetFileName(option_ios_podfile_path)));

            // Checked last. For data upgraded from before 1.3, this value was set by Upgrade.
            if (FileIO.CheckFileExists(option_ios_podfile_lock_path.Replace("${base_options_dir}", "${options_dir}")))
                aFileList.Add(FileIO.PathCombine(opsDir, FileIO.GetFileName(option_ios_podfile_lock_path)));

            // The list always holds at least the path entry. With every check succeeding, it holds
            // 23 entries: path, 2 splash images, 18 icons and 2 Podfile files.
            return aFileList;
        }

    }

}
