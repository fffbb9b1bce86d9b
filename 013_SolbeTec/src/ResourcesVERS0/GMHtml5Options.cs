/*
 * Holds the HTML5 export settings as a serializable options object derived from GMOptionsBase.
 * Each setting is a private backing field with an initializer default, exposed through a
 * DataMember property. Plain values read and write through GetConfigValue and
 * SetConfigValueAndThrowChange, keyed by the property's own name, while the two file-path settings
 * (splash image and icon) go through GetConfigOptionPath and SetConfigOptionPath instead.
 * GetAllFilePaths builds the list of files tied to this object: its own path, plus the icon and
 * splash image when they are found on disk. The constructor only sets the display name; every
 * other value starts from the field initializers.
 */
namespace SolbeTec.Resources
{
	using SolbeTec.Inspector;
	using System.Runtime.Serialization;
	using System.Collections.Generic;
	/// <summary>
	/// DataContract means only members marked DataMember are serialized, so every property below
	/// carries that attribute and the m_ backing fields are not written out directly.
	/// </summary>
	[DataContract]
	public class GMHtml5Options : GMOptionsBase
	{
		/// <summary>
		/// Initializers are the defaults a new object starts with. Field initializers run before
		/// the constructor body, so they are already set when mName is assigned.
		/// </summary>
		private string						m_option_html5_browser_title				= "Created with GameMaker";
		private string						m_option_html5_version						= "1.0.0.0";
		private string						m_option_html5_foldername					= "html5game";
		private string						m_option_html5_outputname					= "index.html";
		/// <summary>
		/// The default path starts with the ${base_options_dir} token rather than a real directory.
		/// GetAllFilePaths swaps that token for ${options_dir} before testing whether the file
		/// exists.
		/// </summary>
		private string						m_option_html5_splash_png					= "${base_options_dir}\\html5\\splash.png";
		private bool						m_option_html5_usesplash					= false;
		private bool						m_option_html5_outputdebugtoconsole			= true;
		private bool						m_option_html5_display_cursor				= true;
		private bool						m_option_html5_localrunalert				= true;
		/// <summary>
		/// Empty string is the starting value for several text settings here (index, loading bar,
		/// prepended script and the service IDs below).
		/// </summary>
		private string						m_option_html5_index						= "";
		private string						m_option_html5_loadingbar					= "";
		private string						m_option_html5_jsprepend					= "";
		/// <summary>
		/// Like the splash default, the icon default is written with the ${base_options_dir} token,
		/// so it goes through the same token swap in GetAllFilePaths.
		/// </summary>
		private string						m_option_html5_icon							= "${base_options_dir}\\html5\\fav.ico";
		private bool						m_option_html5_allow_fullscreen				= true;
		private bool						m_option_html5_interpolate_pixels			= true;
		private bool						m_option_html5_centregame					= false;
		private bool						m_option_html5_usebuiltinparticles			= true;
		private bool						m_option_html5_usebuiltinfont				= true;
		/// <summary>
		/// Stored as a plain int with default 2. The setter accepts any int, since this class does
		/// no range check.
		/// </summary>
		private int							m_option_html5_webgl						= 2;
		private int							m_option_html5_scale						= 0;
		/// <summary>
		/// Texture page size is kept as a single "width x height" string rather than two numbers,
		/// so any parsing happens outside this class.
		/// </summary>
		private string						m_option_html5_texture_page					= "2048x2048";
		private bool						m_option_html5_use_facebook					= false;
		private string						m_option_html5_facebook_id					= "";
		private string						m_option_html5_facebook_app_display_name	= "";
		private bool						m_option_html5_flurry_enable				= false;
		private string						m_option_html5_flurry_id					= "";
		private bool						m_option_html5_google_analytics_enable		= false;
		private string						m_option_html5_google_tracking_id			= "";

