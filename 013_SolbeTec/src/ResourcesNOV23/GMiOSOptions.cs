/*
 * Holds the iOS build settings for a project as serialisable properties and migrates older saved
 * JSON forward to the current layout. Each public option wraps a private backing field whose
 * initializer is its default. Plain values go through the GMOptionsBase helpers GetConfigValue and
 * SetConfigValueAndThrowChange, and file paths go through GetConfigOptionPath and
 * SetConfigOptionPath. Upgrade rewrites a JSON string according to loadedVersion. GetAllFilePaths
 * lists the options file plus each referenced icon, splash and Podfile that exists under
 * ${options_dir}. A new file option is only listed there if a matching check is added to
 * GetAllFilePaths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// With DataContract on the class, Json.NET and DataContractSerializer write only members
	/// marked DataMember. The m_ backing fields are therefore not saved themselves; the public
	/// properties are.
	/// </summary>
	[DataContract]
	public class GMiOSOptions : GMOptionsBase
	{
		/// <summary>
		/// Sets the platform name and stamps format version 1.3. Upgrade ends by setting the same
		/// value, so the two must change together when the format changes.
		/// </summary>
		public GMiOSOptions()
		{
			mName = "iOS";
			version = new SerialiseVersion(1, 3);
		}

		/// <summary>
		/// Applies each migration step whose threshold is above loadedVersion, then returns the
		/// re-serialised JSON. Steps are cumulative and run in order: a file saved at 1.0 passes
		/// both the 1.1 and 1.3 checks, one at 1.2 passes only the 1.3 check, and one at 1.3 passes
		/// neither. The comparisons are against string literals, so they depend on how
		/// loadedVersion's type compares with a string.
		/// </summary>
		public override string Upgrade(string _object)
		{
			// JObject.Parse throws on text that is not a JSON object, so malformed input leaves
			// Upgrade as an exception.
			JObject obj = JObject.Parse(_object);

			if (loadedVersion < "1.1")
			{
				// Only the in-memory property is assigned here. obj is left as parsed, so the
				// returned JSON carries whatever podfile path the input held.
				option_ios_podfile_path = "${options_dir}\\ios\\Podfile";
			}

			if (loadedVersion < "1.3")	//	1.3 for bug fix
			{
				option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";
				// The value goes both to the property and into obj, so the default Podfile.lock
				// path reaches the returned JSON as well as this instance.
				obj["option_ios_podfile_lock_path"] = "${options_dir}\\ios\\Podfile.lock";
			}

			// After migration the instance reports version 1.3, the same value the constructor
			// sets.
			version = new SerialiseVersion(1, 3);
			// Writes the version into the JSON under resourceVersion, using resourceVersion's
			// string form. The JObject indexer replaces any value the input already held for that
			// key.
			obj["resourceVersion"] = resourceVersion.ToString();
			// Serialises the modified JObject with the shared JSONSerialiseInfo.DefaultSettings,
			// so the output formatting follows those settings rather than the input text.
			return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// These fields have no initializers, so they start at the type default: 0 for the ints and
		/// false for the bools. Those values are what a new instance reports for these options.
		/// </summary>
		private int m_option_ios_build_number;
		private bool m_option_ios_defer_home_indicator;
		private bool m_option_ios_enable_broadcast;
		private int m_option_ios_launchscreen_fill;
		private bool m_option_ios_interpolate_pixels;
		private bool m_option_ios_half_ipad1_textures;
		private int m_option_ios_scale;

		/// <summary>
		/// Initialised string and bool fields hold the defaults a new instance reports until a
		/// setter or deserialisation changes them.
		/// </summary>
		private string m_option_ios_display_name = "Created with GameMaker";
		private string m_option_ios_bundle_name = "com.company.game";
		private string m_option_ios_version = "1.0.0.0";
		private string m_option_ios_output_dir = "~/gamemakerstudio2";
		private string m_option_ios_team_id = "";
		private string m_option_ios_min_version = "10.0";
		private bool m_option_ios_cocoapods_checkbox = true;

		/// <summary>
		/// Value options follow one pattern. The getter reads through GetConfigValue, and the
		/// setter passes the backing field by ref to SetConfigValueAndThrowChange, which writes it.
		/// Assigning an m_ field directly skips that helper.
		/// </summary>
		[DataMember]
		public string option_ios_display_name
		{
			get { return GetConfigValue(m_option_ios_display_name); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_display_name); }
		}

		[DataMember]
		public string option_ios_bundle_name
		{
			get { return GetConfigValue(m_option_ios_bundle_name); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_bundle_name); }
		}

		[DataMember]
		public string option_ios_version
		{
			get { return GetConfigValue(m_option_ios_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_version); }
		}


		[DataMember]
		public int option_ios_build_number
		{
			get { return GetConfigValue(m_option_ios_build_number); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_build_number); }
		}

		[DataMember]
		public string option_ios_output_dir
		{
			get { return GetConfigValue(m_option_ios_output_dir); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_output_dir); }
		}

		[DataMember]
		public string option_ios_team_id
		{
			get { return GetConfigValue(m_option_ios_team_id); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_team_id); }
		}

		[DataMember]
		public string option_ios_min_version
		{
			get { return GetConfigValue(m_option_ios_min_version); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_min_version); }
		}

		/// <summary>
		/// Defaults to true, unlike the bool fields declared earlier, which start false.
		/// </summary>
		[DataMember]
		public bool option_ios_cocoapods_checkbox
		{
			get { return GetConfigValue(m_option_ios_cocoapods_checkbox); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_cocoapods_checkbox); }
		}

		// Orientations

		private bool m_option_ios_orientation_portrait = true;
		/// <summary>
		/// Together with the portrait flag just above, all four orientation flags default to true.
		/// </summary>
		private bool m_option_ios_orientation_portrait_flipped = true;
		private bool m_option_ios_orientation_landscape = true;
		private bool m_option_ios_orientation_landscape_flipped = true;
		private int m_option_ios_devices = 2;

		/// <summary>
		/// The four orientation properties carry Inspectable with the
		/// Inspector_Category_Orientation key. option_ios_devices below has no Inspectable
		/// attribute.
		/// </summary>
		[DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_portrait
		{
			get { return GetConfigValue(m_option_ios_orientation_portrait); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_portrait_flipped
		{
			get { return GetConfigValue(m_option_ios_orientation_portrait_flipped); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_portrait_flipped); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_landscape
		{
			get { return GetConfigValue(m_option_ios_orientation_landscape); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Orientation")]
		public bool option_ios_orientation_landscape_flipped
		{
			get { return GetConfigValue(m_option_ios_orientation_landscape_flipped); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_orientation_landscape_flipped); }
		}

		[DataMember]
		public int option_ios_devices
		{
			get { return GetConfigValue(m_option_ios_devices); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_devices); }
		}



		// Icons

		private string m_option_ios_icon_iphone_app_120 = "${base_options_dir}\\ios\\icons\\app\\iphone_120.png";
		/// <summary>
		/// Icon defaults sit under ${base_options_dir}\ios\icons, with one subfolder per kind: app,
		/// notification, spotlight, settings and itunes. GetAllFilePaths uses the same subfolder
		/// names when it builds its entries.
		/// </summary>
		private string m_option_ios_icon_iphone_app_180 = "${base_options_dir}\\ios\\icons\\app\\iphone_180.png";
		private string m_option_ios_icon_ipad_app_76 = "${base_options_dir}\\ios\\icons\\app\\ipad_76.png";
		private string m_option_ios_icon_ipad_app_152 = "${base_options_dir}\\ios\\icons\\app\\ipad_152.png";
		private string m_option_ios_icon_ipad_pro_app_167 = "${base_options_dir}\\ios\\icons\\app\\ipad_pro_167.png";
		private string m_option_ios_icon_iphone_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\iphone_40.png";
		private string m_option_ios_icon_iphone_notification_60 = "${base_options_dir}\\ios\\icons\\notification\\iphone_60.png";
		private string m_option_ios_icon_ipad_notification_20 = "${base_options_dir}\\ios\\icons\\notification\\ipad_20.png";
		private string m_option_ios_icon_ipad_notification_40 = "${base_options_dir}\\ios\\icons\\notification\\ipad_40.png";
		private string m_option_ios_icon_iphone_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_80.png";
		private string m_option_ios_icon_iphone_spotlight_120 = "${base_options_dir}\\ios\\icons\\spotlight\\iphone_120.png";
		private string m_option_ios_icon_ipad_spotlight_40 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_40.png";
		private string m_option_ios_icon_ipad_spotlight_80 = "${base_options_dir}\\ios\\icons\\spotlight\\ipad_80.png";
		private string m_option_ios_icon_iphone_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\iphone_58.png";
		private string m_option_ios_icon_iphone_settings_87 = "${base_options_dir}\\ios\\icons\\settings\\iphone_87.png";
		private string m_option_ios_icon_ipad_settings_29 = "${base_options_dir}\\ios\\icons\\settings\\ipad_29.png";
		private string m_option_ios_icon_ipad_settings_58 = "${base_options_dir}\\ios\\icons\\settings\\ipad_58.png";
		private string m_option_ios_icon_itunes_artwork_1024 = "${base_options_dir}\\ios\\icons\\itunes\\itunes_1024.png";

		/// <summary>
		/// File-path options go through GetConfigOptionPath and SetConfigOptionPath rather than the
		/// value helpers used by plain strings such as option_ios_output_dir. New path options
		/// should use the path helpers so they match the rest.
		/// </summary>
		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_app_120
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_120); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_120); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_app_180
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_app_180); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_app_180); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_app_76
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_76); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_76); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_app_152
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_app_152); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_app_152); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_pro_app_167
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_pro_app_167); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_pro_app_167); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_notification_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_40); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_notification_60
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_notification_60); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_notification_60); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_notification_20
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_20); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_20); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_notification_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_notification_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_notification_40); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_spotlight_80
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_80); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_80); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_spotlight_120
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_spotlight_120); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_spotlight_120); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_spotlight_40
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_40); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_40); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_spotlight_80
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_spotlight_80); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_spotlight_80); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_settings_58
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_58); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_58); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_iphone_settings_87
		{
			get { return GetConfigOptionPath(m_option_ios_icon_iphone_settings_87); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_iphone_settings_87); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_settings_29
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_29); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_29); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_ipad_settings_58
		{
			get { return GetConfigOptionPath(m_option_ios_icon_ipad_settings_58); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_ipad_settings_58); }
		}

		[DataMember, Inspectable(Category = "Inspector_Category_Icons")]
		public string option_ios_icon_itunes_artwork_1024
		{
			get { return GetConfigOptionPath(m_option_ios_icon_itunes_artwork_1024); }
			set { SetConfigOptionPath(value, ref m_option_ios_icon_itunes_artwork_1024); }
		}
		// Splash

		private uint m_option_ios_splashscreen_background_colour = 0xFF;

		/// <summary>
		/// The uint default is read and written through the value helpers, not the path helpers.
		/// </summary>
		[DataMember]
		public uint option_ios_splashscreen_background_colour
		{
			get { return GetConfigValue(m_option_ios_splashscreen_background_colour); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_splashscreen_background_colour); }
		}

		/// <summary>
		/// Splash image defaults live under ${base_options_dir}\ios\splash. GetAllFilePaths maps
		/// both images into a splash subfolder of GetDirectory().
		/// </summary>
		private string m_option_ios_launchscreen_image = "${base_options_dir}\\ios\\splash\\launchscreen.png";
		private string m_option_ios_launchscreen_image_landscape = "${base_options_dir}\\ios\\splash\\launchscreen-landscape.png";

		/// <summary>
		/// The texture page size is held as a single string in the form 2048x2048.
		/// </summary>
		private string m_option_ios_texture_page = "2048x2048";

		#region Getters and setters

		/// <summary>
		/// The launch screen images are path options but, unlike the icons, carry no Inspectable
		/// attribute.
		/// </summary>
		[DataMember]
		public string option_ios_launchscreen_image
		{
			get { return GetConfigOptionPath(m_option_ios_launchscreen_image); }
			set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image); }
		}

		[DataMember]
		public string option_ios_launchscreen_image_landscape
		{
			get { return GetConfigOptionPath(m_option_ios_launchscreen_image_landscape); }
			set { SetConfigOptionPath(value, ref m_option_ios_launchscreen_image_landscape); }
		}

		/// <summary>
		/// Like the other ints without initializers, the fill option defaults to 0.
		/// </summary>
		[DataMember]
		public int option_ios_launchscreen_fill
		{
			get { return GetConfigValue(m_option_ios_launchscreen_fill); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_launchscreen_fill); }
		}

		[DataMember]
		public bool option_ios_interpolate_pixels
		{
			get { return GetConfigValue(m_option_ios_interpolate_pixels); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_interpolate_pixels); }
		}

		[DataMember]
		public bool option_ios_half_ipad1_textures
		{
			get { return GetConfigValue(m_option_ios_half_ipad1_textures); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_half_ipad1_textures); }
		}

		[DataMember]
		public int option_ios_scale
		{
			get { return GetConfigValue(m_option_ios_scale); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_scale); }
		}


		/// <summary>
		/// Although it is a string, this option goes through the value helpers, like
		/// option_ios_output_dir, rather than the path helpers.
		/// </summary>
		[DataMember]
		public string option_ios_texture_page
		{
			get { return GetConfigValue(m_option_ios_texture_page); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_texture_page); }
		}


		[DataMember]
		public bool option_ios_defer_home_indicator
		{
			get { return GetConfigValue(m_option_ios_defer_home_indicator); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_defer_home_indicator); }
		}

		[DataMember]
		public bool option_ios_enable_broadcast
		{
			get { return GetConfigValue(m_option_ios_enable_broadcast); }
			set { SetConfigValueAndThrowChange(value, ref m_option_ios_enable_broadcast); }
		}

		#endregion

		#region Getters and setters


		/// <summary>
		/// The Podfile defaults start from ${options_dir} rather than ${base_options_dir}, so the
		/// placeholder swap in GetAllFilePaths leaves them unchanged.
		/// </summary>
		private string m_option_ios_podfile_path = "${options_dir}\\ios\\Podfile";

		[DataMember]
		public string option_ios_podfile_path
		{
			get { return GetConfigOptionPath(m_option_ios_podfile_path); }
			set { SetConfigOptionPath(value, ref m_option_ios_podfile_path); }
		}

		/// <summary>
		/// Matches the value Upgrade writes for files older than 1.3, so migrated and new instances
		/// get the same lock path.
		/// </summary>
		private string m_option_ios_podfile_lock_path = "${options_dir}\\ios\\Podfile.lock";

		[DataMember]
		public string option_ios_podfile_lock_path
		{
			get { return GetConfigOptionPath(m_option_ios_podfile_lock_path); }
			set { SetConfigOptionPath(value, ref m_option_ios_podfile_lock_path); }
		}

		#endregion

		/// <summary>
		/// Returns the options file path followed by the project-local copy of each splash, icon
		/// and Podfile option whose file exists. Each check swaps ${base_options_dir} for
		/// ${options_dir} in the option's value and tests that path. The added entry is built from
		/// GetDirectory(), a fixed subfolder and only the option's file name, not the option's own
		/// directory. Missing files are skipped without error, so the list always holds at least
		/// path. Duplicates are not removed when two options share a file name and subfolder.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			List<string> ret = new List<string>
			{
				path,
			};

			// Example: the default landscape splash
			// ${base_options_dir}\ios\splash\launchscreen-landscape.png is checked as
			// ${options_dir}\ios\splash\launchscreen-landscape.png. If that file exists, the entry
			// added is GetDirectory() combined with splash and launchscreen-landscape.png.
			if (FileIO.CheckFileExists(option_ios_launchscreen_image_landscape.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "splash", FileIO.GetFileName(option_ios_launchscreen_image_landscape) }));
			}
			// The portrait splash uses the same swap and check and lands in the same splash
			// subfolder.
			if (FileIO.CheckFileExists(option_ios_launchscreen_image.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "splash", FileIO.GetFileName(option_ios_launchscreen_image) }));
			}
			// The itunes artwork maps to icons\itunes, two levels below GetDirectory(), matching
			// the folder in its default path.
			if (FileIO.CheckFileExists(option_ios_icon_itunes_artwork_1024.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "itunes", FileIO.GetFileName(option_ios_icon_itunes_artwork_1024) }));
			}

			// Settings icons all map to icons\settings. The order of the checks here sets the
			// order of entries in the returned list.
			if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_58.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_58) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_ipad_settings_29.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_ipad_settings_29) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_87.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_87) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_settings_58.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "settings", FileIO.GetFileName(option_ios_icon_iphone_settings_58) }));
			}

			// Spotlight icons map to icons\spotlight, one entry per option found.
			if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_80) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_ipad_spotlight_40.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_ipad_spotlight_40) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_120.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_120) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_spotlight_80.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "spotlight", FileIO.GetFileName(option_ios_icon_iphone_spotlight_80) }));
			}

			// Notification icons map to icons\notification, one entry per option found.
			if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_40.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_40) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_ipad_notification_20.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_ipad_notification_20) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_60.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_60) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_notification_40.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "notification", FileIO.GetFileName(option_ios_icon_iphone_notification_40) }));
			}

			// App icons map to icons\app. For example, an ipad_pro_167.png found under
			// ${options_dir}\ios\icons\app yields GetDirectory() combined with icons, app and
			// ipad_pro_167.png.
			if (FileIO.CheckFileExists(option_ios_icon_ipad_pro_app_167.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_pro_app_167) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_ipad_app_152.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_152) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_ipad_app_76.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_ipad_app_76) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_app_180.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_180) }));
			}
			if (FileIO.CheckFileExists(option_ios_icon_iphone_app_120.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), "icons", "app", FileIO.GetFileName(option_ios_icon_iphone_app_120) }));
			}
			// The Podfile default already uses ${options_dir}, so Replace has no effect on it. A
			// user-set value under ${base_options_dir} would still be swapped.
			if (FileIO.CheckFileExists(option_ios_podfile_path.Replace("${base_options_dir}", "${options_dir}")))
			{
				// Podfile entries take no subfolder and sit directly under GetDirectory().
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), FileIO.GetFileName(option_ios_podfile_path) }));
			}
			if (FileIO.CheckFileExists(option_ios_podfile_lock_path.Replace("${base_options_dir}", "${options_dir}")))
			{
				ret.Add(FileIO.PathCombine(new string[] { GetDirectory(), FileIO.GetFileName(option_ios_podfile_lock_path) }));
			}

			// ret lists path first, then the splash, itunes, settings, spotlight, notification and
			// app entries, then the Podfile pair. Each entry is present only if its existence
			// check passed.
			return ret;
		}
	}
}
