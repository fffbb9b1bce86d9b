/*
 * Holds the iOS export settings for one project: each setting is a private field whose initializer
 * is its default, exposed as a serialized property whose getter and setter route through helpers
 * inherited from GMOptionsBase. The constructor names the set and stamps it with version 1.3.
 * Upgrade brings older saved JSON up to that version before the values are loaded. GetAllFilePaths
 * builds the list of files that belong to these settings: the settings file itself, plus each
 * image or Podfile whose per-project copy exists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	/// <summary>
	/// With DataContract applied, only members marked DataMember are serialized, and here those are
	/// the properties rather than the m_ fields. The JSON keys are therefore the property names,
	/// which is why Upgrade writes the key "option_ios_podfile_lock_path" spelled exactly like the
	/// property.
	/// </summary>
	[DataContract()]
    public class GMiOSOptions : GMOptionsBase
    {
		/// <summary>
		/// Each setting follows the same shape: the field initializer supplies the default, and the
		/// property is the only serialized view of it. A new setting needs both a backing field and
		/// a DataMember property, or it will not be saved.
		/// </summary>
		private string m_option_ios_display_name = "Created with GameMaker";
		[DataMember()]
		public string option_ios_display_name
		{
			// The stored field is passed into GetConfigValue and its result is what callers read,
			// so the property is not a bare field read; code in this class should go through the
			// property rather than the field.
			get { return GetConfigValue<string>(m_option_ios_display_name); }
			// The field is passed by ref, so SetConfigValueAndThrowChange is the code that assigns
			// it; writing the m_ field directly would skip whatever that method does with the
			// change.
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_display_name); }
		}

		private string m_option_ios_bundle_name = "com.company.game";
		[DataMember()]
		public string option_ios_bundle_name
		{
			get { return GetConfigValue<string>(m_option_ios_bundle_name); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_bundle_name); }
		}

		private string m_option_ios_version = "1.0.0.0";
		[DataMember()]
		public string option_ios_version
		{
			get { return GetConfigValue<string>(m_option_ios_version); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_version); }
		}

		/// <summary>
		/// The build number is an int kept apart from the dotted version string above; nothing in
		/// this class relates or checks the two.
		/// </summary>
		private int m_option_ios_build_number = 0;
		[DataMember()]
		public int option_ios_build_number
		{
			get { return GetConfigValue<int>(m_option_ios_build_number); }
			set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_build_number); }
		}

		/// <summary>
		/// The output directory goes through the plain value helpers, unlike the image and Podfile
		/// settings, so it does not get the GetConfigOptionPath handling. It is also not among the
		/// files gathered by GetAllFilePaths.
		/// </summary>
		private string m_option_ios_output_dir = "~/gamemakerstudio2";
		[DataMember()]
		public string option_ios_output_dir
		{
			get { return GetConfigValue<string>(m_option_ios_output_dir); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_output_dir); }
		}

		private string m_option_ios_team_id = "";
		[DataMember()]
		public string option_ios_team_id
		{
			get { return GetConfigValue<string>(m_option_ios_team_id); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_team_id); }
		}

		private string m_option_ios_min_version = "10.0";
		[DataMember()]
		public string option_ios_min_version
		{
			get { return GetConfigValue<string>(m_option_ios_min_version); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_min_version); }
		}

		private bool m_option_ios_cocoapods_checkbox = true;
		[DataMember()]
		public bool option_ios_cocoapods_checkbox
		{
			get { return GetConfigValue<bool>(m_option_ios_cocoapods_checkbox); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_cocoapods_checkbox); }
		}

		/// <summary>
		/// All four orientation flags default to true and carry the same Inspectable Category
		/// value. A new project therefore starts with every orientation enabled until one is turned
		/// off.
		/// </summary>
		private bool m_option_ios_orientation_portrait = true;
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_portrait
		{
			get { return GetConfigValue<bool>(m_option_ios_orientation_portrait); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_portrait); }
		}

		private bool m_option_ios_orientation_portrait_flipped = true;
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_portrait_flipped
		{
			get { return GetConfigValue<bool>(m_option_ios_orientation_portrait_flipped); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_portrait_flipped); }
		}

		private bool m_option_ios_orientation_landscape = true;
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_landscape
		{
			get { return GetConfigValue<bool>(m_option_ios_orientation_landscape); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_landscape); }
		}

		private bool m_option_ios_orientation_landscape_flipped = true;
        [DataMember()]
        [Inspectable(Category = "Inspector_Category_Orientation")]
        public bool option_ios_orientation_landscape_flipped
        {
            get { return GetConfigValue<bool>(m_option_ios_orientation_landscape_flipped); }
            set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_orientation_landscape_flipped); }
        }
		
		private int m_option_ios_devices = 2;
		[DataMember()]
		public int option_ios_devices
		{
			get { return GetConfigValue<int>(m_option_ios_devices); }
			set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_devices); }
		}

		private bool m_option_ios_defer_home_indicator = false;
		[DataMember()]
		public bool option_ios_defer_home_indicator
		{
			get { return GetConfigValue<bool>(m_option_ios_defer_home_indicator); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_defer_home_indicator); }
		}
		
		private bool m_option_ios_enable_broadcast = false;
		[DataMember()]
		public bool option_ios_enable_broadcast
		{
			get { return GetConfigValue<bool>(m_option_ios_enable_broadcast); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_enable_broadcast); }
		}

		
		private string m_option_ios_icon_iphone_app_120 = "${base_options_dir}\\ios\\icons\\app\\iphone_120.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_app_120
		{
			// Path-valued settings use GetConfigOptionPath and SetConfigOptionPath rather than
			// GetConfigValue and SetConfigValueAndThrowChange. Any new image setting should use
			// the same pair so it is handled like the other paths.
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_120); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_120); }
		}

		private string m_option_ios_icon_iphone_app_180 = "${base_options_dir}\\ios\\icons\\app\\iphone_180.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_app_180
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_180); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_180); }
		}

		private string m_option_ios_icon_ipad_app_76 = "${base_options_dir}\\ios\\icons\\app\\ipad_76.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_app_76
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_76); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_76); }
		}

		private string m_option_ios_icon_ipad_app_152 = "${base_options_dir}\\ios\\icons\\app\\ipad_152.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_app_152
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_152); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_152); }
		}

		private string m_option_ios_icon_ipad_pro_app_167 = "${base_options_dir}\\ios\\icons\\app\\ipad_pro_167.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_pro_app_167
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_pro_app_167); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_pro_app_167); }
		}

		/// <summary>
		/// Notification icons sit in the "notification" group; GetAllFilePaths must list them under
		/// the same folder name.
		/// </summary>
		private string m_option_ios_icon_iphone_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\iphone_40.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_notification_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_40); }
		}

		private string m_option_ios_icon_iphone_notification_60 = "${base_options_dir}\\ios\\icons\\notification\\iphone_60.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_notification_60
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_60); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_60); }
		}

		private string m_option_ios_icon_ipad_notification_20 = "${base_options_dir}\\ios\\icons\\notification\\ipad_20.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_notification_20
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_20); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_20); }
		}

		private string m_option_ios_icon_ipad_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\ipad_40.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_notification_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_40); }
		}

		/// <summary>
		/// Spotlight icons use the "spotlight" group; the iPhone and iPad sizes share that one
		/// folder.
		/// </summary>
		private string m_option_ios_icon_iphone_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_80.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_spotlight_80
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_80); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_80); }
		}

		private string m_option_ios_icon_iphone_spotlight_120 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_120.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_spotlight_120
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_120); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_120); }
		}

		private string m_option_ios_icon_ipad_spotlight_40 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_40.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_spotlight_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_40); }
		}

		private string m_option_ios_icon_ipad_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_80.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_spotlight_80
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_80); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_80); }
		}

		/// <summary>
		/// Settings icons use the "settings" group; the two 58 entries, one iPhone and one iPad,
		/// would share a folder but have different file names.
		/// </summary>
		private string m_option_ios_icon_iphone_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\iphone_58.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_settings_58
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_58); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_58); }
		}

		private string m_option_ios_icon_iphone_settings_87 = "${base_options_dir}\\ios\\icons\\settings\\iphone_87.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_settings_87
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_87); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_87); }
		}

		private string m_option_ios_icon_ipad_settings_29 = "${base_options_dir}\\ios\\icons\\settings\\ipad_29.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_settings_29
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_29); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_29); }
		}

		private string m_option_ios_icon_ipad_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\ipad_58.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_settings_58
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_58); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_58); }
		}

		/// <summary>
		/// The artwork image lives in an "itunes" group of its own; GetAllFilePaths passes "itunes"
		/// as its subfolder.
		/// </summary>
		private string m_option_ios_icon_itunes_artwork_1024 = "${base_options_dir}\\ios\\icons\\itunes\\itunes_1024.png";
		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_itunes_artwork_1024
		{
			get { return GetConfigOptionPath(m_option_ios_icon_itunes_artwork_1024); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_itunes_artwork_1024); }
		}

		private uint m_option_ios_splashscreen_background_colour = 0x000000FF;
		[DataMember()]
		public uint option_ios_splashscreen_background_colour
		{
			get { return GetConfigValue<uint>(m_option_ios_splashscreen_background_colour); }
			set { SetConfigValueAndThrowChange<uint>(value, ref m_option_ios_splashscreen_background_colour); }
		}

		/// <summary>
		/// Both launch screen images sit under ios\splash. GetAllFilePaths adds them under a
		/// "splash" subfolder of GetDirectory() rather than under "icons".
		/// </summary>
		private string m_option_ios_launchscreen_image = "${base_options_dir}\\ios\\splash\\launchscreen.png";
		[DataMember()]
		public string option_ios_launchscreen_image
		{
			get { return GetConfigOptionPath(m_option_ios_launchscreen_image); }
			set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image); }
		}

		private string m_option_ios_launchscreen_image_landscape = "${base_options_dir}\\ios\\splash\\launchscreen-landscape.png";
		[DataMember()]
		public string option_ios_launchscreen_image_landscape
		{
			get { return GetConfigOptionPath(m_option_ios_launchscreen_image_landscape); }
			set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image_landscape); }
		}
		
		private int m_option_ios_launchscreen_fill = 0;
		[DataMember()]
		public int option_ios_launchscreen_fill
		{
			get { return GetConfigValue<int>(m_option_ios_launchscreen_fill); }
			set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_launchscreen_fill); }
		}

		private bool m_option_ios_interpolate_pixels = false;
		[DataMember()]
		public bool option_ios_interpolate_pixels
		{
			get { return GetConfigValue<bool>(m_option_ios_interpolate_pixels); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_interpolate_pixels); }
		}

		private bool m_option_ios_half_ipad1_textures = false;
		[DataMember()]
		public bool option_ios_half_ipad1_textures
		{
			get { return GetConfigValue<bool>(m_option_ios_half_ipad1_textures); }
			set { SetConfigValueAndThrowChange<bool>(value, ref m_option_ios_half_ipad1_textures); }
		}
		
		private int m_option_ios_scale = 0;
		[DataMember()]
		public int option_ios_scale
		{
			get { return GetConfigValue<int>(m_option_ios_scale); }
			set { SetConfigValueAndThrowChange<int>(value, ref m_option_ios_scale); }
		}

		private string m_option_ios_texture_page = "2048x2048";
		[DataMember()]
		public string option_ios_texture_page
		{
			get { return GetConfigValue<string>(m_option_ios_texture_page); }
			set { SetConfigValueAndThrowChange<string>(value, ref m_option_ios_texture_page); }
		}

		/// <summary>
		/// The Podfile defaults start with "${options_dir}" rather than "${base_options_dir}". The
		/// Replace in GetAllFilePaths therefore leaves them unchanged, and Upgrade resets these
		/// settings to exactly these strings.
		/// </summary>
		private string m_option_ios_podfile_path = "${options_dir}\\ios\\Podfile";
		[DataMember()]
		public string option_ios_podfile_path
		{
			get { return GetConfigOptionPath(m_option_ios_podfile_path); }
			set { SetConfigOptionPath(value, ref m_option_ios_podfile_path); }
		}

		private string m_option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";
		[DataMember()]
		public string option_ios_podfile_lock_path
		{
			get { return GetConfigOptionPath(m_option_ios_podfile_lock_path); }
			set { SetConfigOptionPath(value, ref m_option_ios_podfile_lock_path); }
		}
		
		/// <summary>
		/// The base constructor runs first, and then the name and current version are set.
		/// </summary>
		public GMiOSOptions() : base()
		{
			mName = "iOS";
			// This version must match the one Upgrade writes. Raising it needs a new step in
			// Upgrade, or files saved at the old version will not receive the migration.
			version = new SerialiseVersion ( 1, 3 );
		}

		/// <summary>
		/// Takes the saved JSON text and returns rewritten text. It reads loadedVersion without
		/// setting it, so the caller must set loadedVersion before calling.
		/// </summary>
		public override string Upgrade(string _object)
		{
			// The text is parsed so that the version field can be rewritten. The Podfile path is set
			// through its property on this object only; the Podfile.lock path is also written into
			// the parsed text, so the saved value populated afterwards does not undo it.
			JObject theFile = JObject.Parse(_object);

			// The version checks are separate ifs, not else-if, so an old file runs every step it
			// needs in turn. A file at 1.0 runs both blocks, a file at 1.2 runs only the 1.3
			// block, and a file at 1.3 runs neither block.
			if(loadedVersion < "1.1")
			{
				// This step changes only the property on this object and leaves the parsed JSON as
				// it was.
				option_ios_podfile_path = "${options_dir}\\ios\\Podfile";
			}

			if(loadedVersion < "1.3")
			{
				// Both the property and the JSON key are set. The key string must match the
				// property name exactly, or the loaded value would not overwrite the stored one.
				option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";
				theFile["option_ios_podfile_lock_path"] = "${options_dir}\\ios\\Podfile.lock";
			}

			// This runs whether or not any step ran, so even an up-to-date file leaves with
			// version 1.3.
			version = new SerialiseVersion ( 1, 3 );
			// The value written is resourceVersion rendered as a string, stored under the
			// "resourceVersion" key of the parsed object.
			theFile["resourceVersion"] = resourceVersion.ToString();

			// The whole modified JObject, including untouched keys, is serialized back to text
			// with JSONSerialiseInfo.DefaultSettings.
			return JsonConvert.SerializeObject(theFile, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// Returns the settings file path followed by one entry for each path-valued setting whose
		/// per-project copy exists. That is 22 checks in all: 18 icons, 2 launch screens and 2
		/// Podfile paths, so the list holds between 1 and 23 entries.
		/// </summary>
		public override System.Collections.Generic.List<string> GetAllFilePaths()
        {
            // The settings file's own path is added unconditionally, so the result is never empty
            // even when no image file exists.
            var result = new System.Collections.Generic.List<string>
            {
                path
            };

            // The "${base_options_dir}" macro is swapped for "${options_dir}" so the check looks
            // at the per-project location. With the default value, the check is on
            // "${options_dir}\ios\splash\launchscreen-landscape.png", and a file that exists only
            // under the base directory adds nothing.
            if (FileIO.CheckFileExists(option_ios_launchscreen_image_landscape.Replace("${base_options_dir}", "${options_dir}")))
            {
                // The entry added is not the checked string. It is GetDirectory() combined with
                // "splash" and the file name taken from the setting, here
                // launchscreen-landscape.png, so a setting pointing at another file name
                // contributes that name under this folder.
                result.Add(FileIO.PathCombine(GetDirectory(), "splash", FileIO.GetFileName(option_ios_launchscreen_image_landscape)));
            }

            // The portrait launch screen follows the same check-then-add rule; the list holds the
            // landscape entry first and the portrait entry second.
            if (FileIO.CheckFileExists(option_ios_launchscreen_image.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "splash", FileIO.GetFileName(option_ios_launchscreen_image)));
            }

            // The subfolder arguments must mirror the group folder in the default string: "icons"
            // then "itunes" for the 1024 artwork. A mismatch would produce a path that differs
            // from the one checked.
            if (FileIO.CheckFileExists(option_ios_icon_itunes_artwork_1024.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "itunes", FileIO.GetFileName(option_ios_icon_itunes_artwork_1024)));
            }

            // From here to the app icons, each block pairs one setting with its group folder:
            // settings, then spotlight, then notification, then app. The order of these blocks
            // sets the order of the returned list.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_58.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_58)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_29.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_29)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_87.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_87)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_58.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_58)));
            }

            // Spotlight entries are combined under icons\spotlight, matching the defaults' group
            // folder.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_80)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_40)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_120.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_120)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_80)));
            }

            // Notification entries go under icons\notification; the iPad 20 and 40 and the iPhone
            // 40 and 60 each come from separate settings.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_40)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_20.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_20)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_60.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_60)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_40.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_40)));
            }

            // App icon entries go under icons\app, including the iPad Pro 167 image.
            if (FileIO.CheckFileExists(option_ios_icon_ipad_pro_app_167.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_pro_app_167)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_152.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_152)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_ipad_app_76.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_76)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_180.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_180)));
            }

            if (FileIO.CheckFileExists(option_ios_icon_iphone_app_120.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_120)));
            }

            // For the default Podfile value, the Replace changes nothing because the string
            // already uses "${options_dir}". The entry is placed directly under GetDirectory()
            // with no subfolder.
            if (FileIO.CheckFileExists(option_ios_podfile_path.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_ios_podfile_path)));
            }

            // The lock file is handled like the Podfile and, when present, is the last entry
            // added.
            if (FileIO.CheckFileExists(option_ios_podfile_lock_path.Replace("${base_options_dir}", "${options_dir}")))
            {
                result.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_ios_podfile_lock_path)));
            }

            // The list is returned in the order built: the settings file, the two launch screens,
            // the artwork, the icon groups, then the Podfile and lock file.
            return result;
        }
    }
}