		/// <summary>
		/// Every plain property follows this one pattern. The getter hands GetConfigValue&lt;T&gt;
		/// the backing field plus the property name, and the setter hands
		/// SetConfigValueAndThrowChange the new value, the field by ref, false and the same name.
		/// Using nameof keeps that key string in step with the property if it is renamed.
		/// </summary>
		[DataMember] public string option_html5_browser_title					{ get => GetConfigValue<string>(m_option_html5_browser_title, nameof(option_html5_browser_title));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_browser_title, false, nameof(option_html5_browser_title)); }
		[DataMember] public string option_html5_version							{ get => GetConfigValue<string>(m_option_html5_version, nameof(option_html5_version));																set => SetConfigValueAndThrowChange(value, ref m_option_html5_version, false, nameof(option_html5_version)); }
		[DataMember] public string option_html5_foldername						{ get => GetConfigValue<string>(m_option_html5_foldername, nameof(option_html5_foldername));														set => SetConfigValueAndThrowChange(value, ref m_option_html5_foldername, false, nameof(option_html5_foldername)); }
		[DataMember] public string option_html5_outputname						{ get => GetConfigValue<string>(m_option_html5_outputname, nameof(option_html5_outputname));														set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputname, false, nameof(option_html5_outputname)); }
		/// <summary>
		/// Unlike the plain settings, this path property uses GetConfigOptionPath and
		/// SetConfigOptionPath. The Inspectable attribute puts it under the
		/// "Inspector_Category_Splash" category key, which it shares with option_html5_usesplash.
		/// </summary>
		[DataMember][Inspectable(Category = "Inspector_Category_Splash")] public string option_html5_splash_png					{ get => GetConfigOptionPath(m_option_html5_splash_png, nameof(option_html5_splash_png));										set => SetConfigOptionPath(value, ref m_option_html5_splash_png, nameof(option_html5_splash_png)); }
		[DataMember][Inspectable(Category = "Inspector_Category_Splash")] public bool option_html5_usesplash					{ get => GetConfigValue<bool>(m_option_html5_usesplash, nameof(option_html5_usesplash));															set => SetConfigValueAndThrowChange(value, ref m_option_html5_usesplash, false, nameof(option_html5_usesplash)); }
		[DataMember] public bool option_html5_outputdebugtoconsole				{ get => GetConfigValue<bool>(m_option_html5_outputdebugtoconsole, nameof(option_html5_outputdebugtoconsole));											set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputdebugtoconsole, false, nameof(option_html5_outputdebugtoconsole)); }
		[DataMember] public bool option_html5_display_cursor					{ get => GetConfigValue<bool>(m_option_html5_display_cursor, nameof(option_html5_display_cursor));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_display_cursor, false, nameof(option_html5_display_cursor)); }
		[DataMember] public bool option_html5_localrunalert						{ get => GetConfigValue<bool>(m_option_html5_localrunalert, nameof(option_html5_localrunalert));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_localrunalert, false, nameof(option_html5_localrunalert)); }
		[DataMember] public string option_html5_index							{ get => GetConfigValue<string>(m_option_html5_index, nameof(option_html5_index));																	set => SetConfigValueAndThrowChange(value, ref m_option_html5_index, false, nameof(option_html5_index)); }
		[DataMember] public string option_html5_loadingbar						{ get => GetConfigValue<string>(m_option_html5_loadingbar, nameof(option_html5_loadingbar));														set => SetConfigValueAndThrowChange(value, ref m_option_html5_loadingbar, false, nameof(option_html5_loadingbar)); }
		[DataMember] public string option_html5_jsprepend						{ get => GetConfigValue<string>(m_option_html5_jsprepend, nameof(option_html5_jsprepend));															set => SetConfigValueAndThrowChange(value, ref m_option_html5_jsprepend, false, nameof(option_html5_jsprepend)); }
		/// <summary>
		/// Uses the same path-specific getter and setter as the splash image but has no Inspectable
		/// attribute. It is one of only two values GetAllFilePaths inspects.
		/// </summary>
		[DataMember] public string option_html5_icon							{ get => GetConfigOptionPath(m_option_html5_icon, nameof(option_html5_icon));																		set => SetConfigOptionPath(value, ref m_option_html5_icon, nameof(option_html5_icon)); }
		[DataMember] public bool option_html5_allow_fullscreen					{ get => GetConfigValue<bool>(m_option_html5_allow_fullscreen, nameof(option_html5_allow_fullscreen));												set => SetConfigValueAndThrowChange(value, ref m_option_html5_allow_fullscreen, false, nameof(option_html5_allow_fullscreen)); }
		[DataMember] public bool option_html5_interpolate_pixels				{ get => GetConfigValue<bool>(m_option_html5_interpolate_pixels, nameof(option_html5_interpolate_pixels));											set => SetConfigValueAndThrowChange(value, ref m_option_html5_interpolate_pixels, false, nameof(option_html5_interpolate_pixels)); }
		[DataMember] public bool option_html5_centregame						{ get => GetConfigValue<bool>(m_option_html5_centregame, nameof(option_html5_centregame));															set => SetConfigValueAndThrowChange(value, ref m_option_html5_centregame, false, nameof(option_html5_centregame)); }
		[DataMember] public bool option_html5_usebuiltinparticles				{ get => GetConfigValue<bool>(m_option_html5_usebuiltinparticles, nameof(option_html5_usebuiltinparticles));										set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinparticles, false, nameof(option_html5_usebuiltinparticles)); }
		[DataMember] public bool option_html5_usebuiltinfont					{ get => GetConfigValue<bool>(m_option_html5_usebuiltinfont, nameof(option_html5_usebuiltinfont));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinfont, false, nameof(option_html5_usebuiltinfont)); }
		/// <summary>
		/// Generic type argument int matches the backing field's type. Changing one without the
		/// other would not compile, because the setter passes the field by ref.
		/// </summary>
		[DataMember] public int option_html5_webgl								{ get => GetConfigValue<int>(m_option_html5_webgl, nameof(option_html5_webgl));																		set => SetConfigValueAndThrowChange(value, ref m_option_html5_webgl, false, nameof(option_html5_webgl)); }
		[DataMember] public int	option_html5_scale								{ get => GetConfigValue<int>(m_option_html5_scale, nameof(option_html5_scale));																		set => SetConfigValueAndThrowChange(value, ref m_option_html5_scale, false, nameof(option_html5_scale)); }
		[DataMember] public string option_html5_texture_page					{ get => GetConfigValue<string>(m_option_html5_texture_page, nameof(option_html5_texture_page));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_texture_page, false, nameof(option_html5_texture_page)); }
		[DataMember] public bool option_html5_use_facebook						{ get => GetConfigValue<bool>(m_option_html5_use_facebook, nameof(option_html5_use_facebook));														set => SetConfigValueAndThrowChange(value, ref m_option_html5_use_facebook, false, nameof(option_html5_use_facebook)); }
		[DataMember] public string option_html5_facebook_id						{ get => GetConfigValue<string>(m_option_html5_facebook_id, nameof(option_html5_facebook_id));														set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_id, false, nameof(option_html5_facebook_id)); }
		[DataMember] public string option_html5_facebook_app_display_name		{ get => GetConfigValue<string>(m_option_html5_facebook_app_display_name, nameof(option_html5_facebook_app_display_name));							set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_app_display_name, false, nameof(option_html5_facebook_app_display_name)); }
		[DataMember] public bool option_html5_flurry_enable						{ get => GetConfigValue<bool>(m_option_html5_flurry_enable, nameof(option_html5_flurry_enable));													set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_enable, false, nameof(option_html5_flurry_enable)); }
		[DataMember] public string option_html5_flurry_id						{ get => GetConfigValue<string>(m_option_html5_flurry_id, nameof(option_html5_flurry_id));															set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_id, false, nameof(option_html5_flurry_id)); }
		[DataMember] public bool option_html5_google_analytics_enable			{ get => GetConfigValue<bool>(m_option_html5_google_analytics_enable, nameof(option_html5_google_analytics_enable));									set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_analytics_enable, false, nameof(option_html5_google_analytics_enable)); }
		[DataMember] public string option_html5_google_tracking_id				{ get => GetConfigValue<string>(m_option_html5_google_tracking_id, nameof(option_html5_google_tracking_id));										set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_tracking_id, false, nameof(option_html5_google_tracking_id)); }

		/// <summary>
		/// The list always starts with the inherited path. The icon and splash image are each added
		/// only when their file exists, and the icon comes before the splash image.
		/// </summary>
		public override List<string>	GetAllFilePaths()
		{
			List<string>	result = new List<string>() { path };

			// The test reads the value through the property getter, then replaces
			// ${base_options_dir} with ${options_dir}. For the default
			// "${base_options_dir}\html5\fav.ico", the test runs on
			// "${options_dir}\html5\fav.ico". Replace is an exact, case-sensitive match, so a
			// value without that token is checked unchanged.
			if (FileIO.CheckFileExists(option_html5_icon.Replace(@"${base_options_dir}", @"${options_dir}")))
			{
				// The added entry is not the path just tested. It is the bare file name joined
				// onto GetDirectory(null), so the default icon contributes "<that
				// directory>\fav.ico".
				result.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_icon)));
			}

			// Same check as for the icon, with the same token swap: the default
			// "${base_options_dir}\html5\splash.png" is tested as
			// "${options_dir}\html5\splash.png".
			if (FileIO.CheckFileExists(option_html5_splash_png.Replace(@"${base_options_dir}", @"${options_dir}")))
			{
				// As with the icon, only the file name is kept. "splash.png" is joined onto
				// GetDirectory(null), dropping the html5 subfolder from the tested path.
				result.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_splash_png)));
			}

			return result;
		}



		/// <summary>
		/// Only the display name is set here. Every option value already holds its initializer
		/// default by the time this body runs.
		/// </summary>
		public GMHtml5Options()
		{
			mName = "HTML5";
		}
	}
}
