/*
 * Holds a fixed set of option values (strings, flags, one int and one BuildVersion) as a
 * data-contract model. Each value lives in a private field and is read and written through the
 * base model's configuration layer, under a key equal to the property name. Setters act only when
 * the model is neither locked nor deleted and the value really changes, then raise a change
 * notification under the same key. Copy and OverwriteWithModel take raw field values from another
 * instance of this type; Copy raises change events, while OverwriteWithModel collects
 * ModelPropertyChange records. Finalise and FixDeprecatedValues repair blank or missing values
 * before handing on to the base class, and the controller and view are built lazily on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SystemCollections = System.Collections;
using SystemDiagnostics = System.Diagnostics;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Only members tagged DataMember belong to the data contract, so the private fields are
	/// reached only through their option properties.
	/// </summary>
	[DataContract()]
	public class GMMacOptions_Model : GMOptionsBase_Model
	{
		/// <summary>
		/// Parsed anew from the literal on each read. The two non-cloning constructors store it in
		/// m_mvcversion; the cloning constructor does not assign it.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		// Private fields

		private string				m_option_mac_display_name			= "Created with GameMaker Studio 2";
		/// <summary>
		/// The field initialisers are the fallback values handed to GetConfigProperty in each
		/// getter. The signing identity, category, icon and splash defaults are repeated as
		/// literals in Finalise and FixDeprecatedValues, so a change to one of those defaults must
		/// be made in both places.
		/// </summary>
		private string				m_option_mac_app_id					= "com.company.game";
		/// <summary>
		/// Starts as a freshly constructed BuildVersion rather than null, so a new model never
		/// passes a null fallback to GetConfigProperty for this key.
		/// </summary>
		private BuildVersion		m_option_mac_version				= new BuildVersion();
		/// <summary>
		/// Kept as plain text; nothing in this class expands the leading tilde.
		/// </summary>
		private string				m_option_mac_output_dir				= "~/gamemakerstudio2";
		private string				m_option_mac_team_id				= "";
		/// <summary>
		/// Finalise writes this same literal back if the identity is found empty.
		/// </summary>
		private string				m_option_mac_signing_identity		= "Developer ID Application:";
		private string				m_option_mac_copyright				= "";
		/// <summary>
		/// The ${base_options_dir} token stays as literal text in the stored value, and
		/// FixDeprecatedValues passes the stored string unchanged to FileSystem.FileExists.
		/// </summary>
		private string				m_option_mac_splash_png				= "${base_options_dir}\\mac\\splash\\splash.png";
		private string				m_option_mac_icon_png				= "${base_options_dir}\\mac\\icons\\1024.png";
		/// <summary>
		/// Flags without an initialiser start false, and m_option_mac_scale starts at 0.
		/// </summary>
		private bool				m_option_mac_menu_dock;
		private bool				m_option_mac_display_cursor			= true;
		private bool				m_option_mac_start_fullscreen;
		private bool				m_option_mac_allow_fullscreen;
		private bool				m_option_mac_interpolate_pixels		= true;
		private bool				m_option_mac_vsync;
		private bool				m_option_mac_resize_window;
		private bool				m_option_mac_enable_retina;
		private int					m_option_mac_scale;
		/// <summary>
		/// Held as a free-form string; this class neither parses nor validates it.
		/// </summary>
		private string				m_option_mac_texture_page			= "2048x2048";
		private bool				m_option_mac_build_app_store;
		private bool				m_option_mac_allow_incoming_network;
		private bool				m_option_mac_allow_outgoing_network;
		/// <summary>
		/// Finalise restores this literal when the category is empty.
		/// </summary>
		private string				m_option_mac_app_category			= "Games";
		private bool				m_option_mac_enable_steam;
		private bool				m_option_mac_disable_sandbox;
		private bool				m_option_mac_apple_sign_in;
		/// <summary>
		/// Empty by default, and unlike the signing identity and category, Finalise does not
		/// restore it when empty.
		/// </summary>
		private string				m_option_mac_min_version			= "";


		// Property accessors
		public GMMacOptions_Controller controller
		{
			// The first read calls CreateController, which stores the result of CreateAccess in
			// m_controller; later reads reuse that object.
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				// The as-cast gives null rather than throwing if m_controller holds some other
				// type.
				return m_controller as GMMacOptions_Controller;
			}
		}

		/// <summary>
		/// Built lazily in the same way as the controller, through CreateView on first read.
		/// </summary>
		public GMMacOptions_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return m_view as GMMacOptions_View;
			}
		}

		/// <summary>
		/// Always returns the base options type, whatever the runtime type of the instance is.
		/// </summary>
		public System.Type parentType
		{
			get { return typeof(GMOptionsBase_Model); }
		}

		/// <summary>
		/// Returns this same instance typed as its base class; no separate parent object exists.
		/// </summary>
		public GMOptionsBase_Model parent
		{
			get { return this; }
		}

		/// <summary>
		/// Every option property follows the same pattern. The getter asks GetConfigProperty for
		/// the value under a key equal to the property name, passes the field as the fallback, and
		/// casts the object it gets back. The setter does nothing when the model is locked or
		/// deleted, or when ComparePropertyValue finds the new value equal to what the getter
		/// currently returns. Otherwise SetConfigProperty writes the value, with the field passed
		/// by ref, and Throw_OnChange raises a notification under the same key. Renaming a property
		/// means changing all three string keys together.
		/// </summary>
		[DataMember()]
		public string option_mac_display_name
		{
			get { return (string)GetConfigProperty("option_mac_display_name", m_option_mac_display_name); }
			set 
			{
				// A write to a locked or deleted model is dropped silently, with no exception and
				// no event.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_display_name)) 
				{
					SetConfigProperty("option_mac_display_name", value, ref m_option_mac_display_name);
					Throw_OnChange("option_mac_display_name");
				}
			}
		}

		[DataMember()]
		public string option_mac_app_id
		{
			get { return (string)GetConfigProperty("option_mac_app_id", m_option_mac_app_id); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_app_id)) 
				{
					SetConfigProperty("option_mac_app_id", value, ref m_option_mac_app_id);
					Throw_OnChange("option_mac_app_id");
				}
			}
		}

		[DataMember()]
		public BuildVersion option_mac_version
		{
			// The cast throws InvalidCastException if the config layer returns an object of
			// another type for this key.
			get { return (BuildVersion)GetConfigProperty("option_mac_version", m_option_mac_version); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_version)) 
				{
					SetConfigProperty("option_mac_version", value, ref m_option_mac_version);
					Throw_OnChange("option_mac_version");
				}
			}
		}

		[DataMember()]
		public string option_mac_output_dir
		{
			get { return (string)GetConfigProperty("option_mac_output_dir", m_option_mac_output_dir); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_output_dir)) 
				{
					SetConfigProperty("option_mac_output_dir", value, ref m_option_mac_output_dir);
					Throw_OnChange("option_mac_output_dir");
				}
			}
		}

		[DataMember()]
		public string option_mac_team_id
		{
			get { return (string)GetConfigProperty("option_mac_team_id", m_option_mac_team_id); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_team_id)) 
				{
					SetConfigProperty("option_mac_team_id", value, ref m_option_mac_team_id);
					Throw_OnChange("option_mac_team_id");
				}
			}
		}

		[DataMember()]
		public string option_mac_signing_identity
		{
			get { return (string)GetConfigProperty("option_mac_signing_identity", m_option_mac_signing_identity); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_signing_identity)) 
				{
					SetConfigProperty("option_mac_signing_identity", value, ref m_option_mac_signing_identity);
					Throw_OnChange("option_mac_signing_identity");
				}
			}
		}

		[DataMember()]
		public string option_mac_copyright
		{
			get { return (string)GetConfigProperty("option_mac_copyright", m_option_mac_copyright); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_copyright)) 
				{
					SetConfigProperty("option_mac_copyright", value, ref m_option_mac_copyright);
					Throw_OnChange("option_mac_copyright");
				}
			}
		}

		[DataMember()]
		public string option_mac_splash_png
		{
			get { return (string)GetConfigProperty("option_mac_splash_png", m_option_mac_splash_png); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_splash_png)) 
				{
					SetConfigProperty("option_mac_splash_png", value, ref m_option_mac_splash_png);
					Throw_OnChange("option_mac_splash_png");
				}
			}
		}

		[DataMember()]
		public string option_mac_icon_png
		{
			get { return (string)GetConfigProperty("option_mac_icon_png", m_option_mac_icon_png); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_icon_png)) 
				{
					SetConfigProperty("option_mac_icon_png", value, ref m_option_mac_icon_png);
					Throw_OnChange("option_mac_icon_png");
				}
			}
		}

		[DataMember()]
		public bool option_mac_menu_dock
		{
			// Casting object to bool unboxes, so the value found under this key must be a boxed
			// bool; a null or a boxed value of another type would throw here.
			get { return (bool)GetConfigProperty("option_mac_menu_dock", m_option_mac_menu_dock); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_menu_dock)) 
				{
					SetConfigProperty("option_mac_menu_dock", value, ref m_option_mac_menu_dock);
					Throw_OnChange("option_mac_menu_dock");
				}
			}
		}

		[DataMember()]
		public bool option_mac_display_cursor
		{
			get { return (bool)GetConfigProperty("option_mac_display_cursor", m_option_mac_display_cursor); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_display_cursor)) 
				{
					SetConfigProperty("option_mac_display_cursor", value, ref m_option_mac_display_cursor);
					Throw_OnChange("option_mac_display_cursor");
				}
			}
		}

		[DataMember()]
		public bool option_mac_start_fullscreen
		{
			get { return (bool)GetConfigProperty("option_mac_start_fullscreen", m_option_mac_start_fullscreen); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_start_fullscreen)) 
				{
					SetConfigProperty("option_mac_start_fullscreen", value, ref m_option_mac_start_fullscreen);
					Throw_OnChange("option_mac_start_fullscreen");
				}
			}
		}

		[DataMember()]
		public bool option_mac_allow_fullscreen
		{
			get { return (bool)GetConfigProperty("option_mac_allow_fullscreen", m_option_mac_allow_fullscreen); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_allow_fullscreen)) 
				{
					SetConfigProperty("option_mac_allow_fullscreen", value, ref m_option_mac_allow_fullscreen);
					Throw_OnChange("option_mac_allow_fullscreen");
				}
			}
		}

		[DataMember()]
		public bool option_mac_interpolate_pixels
		{
			get { return (bool)GetConfigProperty("option_mac_interpolate_pixels", m_option_mac_interpolate_pixels); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_interpolate_pixels)) 
				{
					SetConfigProperty("option_mac_interpolate_pixels", value, ref m_option_mac_interpolate_pixels);
					Throw_OnChange("option_mac_interpolate_pixels");
				}
			}
		}

		[DataMember()]
		public bool option_mac_vsync
		{
			get { return (bool)GetConfigProperty("option_mac_vsync", m_option_mac_vsync); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_vsync)) 
				{
					SetConfigProperty("option_mac_vsync", value, ref m_option_mac_vsync);
					Throw_OnChange("option_mac_vsync");
				}
			}
		}

		[DataMember()]
		public bool option_mac_resize_window
		{
			get { return (bool)GetConfigProperty("option_mac_resize_window", m_option_mac_resize_window); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_resize_window)) 
				{
					SetConfigProperty("option_mac_resize_window", value, ref m_option_mac_resize_window);
					Throw_OnChange("option_mac_resize_window");
				}
			}
		}

		[DataMember()]
		public bool option_mac_enable_retina
		{
			get { return (bool)GetConfigProperty("option_mac_enable_retina", m_option_mac_enable_retina); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_enable_retina)) 
				{
					SetConfigProperty("option_mac_enable_retina", value, ref m_option_mac_enable_retina);
					Throw_OnChange("option_mac_enable_retina");
				}
			}
		}

		[DataMember()]
		public int option_mac_scale
		{
			// The same unboxing rule applies: the stored value must be a boxed int, so a long or a
			// double under this key would throw.
			get { return (int)GetConfigProperty("option_mac_scale", m_option_mac_scale); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_scale)) 
				{
					SetConfigProperty("option_mac_scale", value, ref m_option_mac_scale);
					Throw_OnChange("option_mac_scale");
				}
			}
		}

		[DataMember()]
		public string option_mac_texture_page
		{
			get { return (string)GetConfigProperty("option_mac_texture_page", m_option_mac_texture_page); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_texture_page)) 
				{
					SetConfigProperty("option_mac_texture_page", value, ref m_option_mac_texture_page);
					Throw_OnChange("option_mac_texture_page");
				}
			}
		}

		[DataMember()]
		public bool option_mac_build_app_store
		{
			get { return (bool)GetConfigProperty("option_mac_build_app_store", m_option_mac_build_app_store); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_build_app_store)) 
				{
					SetConfigProperty("option_mac_build_app_store", value, ref m_option_mac_build_app_store);
					Throw_OnChange("option_mac_build_app_store");
				}
			}
		}

		[DataMember()]
		public bool option_mac_allow_incoming_network
		{
			get { return (bool)GetConfigProperty("option_mac_allow_incoming_network", m_option_mac_allow_incoming_network); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_allow_incoming_network)) 
				{
					SetConfigProperty("option_mac_allow_incoming_network", value, ref m_option_mac_allow_incoming_network);
					Throw_OnChange("option_mac_allow_incoming_network");
				}
			}
		}

		[DataMember()]
		public bool option_mac_allow_outgoing_network
		{
			get { return (bool)GetConfigProperty("option_mac_allow_outgoing_network", m_option_mac_allow_outgoing_network); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_allow_outgoing_network)) 
				{
					SetConfigProperty("option_mac_allow_outgoing_network", value, ref m_option_mac_allow_outgoing_network);
					Throw_OnChange("option_mac_allow_outgoing_network");
				}
			}
		}

		[DataMember()]
		public string option_mac_app_category
		{
			get { return (string)GetConfigProperty("option_mac_app_category", m_option_mac_app_category); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_app_category)) 
				{
					SetConfigProperty("option_mac_app_category", value, ref m_option_mac_app_category);
					Throw_OnChange("option_mac_app_category");
				}
			}
		}

		[DataMember()]
		public bool option_mac_enable_steam
		{
			get { return (bool)GetConfigProperty("option_mac_enable_steam", m_option_mac_enable_steam); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_enable_steam)) 
				{
					SetConfigProperty("option_mac_enable_steam", value, ref m_option_mac_enable_steam);
					Throw_OnChange("option_mac_enable_steam");
				}
			}
		}

		[DataMember()]
		public bool option_mac_disable_sandbox
		{
			get { return (bool)GetConfigProperty("option_mac_disable_sandbox", m_option_mac_disable_sandbox); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_disable_sandbox)) 
				{
					SetConfigProperty("option_mac_disable_sandbox", value, ref m_option_mac_disable_sandbox);
					Throw_OnChange("option_mac_disable_sandbox");
				}
			}
		}

		[DataMember()]
		public bool option_mac_apple_sign_in
		{
			get { return (bool)GetConfigProperty("option_mac_apple_sign_in", m_option_mac_apple_sign_in); }
			set 
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_apple_sign_in)) 
				{
					SetConfigProperty("option_mac_apple_sign_in", value, ref m_option_mac_apple_sign_in);
					Throw_OnChange("option_mac_apple_sign_in");
				}
			}
		}

		[DataMember()]
		public string option_mac_min_version
		{
			get { return (string)GetConfigProperty("option_mac_min_version", m_option_mac_min_version); }
			set
			{
				// Like the other setters, this one compares against the property getter, so a
				// config override is taken into account.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_mac_min_version))
				{
					// The field is passed by ref so that SetConfigProperty can write it directly.
					SetConfigProperty("option_mac_min_version", value, ref m_option_mac_min_version);
					Throw_OnChange("option_mac_min_version");
				}
			}
		}

		/// <summary>
		/// Sets the model name and the current version; all option fields keep their initialiser
		/// values.
		/// </summary>
		public GMMacOptions_Model() : base()
		{
			m_modelName			= "GMMacOptions";
			m_mvcversion		= LatestMVCVersion;
		}

		/// <summary>
		/// The identity and the ModelManager go to the base constructor, and then the name and
		/// version are stamped as in the default constructor.
		/// </summary>
		public GMMacOptions_Model(System.Guid _id, ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName			= "GMMacOptions";
			m_mvcversion		= LatestMVCVersion;
		}

		/// <summary>
		/// The source model goes to the base constructor, and only m_modelName is assigned here;
		/// m_mvcversion is left as the base constructor leaves it.
		/// </summary>
		public GMMacOptions_Model(System.Guid _id, ModelManager _pModelManager, GMMacOptions_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMMacOptions";
		}

		/// <summary>
		/// Copies every option field from another model of this type after the base class has
		/// copied its own state. Fields are compared and assigned directly, so the lock and deleted
		/// checks, ComparePropertyValue and the config layer in the accessors are all bypassed. A
		/// change event is raised for each field that actually differed, and only when _sendEvents
		/// is true. For example, if only the display name and the vsync flag differ, exactly two
		/// events fire, in field order.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);
		
			GMMacOptions_Model pCopyModel = _copyModel as GMMacOptions_Model;
			
			// If _copyModel is some other ModelBase type, the as-cast yields null and only the
			// base part is copied, without error.
			if (pCopyModel != null)	
			{
				if (m_option_mac_display_name != pCopyModel.m_option_mac_display_name)
				{
					m_option_mac_display_name = pCopyModel.m_option_mac_display_name;
					// Events fire one at a time during the copy, so a listener may see earlier
					// fields already updated and later ones still holding their old values.
					if (_sendEvents) Throw_OnChange("option_mac_display_name");
				}
				if (m_option_mac_app_id != pCopyModel.m_option_mac_app_id)
				{
					m_option_mac_app_id = pCopyModel.m_option_mac_app_id;
					if (_sendEvents) Throw_OnChange("option_mac_app_id");
				}
				// For BuildVersion, != uses the operator that type defines, or reference identity
				// if it defines none; for the string fields, != compares text.
				if (m_option_mac_version != pCopyModel.m_option_mac_version)
				{
					m_option_mac_version = pCopyModel.m_option_mac_version;
					if (_sendEvents) Throw_OnChange("option_mac_version");
				}
				if (m_option_mac_output_dir != pCopyModel.m_option_mac_output_dir)
				{
					m_option_mac_output_dir = pCopyModel.m_option_mac_output_dir;
					if (_sendEvents) Throw_OnChange("option_mac_output_dir");
				}
				if (m_option_mac_team_id != pCopyModel.m_option_mac_team_id)
				{
					m_option_mac_team_id = pCopyModel.m_option_mac_team_id;
					if (_sendEvents) Throw_OnChange("option_mac_team_id");
				}
				if (m_option_mac_signing_identity != pCopyModel.m_option_mac_signing_identity)
				{
					m_option_mac_signing_identity = pCopyModel.m_option_mac_signing_identity;
					if (_sendEvents) Throw_OnChange("option_mac_signing_identity");
				}
				if (m_option_mac_copyright != pCopyModel.m_option_mac_copyright)
				{
					m_option_mac_copyright = pCopyModel.m_option_mac_copyright;
					if (_sendEvents) Throw_OnChange("option_mac_copyright");
				}
				if (m_option_mac_splash_png != pCopyModel.m_option_mac_splash_png)
				{
					m_option_mac_splash_png = pCopyModel.m_option_mac_splash_png;
					if (_sendEvents) Throw_OnChange("option_mac_splash_png");
				}
				if (m_option_mac_icon_png != pCopyModel.m_option_mac_icon_png)
				{
					m_option_mac_icon_png = pCopyModel.m_option_mac_icon_png;
					if (_sendEvents) Throw_OnChange("option_mac_icon_png");
				}
				if (m_option_mac_menu_dock != pCopyModel.m_option_mac_menu_dock)
				{
					m_option_mac_menu_dock = pCopyModel.m_option_mac_menu_dock;
					if (_sendEvents) Throw_OnChange("option_mac_menu_dock");
				}
				if (m_option_mac_display_cursor != pCopyModel.m_option_mac_display_cursor)
				{
					m_option_mac_display_cursor = pCopyModel.m_option_mac_display_cursor;
					if (_sendEvents) Throw_OnChange("option_mac_display_cursor");
				}
				if (m_option_mac_start_fullscreen != pCopyModel.m_option_mac_start_fullscreen)
				{
					m_option_mac_start_fullscreen = pCopyModel.m_option_mac_start_fullscreen;
					if (_sendEvents) Throw_OnChange("option_mac_start_fullscreen");
				}
				if (m_option_mac_allow_fullscreen != pCopyModel.m_option_mac_allow_fullscreen)
				{
					m_option_mac_allow_fullscreen = pCopyModel.m_option_mac_allow_fullscreen;
					if (_sendEvents) Throw_OnChange("option_mac_allow_fullscreen");
				}
				if (m_option_mac_interpolate_pixels != pCopyModel.m_option_mac_interpolate_pixels)
				{
					m_option_mac_interpolate_pixels = pCopyModel.m_option_mac_interpolate_pixels;
					if (_sendEvents) Throw_OnChange("option_mac_interpolate_pixels");
				}
				if (m_option_mac_vsync != pCopyModel.m_option_mac_vsync)
				{
					m_option_mac_vsync = pCopyModel.m_option_mac_vsync;
					if (_sendEvents) Throw_OnChange("option_mac_vsync");
				}
				if (m_option_mac_resize_window != pCopyModel.m_option_mac_resize_window)
				{
					m_option_mac_resize_window = pCopyModel.m_option_mac_resize_window;
					if (_sendEvents) Throw_OnChange("option_mac_resize_window");
				}
				if (m_option_mac_enable_retina != pCopyModel.m_option_mac_enable_retina)
				{
					m_option_mac_enable_retina = pCopyModel.m_option_mac_enable_retina;
					if (_sendEvents) Throw_OnChange("option_mac_enable_retina");
				}
				if (m_option_mac_scale != pCopyModel.m_option_mac_scale)
				{
					m_option_mac_scale = pCopyModel.m_option_mac_scale;
					if (_sendEvents) Throw_OnChange("option_mac_scale");
				}
				if (m_option_mac_texture_page != pCopyModel.m_option_mac_texture_page)
				{
					m_option_mac_texture_page = pCopyModel.m_option_mac_texture_page;
					if (_sendEvents) Throw_OnChange("option_mac_texture_page");
				}
				if (m_option_mac_build_app_store != pCopyModel.m_option_mac_build_app_store)
				{
					m_option_mac_build_app_store = pCopyModel.m_option_mac_build_app_store;
					if (_sendEvents) Throw_OnChange("option_mac_build_app_store");
				}
				if (m_option_mac_allow_incoming_network != pCopyModel.m_option_mac_allow_incoming_network)
				{
					m_option_mac_allow_incoming_network = pCopyModel.m_option_mac_allow_incoming_network;
					if (_sendEvents) Throw_OnChange("option_mac_allow_incoming_network");
				}
				if (m_option_mac_allow_outgoing_network != pCopyModel.m_option_mac_allow_outgoing_network)
				{
					m_option_mac_allow_outgoing_network = pCopyModel.m_option_mac_allow_outgoing_network;
					if (_sendEvents) Throw_OnChange("option_mac_allow_outgoing_network");
				}
				if (m_option_mac_app_category != pCopyModel.m_option_mac_app_category)
				{
					m_option_mac_app_category = pCopyModel.m_option_mac_app_category;
					if (_sendEvents) Throw_OnChange("option_mac_app_category");
				}
				if (m_option_mac_enable_steam != pCopyModel.m_option_mac_enable_steam)
				{
					m_option_mac_enable_steam = pCopyModel.m_option_mac_enable_steam;
					if (_sendEvents) Throw_OnChange("option_mac_enable_steam");
				}
				if (m_option_mac_disable_sandbox != pCopyModel.m_option_mac_disable_sandbox)
				{
					m_option_mac_disable_sandbox = pCopyModel.m_option_mac_disable_sandbox;
					if (_sendEvents) Throw_OnChange("option_mac_disable_sandbox");
				}
				if (m_option_mac_apple_sign_in != pCopyModel.m_option_mac_apple_sign_in)
				{
					m_option_mac_apple_sign_in = pCopyModel.m_option_mac_apple_sign_in;
					if (_sendEvents) Throw_OnChange("option_mac_apple_sign_in");
				}
				if (m_option_mac_min_version != pCopyModel.m_option_mac_min_version)
				{
					m_option_mac_min_version = pCopyModel.m_option_mac_min_version;
					if (_sendEvents) Throw_OnChange("option_mac_min_version");
				}
			}
		}

		
		/// <summary>
		/// Performs the same field-by-field overwrite as Copy but raises no events. Each differing
		/// field instead adds a ModelPropertyChange naming the property to _changeList, which must
		/// not be null whenever any field differs. The base runs first, so any entries it adds come
		/// before these.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
		
			GMMacOptions_Model pCopyModel = _copyModel as GMMacOptions_Model;
			
			// A model of another type leaves these options untouched and adds nothing beyond what
			// the base added.
			if (pCopyModel != null)	
			{
				if (m_option_mac_display_name != pCopyModel.m_option_mac_display_name)
				{
					m_option_mac_display_name = pCopyModel.m_option_mac_display_name;
					// The record is created after the field is assigned, so it names a property
					// whose new value is already in place.
					_changeList.Add(new ModelPropertyChange(this, "option_mac_display_name"));
				}
				if (m_option_mac_app_id != pCopyModel.m_option_mac_app_id)
				{
					m_option_mac_app_id = pCopyModel.m_option_mac_app_id;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_app_id"));
				}
				if (m_option_mac_version != pCopyModel.m_option_mac_version)
				{
					m_option_mac_version = pCopyModel.m_option_mac_version;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_version"));
				}
				if (m_option_mac_output_dir != pCopyModel.m_option_mac_output_dir)
				{
					m_option_mac_output_dir = pCopyModel.m_option_mac_output_dir;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_output_dir"));
				}
				if (m_option_mac_team_id != pCopyModel.m_option_mac_team_id)
				{
					m_option_mac_team_id = pCopyModel.m_option_mac_team_id;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_team_id"));
				}
				if (m_option_mac_signing_identity != pCopyModel.m_option_mac_signing_identity)
				{
					m_option_mac_signing_identity = pCopyModel.m_option_mac_signing_identity;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_signing_identity"));
				}
				if (m_option_mac_copyright != pCopyModel.m_option_mac_copyright)
				{
					m_option_mac_copyright = pCopyModel.m_option_mac_copyright;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_copyright"));
				}
				if (m_option_mac_splash_png != pCopyModel.m_option_mac_splash_png)
				{
					m_option_mac_splash_png = pCopyModel.m_option_mac_splash_png;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_splash_png"));
				}
				if (m_option_mac_icon_png != pCopyModel.m_option_mac_icon_png)
				{
					m_option_mac_icon_png = pCopyModel.m_option_mac_icon_png;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_icon_png"));
				}
				if (m_option_mac_menu_dock != pCopyModel.m_option_mac_menu_dock)
				{
					m_option_mac_menu_dock = pCopyModel.m_option_mac_menu_dock;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_menu_dock"));
				}
				if (m_option_mac_display_cursor != pCopyModel.m_option_mac_display_cursor)
				{
					m_option_mac_display_cursor = pCopyModel.m_option_mac_display_cursor;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_display_cursor"));
				}
				if (m_option_mac_start_fullscreen != pCopyModel.m_option_mac_start_fullscreen)
				{
					m_option_mac_start_fullscreen = pCopyModel.m_option_mac_start_fullscreen;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_start_fullscreen"));
				}
				if (m_option_mac_allow_fullscreen != pCopyModel.m_option_mac_allow_fullscreen)
				{
					m_option_mac_allow_fullscreen = pCopyModel.m_option_mac_allow_fullscreen;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_allow_fullscreen"));
				}
				if (m_option_mac_interpolate_pixels != pCopyModel.m_option_mac_interpolate_pixels)
				{
					m_option_mac_interpolate_pixels = pCopyModel.m_option_mac_interpolate_pixels;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_interpolate_pixels"));
				}
				if (m_option_mac_vsync != pCopyModel.m_option_mac_vsync)
				{
					m_option_mac_vsync = pCopyModel.m_option_mac_vsync;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_vsync"));
				}
				if (m_option_mac_resize_window != pCopyModel.m_option_mac_resize_window)
				{
					m_option_mac_resize_window = pCopyModel.m_option_mac_resize_window;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_resize_window"));
				}
				if (m_option_mac_enable_retina != pCopyModel.m_option_mac_enable_retina)
				{
					m_option_mac_enable_retina = pCopyModel.m_option_mac_enable_retina;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_enable_retina"));
				}
				if (m_option_mac_scale != pCopyModel.m_option_mac_scale)
				{
					m_option_mac_scale = pCopyModel.m_option_mac_scale;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_scale"));
				}
				if (m_option_mac_texture_page != pCopyModel.m_option_mac_texture_page)
				{
					m_option_mac_texture_page = pCopyModel.m_option_mac_texture_page;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_texture_page"));
				}
				if (m_option_mac_build_app_store != pCopyModel.m_option_mac_build_app_store)
				{
					m_option_mac_build_app_store = pCopyModel.m_option_mac_build_app_store;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_build_app_store"));
				}
				if (m_option_mac_allow_incoming_network != pCopyModel.m_option_mac_allow_incoming_network)
				{
					m_option_mac_allow_incoming_network = pCopyModel.m_option_mac_allow_incoming_network;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_allow_incoming_network"));
				}
				if (m_option_mac_allow_outgoing_network != pCopyModel.m_option_mac_allow_outgoing_network)
				{
					m_option_mac_allow_outgoing_network = pCopyModel.m_option_mac_allow_outgoing_network;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_allow_outgoing_network"));
				}
				if (m_option_mac_app_category != pCopyModel.m_option_mac_app_category)
				{
					m_option_mac_app_category = pCopyModel.m_option_mac_app_category;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_app_category"));
				}
				if (m_option_mac_enable_steam != pCopyModel.m_option_mac_enable_steam)
				{
					m_option_mac_enable_steam = pCopyModel.m_option_mac_enable_steam;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_enable_steam"));
				}
				if (m_option_mac_disable_sandbox != pCopyModel.m_option_mac_disable_sandbox)
				{
					m_option_mac_disable_sandbox = pCopyModel.m_option_mac_disable_sandbox;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_disable_sandbox"));
				}
				if (m_option_mac_apple_sign_in != pCopyModel.m_option_mac_apple_sign_in)
				{
					m_option_mac_apple_sign_in = pCopyModel.m_option_mac_apple_sign_in;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_apple_sign_in"));
				}
				if (m_option_mac_min_version != pCopyModel.m_option_mac_min_version)
				{
					m_option_mac_min_version = pCopyModel.m_option_mac_min_version;
					_changeList.Add(new ModelPropertyChange(this, "option_mac_min_version"));
				}
			}
		}

		/// <summary>
		/// This model owns no sub-models, so the list from the base class is returned unchanged.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> pAllModels = base.AllSubMVCModels();
			
			return pAllModels;
		}

		/// <summary>
		/// Called by the controller accessor on first use; CreateAccess receives the controller
		/// type to build.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof (GMMacOptions_Controller));
		}

		/// <summary>
		/// Called by the view accessor on first use, in the same way as CreateController.
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof (GMMacOptions_View));
		}

		/// <summary>
		/// The fields here are strings, flags, an int and a BuildVersion, with no references to
		/// other models, so each of these cleanup hooks only forwards to the base class.
		/// </summary>
		internal override void DeleteMVCObjectReferences()
		{
			base.DeleteMVCObjectReferences();

		}

		internal override void DestroyMVCObjectReferences()
		{
			base.DestroyMVCObjectReferences();
		}

		internal override void DisposeMVCObjectReferences()
		{
			base.DisposeMVCObjectReferences();
		}

		/// <summary>
		/// No collection-valued options exist here, so pushing and popping a named config runs only
		/// the base behaviour.
		/// </summary>
		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		/// <summary>
		/// Does nothing for this model; the method and its parameters are ignored.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}


		/// <summary>
		/// Adds no deltas, so the dictionary passed in is left unchanged.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}


		/// <summary>
		/// Restores four options to their initialiser defaults when they are blank, then lets the
		/// base class finish. Every write goes through the property setter, so it is compared with
		/// the getter's value, raises a change event and is ignored entirely if the model is locked
		/// or deleted. In that case an empty value survives Finalise.
		/// </summary>
		public override void Finalise()
		{
			// fix up sign identity
			if (string.IsNullOrEmpty(option_mac_signing_identity))
			{
				// IsNullOrEmpty means a value made only of spaces is kept; only null or "" is
				// replaced.
				option_mac_signing_identity = "Developer ID Application:";
			}

			// The category follows the same rule: "" becomes the default, but "   " does not.
			if (string.IsNullOrEmpty(option_mac_app_category))
			{
				option_mac_app_category = "Games";
			}

			// fix up splash and icon  - specifically this is for the version of Mac that came before the more recent changes to MacOptions
			if (string.IsNullOrWhiteSpace(option_mac_icon_png))
			{
				// The icon and splash use IsNullOrWhiteSpace instead, so "   " is replaced here as
				// well as "" and null. These literals must match the field initialisers.
				option_mac_icon_png = "${base_options_dir}\\mac\\icons\\1024.png";
			}

			if (string.IsNullOrWhiteSpace(option_mac_splash_png))
			{
				option_mac_splash_png = "${base_options_dir}\\mac\\splash\\splash.png";
			}

			// The base runs last, after these options have been repaired.
			base.Finalise();
		}

		
		/// <summary>
		/// Resets the icon and splash paths to the default asset paths when the file system reports
		/// the stored path as not found, then runs the base fix-ups. Both checks block on wait(),
		/// so this method does not return until each lookup has completed.
		/// </summary>
		public override void FixDeprecatedValues()
		{
			// if the splash or icon doesn't exist then fix it to a base_options path
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileSystem.FileExists(option_mac_icon_png, null, null).wait())
			{
				option_mac_icon_png = "${base_options_dir}\\mac\\icons\\1024.png";
			}
			
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == FileSystem.FileExists(option_mac_splash_png, null, null).wait())
			{
				option_mac_splash_png = "${base_options_dir}\\mac\\splash\\splash.png";
			}

			// The base fix-ups run after both paths have been checked.
			base.FixDeprecatedValues();
		}

	    /// <summary>
	    /// Hides the base Clone rather than overriding it, so this typed version runs only when
	    /// called through a GMMacOptions_Model reference; the cast throws if base.Clone returns
	    /// some other type.
	    /// </summary>
	    public new GMMacOptions_Model Clone()
		{
			return (GMMacOptions_Model)(base.Clone());
		}
	}
}
