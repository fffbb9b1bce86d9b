/*
 * Holds the HTML5 export settings as serializable properties, each backed by a private field that
 * carries its initial value. Reads pass the stored field through the inherited GetConfigValue, or
 * through GetConfigOptionPath for the icon and splash paths. Writes go through
 * SetConfigValueAndThrowChange, or SetConfigOptionPath for those paths, with the field passed by
 * ref so the base method can assign it. GetAllFilePaths lists the options file's own path, then
 * adds the icon and splash image when they exist under the options directory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Globals;
using SolbeTec.Inspector23LTS22;
using SolbeTec.JSON;

namespace SolbeTec.ResourcesLTS22
{
	/// <summary>
	/// With DataContract, only the DataMember properties are serialized, not the m_ fields, so
	/// loading and saving run through the property accessors and their base-class helpers.
	/// </summary>
	[DataContract()]
	public class GMHtml5Options : GMOptionsBase
	{
		#region Misc
		/// <summary>
		/// Initial value of the browser title, kept until a setter assigns another.
		/// </summary>
		private string m_option_html5_browser_title = "Created with GameMaker";
		#endregion Misc

		[DataMember()]
		public string option_html5_browser_title
		{
			// Returns what GetConfigValue yields for the stored field, which need not be the raw
			// field itself.
			get { return GetConfigValue(m_option_html5_browser_title); }
			set
			{
				// Passes the field by ref so the base method can store the new value; every setter
				// of a non-path option in this class passes false as the last argument.
				SetConfigValueAndThrowChange(value, ref m_option_html5_browser_title, false);
			}
		}

		#region Misc
		private string m_option_html5_version = "1.0.0.0";
		#endregion Misc

		[DataMember()]
		public string option_html5_version
		{
			get { return GetConfigValue(m_option_html5_version); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_version, false);
			}
		}

		#region Misc
		private string m_option_html5_foldername = "html5game";
		#endregion Misc

		[DataMember()]
		public string option_html5_foldername
		{
			get { return GetConfigValue(m_option_html5_foldername); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_foldername, false);
			}
		}

		#region Misc
		private string m_option_html5_outputname = "index.html";
		#endregion Misc

		[DataMember()]
		public string option_html5_outputname
		{
			get { return GetConfigValue(m_option_html5_outputname); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_outputname, false);
			}
		}

		#region Misc
		/// <summary>
		/// The default holds the ${base_options_dir} placeholder, which GetAllFilePaths swaps for
		/// ${options_dir} before checking whether the file exists.
		/// </summary>
		private string m_option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
		#endregion Misc

		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Splash")]
		public string option_html5_splash_png
		{
			// Path options use GetConfigOptionPath and SetConfigOptionPath rather than the plain
			// value helpers; only this splash path and the icon path do so here.
			get { return GetConfigOptionPath(m_option_html5_splash_png); }
			set { SetConfigOptionPath(value, ref m_option_html5_splash_png); }
		}

		#region Misc
		/// <summary>
		/// No initializer, so the splash starts disabled (false).
		/// </summary>
		private bool m_option_html5_usesplash;
		#endregion Misc

		[DataMember()]
		[Inspectable(Category = "Inspector_Category_Splash")]
		public bool option_html5_usesplash
		{
			get { return GetConfigValue(m_option_html5_usesplash); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_usesplash, false);
			}
		}

		#region Misc
		private bool m_option_html5_outputdebugtoconsole = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_outputdebugtoconsole
		{
			get { return GetConfigValue(m_option_html5_outputdebugtoconsole); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_outputdebugtoconsole, false);
			}
		}

		#region Misc
		private bool m_option_html5_display_cursor = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_display_cursor
		{
			get { return GetConfigValue(m_option_html5_display_cursor); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_display_cursor, false);
			}
		}

		#region Misc
		private bool m_option_html5_localrunalert = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_localrunalert
		{
			get { return GetConfigValue(m_option_html5_localrunalert); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_localrunalert, false);
			}
		}

		#region Misc
		/// <summary>
		/// An empty string is the initial value; the same holds for the loading bar, JS prepend and
		/// the ID and name fields below.
		/// </summary>
		private string m_option_html5_index = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_index
		{
			get { return GetConfigValue(m_option_html5_index); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_index, false);
			}
		}

		#region Misc
		private string m_option_html5_loadingbar = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_loadingbar
		{
			get { return GetConfigValue(m_option_html5_loadingbar); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_loadingbar, false);
			}
		}

		#region Misc
		private string m_option_html5_jsprepend = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_jsprepend
		{
			get { return GetConfigValue(m_option_html5_jsprepend); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_jsprepend, false);
			}
		}

		/// <summary>
		/// Like the splash image, the default icon path starts under ${base_options_dir};
		/// GetAllFilePaths reads it through the property, so it sees the GetConfigOptionPath
		/// result.
		/// </summary>
		private string m_option_html5_icon = "${base_options_dir}\\html5\\fav.ico";

		[DataMember()]
		public string option_html5_icon
		{
			get { return GetConfigOptionPath(m_option_html5_icon); }
			set { SetConfigOptionPath(value, ref m_option_html5_icon); }
		}


		#region Misc
		private bool m_option_html5_allow_fullscreen = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_allow_fullscreen
		{
			get { return GetConfigValue(m_option_html5_allow_fullscreen); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_allow_fullscreen, false);
			}
		}

		#region Misc
		private bool m_option_html5_interpolate_pixels = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_interpolate_pixels
		{
			get { return GetConfigValue(m_option_html5_interpolate_pixels); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_interpolate_pixels, false);
			}
		}

		#region Misc
		private bool m_option_html5_centregame;
		#endregion Misc

		[DataMember()]
		public bool option_html5_centregame
		{
			get { return GetConfigValue(m_option_html5_centregame); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_centregame, false);
			}
		}

		#region Misc
		private bool m_option_html5_usebuiltinparticles = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_usebuiltinparticles
		{
			get { return GetConfigValue(m_option_html5_usebuiltinparticles); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinparticles, false);
			}
		}

		#region Misc
		private bool m_option_html5_usebuiltinfont = true;
		#endregion Misc

		[DataMember()]
		public bool option_html5_usebuiltinfont
		{
			get { return GetConfigValue(m_option_html5_usebuiltinfont); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinfont, false);
			}
		}

		#region Misc
		/// <summary>
		/// Integer option starting at 2; its value is only stored and passed through the helpers
		/// here, not checked against a range.
		/// </summary>
		private int m_option_html5_webgl = 2;
		#endregion Misc

		[DataMember()]
		public int option_html5_webgl
		{
			get { return GetConfigValue(m_option_html5_webgl); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_webgl, false);
			}
		}

		#region Misc
		/// <summary>
		/// No initializer, so this starts at 0.
		/// </summary>
		private int m_option_html5_scale;
		#endregion Misc

		[DataMember()]
		public int option_html5_scale
		{
			get { return GetConfigValue(m_option_html5_scale); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_scale, false);
			}
		}

		#region Misc
		/// <summary>
		/// Kept as text such as "2048x2048"; nothing here splits it into width and height.
		/// </summary>
		private string m_option_html5_texture_page = "2048x2048";
		#endregion Misc

		[DataMember()]
		public string option_html5_texture_page
		{
			get { return GetConfigValue(m_option_html5_texture_page); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_texture_page, false);
			}
		}

		#region Misc
		private bool m_option_html5_use_facebook;
		#endregion Misc

		[DataMember()]
		public bool option_html5_use_facebook
		{
			get { return GetConfigValue(m_option_html5_use_facebook); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_use_facebook, false);
			}
		}

		#region Misc
		private string m_option_html5_facebook_id = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_facebook_id
		{
			get { return GetConfigValue(m_option_html5_facebook_id); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_id, false);
			}
		}

		#region Misc
		private string m_option_html5_facebook_app_display_name = ""; 
		#endregion Misc

		[DataMember()]
		public string option_html5_facebook_app_display_name
		{
			get { return GetConfigValue(m_option_html5_facebook_app_display_name); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_app_display_name, false);
			}
		}

		#region Misc
		private bool m_option_html5_flurry_enable;
		#endregion Misc

		[DataMember()]
		public bool option_html5_flurry_enable
		{
			get { return GetConfigValue(m_option_html5_flurry_enable); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_enable, false);
			}
		}

		#region Misc
		private string m_option_html5_flurry_id = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_flurry_id
		{
			get { return GetConfigValue(m_option_html5_flurry_id); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_id, false);
			}
		}

		#region Misc
		private bool m_option_html5_google_analytics_enable;
		#endregion Misc

		[DataMember()]
		public bool option_html5_google_analytics_enable
		{
			get { return GetConfigValue(m_option_html5_google_analytics_enable); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_google_analytics_enable, false);
			}
		}

		#region Misc
		private string m_option_html5_google_tracking_id = "";
		#endregion Misc

		[DataMember()]
		public string option_html5_google_tracking_id
		{
			get { return GetConfigValue(m_option_html5_google_tracking_id); }
			set
			{
				SetConfigValueAndThrowChange(value, ref m_option_html5_google_tracking_id, false);
			}
		}


		/// <summary>
		/// Sets the inherited mName to "HTML5"; all option defaults come from the field
		/// initializers above.
		/// </summary>
		public GMHtml5Options()
		{
			mName = "HTML5";
		}

		/// <summary>
		/// Returns one to three entries in a fixed order: the options path, then the icon, then the
		/// splash image. For each file, the property value has ${base_options_dir} replaced by
		/// ${options_dir} before FileIO.CheckFileExists. A value without that placeholder is
		/// checked unchanged. For a found file, only its file name is combined with GetDirectory().
		/// Example: the default icon value is checked as "${options_dir}\html5\fav.ico", and if
		/// that exists, GetDirectory() joined with "fav.ico" is added.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			// The inherited path is always the first entry, whether or not either image exists.
			List<string> result = new List<string>() { path };

			if (FileIO.CheckFileExists(option_html5_icon.Replace("${base_options_dir}", "${options_dir}")))
			{
				result.Add(FileIO.PathCombine(GetDirectory(),FileIO.GetFileName(option_html5_icon)));
			}

			// The splash check runs even when option_html5_usesplash is false, so the image is
			// listed whenever the file exists.
			if (FileIO.CheckFileExists(option_html5_splash_png.Replace("${base_options_dir}", "${options_dir}")))
			{
				result.Add(FileIO.PathCombine(GetDirectory(),FileIO.GetFileName(option_html5_splash_png)));
			}

			// The list is newly built on each call, so callers can change it without touching the
			// options.
			return result;
		}
	}
}
