/*
 * Holds the HTML5 export options as a DataContract-serialisable MVC model derived from
 * GMOptionsBase_Model. Each option has a private backing field carrying its default and a public
 * property: the getter reads through GetConfigProperty, and the setter writes through
 * SetConfigProperty and raises Throw_OnChange, but only when the model is neither locked nor
 * deleted and the value actually changes. Copy and OverwriteWithModel skip that path. They assign
 * backing fields directly and either raise change events or collect ModelPropertyChange entries.
 * Finalise repairs null or blank values before finalising the base, FixDeprecatedValues resets
 * icon and splash paths whose files are not found, and the controller and view are created lazily
 * on first access.
 */
namespace SolbeTec.MVCFormat
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Reflection;

	using SolbeTec.MVC;
	using SolbeTec.MVCFormat;

	using SolbeTec.Core;
	using SolbeTec.Core.Utils;
	using SolbeTec.FileAPI;
	using global::Core.CoreOS.FileAPI;

	[DataContract]
	public partial class GMHtml5Options_Model : GMOptionsBase_Model
	{
		/// <summary>
		/// Each field here is the stored value behind the option_ property of the same name and the
		/// value a new model starts with. Copy and OverwriteWithModel compare and assign these
		/// fields directly, without going through GetConfigProperty or SetConfigProperty.
		/// </summary>
		private string m_option_html5_browser_title="Created with GameMaker Studio 2";
		/// <summary>
		/// The only reference-typed option besides the strings. Copy and OverwriteWithModel hand
		/// over the other model's instance rather than a new one, and Finalise replaces a null here
		/// with a fresh BuildVersion.
		/// </summary>
		private SolbeTec.Core.Utils.BuildVersion m_option_html5_version = new SolbeTec.Core.Utils.BuildVersion();
		/// <summary>
		/// Default name used for the HTML5 output folder until a setter or copy changes it.
		/// </summary>
		private string m_option_html5_foldername="html5game";
		private string m_option_html5_outputname="index.html";
		/// <summary>
		/// The default holds a ${base_options_dir} placeholder rather than a resolved path.
		/// Finalise and FixDeprecatedValues write this same literal back, so changing the default
		/// means changing it in all three places.
		/// </summary>
		private string m_option_html5_splash_png="${base_options_dir}\\html5\\splash.png";
		/// <summary>
		/// Left without an initializer, so it starts false, as do the other bool fields without
		/// one.
		/// </summary>
		private bool m_option_html5_usesplash;
		private bool m_option_html5_outputdebugtoconsole;
		private bool m_option_html5_display_cursor=true;
		private bool m_option_html5_localrunalert=true;
		/// <summary>
		/// Starts as an empty string, not null. Unlike the flurry and google tracking ids, Finalise
		/// does not repair a null here, and the same holds for the loading bar and prepend fields.
		/// </summary>
		private string m_option_html5_index="";
		private string m_option_html5_loadingbar="";
		private string m_option_html5_jsprepend="";
		/// <summary>
		/// Same placeholder scheme as the splash path; Finalise and FixDeprecatedValues restore
		/// this literal when the value is blank or the file is not found.
		/// </summary>
		private string m_option_html5_icon="${base_options_dir}\\html5\\fav.ico";
		private bool m_option_html5_allow_fullscreen=true;
		private bool m_option_html5_interpolate_pixels=true;
		private bool m_option_html5_centregame;
		private bool m_option_html5_usebuiltinparticles=true;
		private bool m_option_html5_usebuiltinfont=true;
		/// <summary>
		/// Starts at 2. The setter accepts any int, because no range check is made anywhere in this
		/// class.
		/// </summary>
		private int m_option_html5_webgl=2;
		/// <summary>
		/// No initializer, so the scale starts at 0.
		/// </summary>
		private int m_option_html5_scale;
		/// <summary>
		/// Kept as a single text value in WIDTHxHEIGHT form, for example 2048x2048. Nothing in this
		/// class parses or validates it.
		/// </summary>
		private string m_option_html5_texture_page="2048x2048";
		private bool m_option_html5_use_facebook;
		private string m_option_html5_facebook_id="";
		private string m_option_html5_facebook_app_display_name="";
		private bool m_option_html5_flurry_enable;
		/// <summary>
		/// Starts empty; Finalise turns a later null back into an empty string, and does the same
		/// for the google tracking id below.
		/// </summary>
		private string m_option_html5_flurry_id="";
		private bool m_option_html5_google_analytics_enable;
		private string m_option_html5_google_tracking_id="";


		/// <summary>
		/// Parses the text on every access, so each read yields a fresh MVCVersion. The first two
		/// constructors stamp new models with it.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }


	//////////////////////////////////////////////////////////////////////////
	///
	///		Accessors
	///
	/////////////////////////////////////////////////////////////////////////
		
	public GMHtml5Options_Controller controller
	{
		// Creates the controller on first access only; later reads reuse m_controller.
		get
		{
			if (m_controller == null) CreateController();
			// The as cast returns null instead of throwing if m_controller holds something other
			// than a GMHtml5Options_Controller.
			return m_controller as GMHtml5Options_Controller;
		}
	}

	public GMHtml5Options_View view
	{
		get
		{
			// Lazy in the same way as the controller: CreateView runs only while m_view is null.
			if (m_view == null) CreateView();
			// Yields null rather than an exception if the stored view is of another type.
			return m_view as GMHtml5Options_View;
		}
	}


	// access to the Parent model
	public Type parentType { get { return typeof(GMOptionsBase_Model); } }
	/// <summary>
	/// Returns this same instance typed as the base model, so parent-level code acts directly on
	/// this object.
	/// </summary>
	public GMOptionsBase_Model parent { get { return this; } }
		
	//////////////////////////////////////////////////////////////////////////
	///
	///	Properties
	///
	/////////////////////////////////////////////////////////////////////////

		[DataMember]
		public string option_html5_browser_title
		{
			// Every option getter follows this shape. It passes the option's name and its backing
			// field to GetConfigProperty, then casts the result to the property type. A getter
			// therefore always goes through the config lookup, never straight to the field.
			get { return (string)GetConfigProperty("option_html5_browser_title", m_option_html5_browser_title); }
			// Every option setter follows this shape. A locked or deleted model silently ignores
			// the assignment. The new value is compared against the getter's result, not the raw
			// field, so assigning the value already in effect stores nothing and raises no event.
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_browser_title))
				{
					// The field is passed by ref so SetConfigProperty can update it itself.
					// Nothing else in the setter writes the field.
					this.SetConfigProperty("option_html5_browser_title", value, ref m_option_html5_browser_title);
					// Raised only after the value is stored, so listeners reading the property see
					// the new value. It is never raised when the guard above rejects the
					// assignment.
					Throw_OnChange("option_html5_browser_title");
				}
			}
		}

		/// <summary>
		/// Serialised as a DataMember like every option. DataContractSerializer creates objects
		/// without running constructors or field initializers, so a member missing from the data
		/// leaves its field at the language default, null for strings and BuildVersion.
		/// </summary>
		[DataMember]
		public SolbeTec.Core.Utils.BuildVersion option_html5_version
		{
			// The cast to BuildVersion passes a null through unchanged. Callers may therefore get
			// null until Finalise has replaced it.
			get { return (SolbeTec.Core.Utils.BuildVersion)GetConfigProperty("option_html5_version", m_option_html5_version); }
			// How two BuildVersion instances are judged equal depends on ComparePropertyValue,
			// which is not part of this class. The setter itself adds no null check.
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_version))
				{
					this.SetConfigProperty("option_html5_version", value, ref m_option_html5_version);
					Throw_OnChange("option_html5_version");
				}
			}
		}

		/// <summary>
		/// The folder name is stored as given; no path validation or trimming happens in the
		/// setter.
		/// </summary>
		[DataMember]
		public string option_html5_foldername
		{
			get { return (string)GetConfigProperty("option_html5_foldername", m_option_html5_foldername); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_foldername))
				{
					this.SetConfigProperty("option_html5_foldername", value, ref m_option_html5_foldername);
					Throw_OnChange("option_html5_foldername");
				}
			}
		}

		[DataMember]
		public string option_html5_outputname
		{
			get { return (string)GetConfigProperty("option_html5_outputname", m_option_html5_outputname); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_outputname))
				{
					this.SetConfigProperty("option_html5_outputname", value, ref m_option_html5_outputname);
					Throw_OnChange("option_html5_outputname");
				}
			}
		}

		[DataMember]
		public string option_html5_splash_png
		{
			// May return the ${base_options_dir} placeholder form rather than a resolved file
			// path. Any resolution happens outside this class.
			get { return (string)GetConfigProperty("option_html5_splash_png", m_option_html5_splash_png); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_splash_png))
				{
					this.SetConfigProperty("option_html5_splash_png", value, ref m_option_html5_splash_png);
					Throw_OnChange("option_html5_splash_png");
				}
			}
		}

		[DataMember]
		public bool option_html5_usesplash
		{
			// Unboxing with (bool) requires GetConfigProperty to return a boxed bool for this
			// name; the same holds for each bool and int option.
			get { return (bool)GetConfigProperty("option_html5_usesplash", m_option_html5_usesplash); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_usesplash))
				{
					this.SetConfigProperty("option_html5_usesplash", value, ref m_option_html5_usesplash);
					Throw_OnChange("option_html5_usesplash");
				}
			}
		}

		[DataMember]
		public bool option_html5_outputdebugtoconsole
		{
			get { return (bool)GetConfigProperty("option_html5_outputdebugtoconsole", m_option_html5_outputdebugtoconsole); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_outputdebugtoconsole))
				{
					this.SetConfigProperty("option_html5_outputdebugtoconsole", value, ref m_option_html5_outputdebugtoconsole);
					Throw_OnChange("option_html5_outputdebugtoconsole");
				}
			}
		}

		[DataMember]
		public bool option_html5_display_cursor
		{
			get { return (bool)GetConfigProperty("option_html5_display_cursor", m_option_html5_display_cursor); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_display_cursor))
				{
					this.SetConfigProperty("option_html5_display_cursor", value, ref m_option_html5_display_cursor);
					Throw_OnChange("option_html5_display_cursor");
				}
			}
		}

		[DataMember]
		public bool option_html5_localrunalert
		{
			get { return (bool)GetConfigProperty("option_html5_localrunalert", m_option_html5_localrunalert); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_localrunalert))
				{
					this.SetConfigProperty("option_html5_localrunalert", value, ref m_option_html5_localrunalert);
					Throw_OnChange("option_html5_localrunalert");
				}
			}
		}

		[DataMember]
		public string option_html5_index
		{
			// An empty string is a valid stored value here. Finalise leaves it as is.
			get { return (string)GetConfigProperty("option_html5_index", m_option_html5_index); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_index))
				{
					this.SetConfigProperty("option_html5_index", value, ref m_option_html5_index);
					Throw_OnChange("option_html5_index");
				}
			}
		}

		[DataMember]
		public string option_html5_loadingbar
		{
			get { return (string)GetConfigProperty("option_html5_loadingbar", m_option_html5_loadingbar); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_loadingbar))
				{
					this.SetConfigProperty("option_html5_loadingbar", value, ref m_option_html5_loadingbar);
					Throw_OnChange("option_html5_loadingbar");
				}
			}
		}

		[DataMember]
		public string option_html5_jsprepend
		{
			// Stored as plain text with no escaping or checks applied by this model.
			get { return (string)GetConfigProperty("option_html5_jsprepend", m_option_html5_jsprepend); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_jsprepend))
				{
					this.SetConfigProperty("option_html5_jsprepend", value, ref m_option_html5_jsprepend);
					Throw_OnChange("option_html5_jsprepend");
				}
			}
		}

		[DataMember]
		public string option_html5_icon
		{
			// A blank value survives the setter. Only Finalise and FixDeprecatedValues put the
			// default path back.
			get { return (string)GetConfigProperty("option_html5_icon", m_option_html5_icon); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_icon))
				{
					this.SetConfigProperty("option_html5_icon", value, ref m_option_html5_icon);
					Throw_OnChange("option_html5_icon");
				}
			}
		}

		[DataMember]
		public bool option_html5_allow_fullscreen
		{
			get { return (bool)GetConfigProperty("option_html5_allow_fullscreen", m_option_html5_allow_fullscreen); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_allow_fullscreen))
				{
					this.SetConfigProperty("option_html5_allow_fullscreen", value, ref m_option_html5_allow_fullscreen);
					Throw_OnChange("option_html5_allow_fullscreen");
				}
			}
		}

		[DataMember]
		public bool option_html5_interpolate_pixels
		{
			get { return (bool)GetConfigProperty("option_html5_interpolate_pixels", m_option_html5_interpolate_pixels); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_interpolate_pixels))
				{
					this.SetConfigProperty("option_html5_interpolate_pixels", value, ref m_option_html5_interpolate_pixels);
					Throw_OnChange("option_html5_interpolate_pixels");
				}
			}
		}

		[DataMember]
		public bool option_html5_centregame
		{
			get { return (bool)GetConfigProperty("option_html5_centregame", m_option_html5_centregame); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_centregame))
				{
					this.SetConfigProperty("option_html5_centregame", value, ref m_option_html5_centregame);
					Throw_OnChange("option_html5_centregame");
				}
			}
		}

		[DataMember]
		public bool option_html5_usebuiltinparticles
		{
			get { return (bool)GetConfigProperty("option_html5_usebuiltinparticles", m_option_html5_usebuiltinparticles); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_usebuiltinparticles))
				{
					this.SetConfigProperty("option_html5_usebuiltinparticles", value, ref m_option_html5_usebuiltinparticles);
					Throw_OnChange("option_html5_usebuiltinparticles");
				}
			}
		}

		[DataMember]
		public bool option_html5_usebuiltinfont
		{
			get { return (bool)GetConfigProperty("option_html5_usebuiltinfont", m_option_html5_usebuiltinfont); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_usebuiltinfont))
				{
					this.SetConfigProperty("option_html5_usebuiltinfont", value, ref m_option_html5_usebuiltinfont);
					Throw_OnChange("option_html5_usebuiltinfont");
				}
			}
		}

		[DataMember]
		public int option_html5_webgl
		{
			// Any int passes through. Copy and OverwriteWithModel also copy it unchecked.
			get { return (int)GetConfigProperty("option_html5_webgl", m_option_html5_webgl); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_webgl))
				{
					this.SetConfigProperty("option_html5_webgl", value, ref m_option_html5_webgl);
					Throw_OnChange("option_html5_webgl");
				}
			}
		}

		[DataMember]
		public int option_html5_scale
		{
			get { return (int)GetConfigProperty("option_html5_scale", m_option_html5_scale); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_scale))
				{
					this.SetConfigProperty("option_html5_scale", value, ref m_option_html5_scale);
					Throw_OnChange("option_html5_scale");
				}
			}
		}

		[DataMember]
		public string option_html5_texture_page
		{
			// A value that does not follow the WIDTHxHEIGHT pattern is still accepted, because the
			// setter only tests for change.
			get { return (string)GetConfigProperty("option_html5_texture_page", m_option_html5_texture_page); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_texture_page))
				{
					this.SetConfigProperty("option_html5_texture_page", value, ref m_option_html5_texture_page);
					Throw_OnChange("option_html5_texture_page");
				}
			}
		}

		[DataMember]
		public bool option_html5_use_facebook
		{
			// This flag and the two facebook strings below are independent properties; setting the
			// flag does not require or alter the id or display name.
			get { return (bool)GetConfigProperty("option_html5_use_facebook", m_option_html5_use_facebook); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_use_facebook))
				{
					this.SetConfigProperty("option_html5_use_facebook", value, ref m_option_html5_use_facebook);
					Throw_OnChange("option_html5_use_facebook");
				}
			}
		}

		[DataMember]
		public string option_html5_facebook_id
		{
			get { return (string)GetConfigProperty("option_html5_facebook_id", m_option_html5_facebook_id); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_facebook_id))
				{
					this.SetConfigProperty("option_html5_facebook_id", value, ref m_option_html5_facebook_id);
					Throw_OnChange("option_html5_facebook_id");
				}
			}
		}

		[DataMember]
		public string option_html5_facebook_app_display_name
		{
			get { return (string)GetConfigProperty("option_html5_facebook_app_display_name", m_option_html5_facebook_app_display_name); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_facebook_app_display_name))
				{
					this.SetConfigProperty("option_html5_facebook_app_display_name", value, ref m_option_html5_facebook_app_display_name);
					Throw_OnChange("option_html5_facebook_app_display_name");
				}
			}
		}
			
		[DataMember]
		public bool option_html5_flurry_enable
		{
			// Like the facebook flag, enabling this does not check that option_html5_flurry_id
			// holds anything.
			get { return (bool)GetConfigProperty("option_html5_flurry_enable", m_option_html5_flurry_enable); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_flurry_enable))
				{
					this.SetConfigProperty("option_html5_flurry_enable", value, ref m_option_html5_flurry_enable);
					Throw_OnChange("option_html5_flurry_enable");
				}
			}
		}

		[DataMember]
		public string option_html5_flurry_id
		{
			// Can hold null between deserialisation and Finalise, which then resets it to an empty
			// string through this setter.
			get { return (string)GetConfigProperty("option_html5_flurry_id", m_option_html5_flurry_id); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_flurry_id))
				{
					this.SetConfigProperty("option_html5_flurry_id", value, ref m_option_html5_flurry_id);
					Throw_OnChange("option_html5_flurry_id");
				}
			}
		}

		[DataMember]
		public bool option_html5_google_analytics_enable
		{
			// Independent of option_html5_google_tracking_id; no cross-check between the two is
			// made here.
			get { return (bool)GetConfigProperty("option_html5_google_analytics_enable", m_option_html5_google_analytics_enable); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_google_analytics_enable))
				{
					this.SetConfigProperty("option_html5_google_analytics_enable", value, ref m_option_html5_google_analytics_enable);
					Throw_OnChange("option_html5_google_analytics_enable");
				}
			}
		}

		[DataMember]
		public string option_html5_google_tracking_id
		{
			get { return (string)GetConfigProperty("option_html5_google_tracking_id", m_option_html5_google_tracking_id); }
			set
			{
				// check if same or readonly
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_html5_google_tracking_id))
				{
					this.SetConfigProperty("option_html5_google_tracking_id", value, ref m_option_html5_google_tracking_id);
					Throw_OnChange("option_html5_google_tracking_id");
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		///
		///		Constructor
		///
		/////////////////////////////////////////////////////////////////////////

		public GMHtml5Options_Model() : base()
		{
			// The default constructor sets the model name and stamps the current MVC version; all
			// property fields keep their initializer values.
			m_modelName = "GMHtml5Options";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Same setup as the default constructor, plus the id and ModelManager passed to the base.
		/// </summary>
		public GMHtml5Options_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMHtml5Options";
			m_mvcversion = LatestMVCVersion;
		}
		
		/// <summary>
		/// The cloning constructor sets only the model name. It does not assign m_mvcversion,
		/// unlike the other two constructors.
		/// </summary>
		public GMHtml5Options_Model(Guid _id, ModelManager _pModelManager, GMHtml5Options_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMHtml5Options";
		}

		//////////////////////////////////////////////////////////////////////////
		///
		///	Clone()
		///
		/////////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// Copy this model into another model, only copies the properties. Use for CopyOnWrite
		/// </summary>
		/// <param name="_copyModel"></param>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copies its own state first, so events for base properties are raised before
			// any HTML5 option events.
			base.Copy(_copyModel, _sendEvents);
			// When _copyModel is not an HTML5 options model, only the base copy above takes effect
			// and every HTML5 option keeps its current value.
			GMHtml5Options_Model copyModel = _copyModel as GMHtml5Options_Model;
			// Each block below compares one backing field and assigns it only on a difference, so
			// an identical source raises no events. These direct writes skip the locked and
			// deleted checks the property setters make.
			if (copyModel != null)
			{
					// Value Types
					if (this.m_option_html5_browser_title != copyModel.m_option_html5_browser_title)
					{
						// For strings != compares content, so a source title equal in text but a
						// different instance is neither copied nor announced.
						m_option_html5_browser_title = copyModel.m_option_html5_browser_title;
						// With _sendEvents false the fields still change, but listeners get no
						// notice for any option.
						if (_sendEvents) Throw_OnChange("option_html5_browser_title");
					}

					// Value Types
					if (this.m_option_html5_version != copyModel.m_option_html5_version)
					{
						// Assigns the source's BuildVersion instance, so both models then refer to
						// the same object.
						m_option_html5_version = copyModel.m_option_html5_version;
						if (_sendEvents) Throw_OnChange("option_html5_version");
					}

					// Value Types
					if (this.m_option_html5_foldername != copyModel.m_option_html5_foldername)
					{
						m_option_html5_foldername = copyModel.m_option_html5_foldername;
						if (_sendEvents) Throw_OnChange("option_html5_foldername");
					}

					// Value Types
					if (this.m_option_html5_outputname != copyModel.m_option_html5_outputname)
					{
						m_option_html5_outputname = copyModel.m_option_html5_outputname;
						if (_sendEvents) Throw_OnChange("option_html5_outputname");
					}

					// Value Types
					if (this.m_option_html5_splash_png != copyModel.m_option_html5_splash_png)
					{
						m_option_html5_splash_png = copyModel.m_option_html5_splash_png;
						if (_sendEvents) Throw_OnChange("option_html5_splash_png");
					}

					// Value Types
					if (this.m_option_html5_usesplash != copyModel.m_option_html5_usesplash)
					{
						m_option_html5_usesplash = copyModel.m_option_html5_usesplash;
						if (_sendEvents) Throw_OnChange("option_html5_usesplash");
					}

					// Value Types
					if (this.m_option_html5_outputdebugtoconsole != copyModel.m_option_html5_outputdebugtoconsole)
					{
						m_option_html5_outputdebugtoconsole = copyModel.m_option_html5_outputdebugtoconsole;
						if (_sendEvents) Throw_OnChange("option_html5_outputdebugtoconsole");
					}

					// Value Types
					if (this.m_option_html5_display_cursor != copyModel.m_option_html5_display_cursor)
					{
						m_option_html5_display_cursor = copyModel.m_option_html5_display_cursor;
						if (_sendEvents) Throw_OnChange("option_html5_display_cursor");
					}

					// Value Types
					if (this.m_option_html5_localrunalert != copyModel.m_option_html5_localrunalert)
					{
						m_option_html5_localrunalert = copyModel.m_option_html5_localrunalert;
						if (_sendEvents) Throw_OnChange("option_html5_localrunalert");
					}

					// Value Types
					if (this.m_option_html5_index != copyModel.m_option_html5_index)
					{
						m_option_html5_index = copyModel.m_option_html5_index;
						if (_sendEvents) Throw_OnChange("option_html5_index");
					}

					// Value Types
					if (this.m_option_html5_loadingbar != copyModel.m_option_html5_loadingbar)
					{
						m_option_html5_loadingbar = copyModel.m_option_html5_loadingbar;
						if (_sendEvents) Throw_OnChange("option_html5_loadingbar");
					}

					// Value Types
					if (this.m_option_html5_jsprepend != copyModel.m_option_html5_jsprepend)
					{
						m_option_html5_jsprepend = copyModel.m_option_html5_jsprepend;
						if (_sendEvents) Throw_OnChange("option_html5_jsprepend");
					}

					// Value Types
					if (this.m_option_html5_icon != copyModel.m_option_html5_icon)
					{
						m_option_html5_icon = copyModel.m_option_html5_icon;
						if (_sendEvents) Throw_OnChange("option_html5_icon");
					}

					// Value Types
					if (this.m_option_html5_allow_fullscreen != copyModel.m_option_html5_allow_fullscreen)
					{
						m_option_html5_allow_fullscreen = copyModel.m_option_html5_allow_fullscreen;
						if (_sendEvents) Throw_OnChange("option_html5_allow_fullscreen");
					}

					// Value Types
					if (this.m_option_html5_interpolate_pixels != copyModel.m_option_html5_interpolate_pixels)
					{
						m_option_html5_interpolate_pixels = copyModel.m_option_html5_interpolate_pixels;
						if (_sendEvents) Throw_OnChange("option_html5_interpolate_pixels");
					}

					// Value Types
					if (this.m_option_html5_centregame != copyModel.m_option_html5_centregame)
					{
						m_option_html5_centregame = copyModel.m_option_html5_centregame;
						if (_sendEvents) Throw_OnChange("option_html5_centregame");
					}

					// Value Types
					if (this.m_option_html5_usebuiltinparticles != copyModel.m_option_html5_usebuiltinparticles)
					{
						m_option_html5_usebuiltinparticles = copyModel.m_option_html5_usebuiltinparticles;
						if (_sendEvents) Throw_OnChange("option_html5_usebuiltinparticles");
					}

					// Value Types
					if (this.m_option_html5_usebuiltinfont != copyModel.m_option_html5_usebuiltinfont)
					{
						m_option_html5_usebuiltinfont = copyModel.m_option_html5_usebuiltinfont;
						if (_sendEvents) Throw_OnChange("option_html5_usebuiltinfont");
					}

					// Value Types
					if (this.m_option_html5_webgl != copyModel.m_option_html5_webgl)
					{
						// For value fields such as this int, != is a plain value comparison; a
						// change from 2 to 1 raises one event.
						m_option_html5_webgl = copyModel.m_option_html5_webgl;
						if (_sendEvents) Throw_OnChange("option_html5_webgl");
					}

					// Value Types
					if (this.m_option_html5_scale != copyModel.m_option_html5_scale)
					{
						m_option_html5_scale = copyModel.m_option_html5_scale;
						if (_sendEvents) Throw_OnChange("option_html5_scale");
					}

					// Value Types
					if (this.m_option_html5_texture_page != copyModel.m_option_html5_texture_page)
					{
						// Texture page text is copied verbatim; no format check happens during
						// copy.
						m_option_html5_texture_page = copyModel.m_option_html5_texture_page;
						if (_sendEvents) Throw_OnChange("option_html5_texture_page");
					}

					// Value Types
					if (this.m_option_html5_use_facebook != copyModel.m_option_html5_use_facebook)
					{
						m_option_html5_use_facebook = copyModel.m_option_html5_use_facebook;
						if (_sendEvents) Throw_OnChange("option_html5_use_facebook");
					}

					// Value Types
					if (this.m_option_html5_facebook_id != copyModel.m_option_html5_facebook_id)
					{
						m_option_html5_facebook_id = copyModel.m_option_html5_facebook_id;
						if (_sendEvents) Throw_OnChange("option_html5_facebook_id");
					}

					// Value Types
					if (this.m_option_html5_facebook_app_display_name != copyModel.m_option_html5_facebook_app_display_name)
					{
						m_option_html5_facebook_app_display_name = copyModel.m_option_html5_facebook_app_display_name;
						if (_sendEvents) Throw_OnChange("option_html5_facebook_app_display_name");
					}

					// Value Types
					if (this.m_option_html5_flurry_enable != copyModel.m_option_html5_flurry_enable)
					{
						m_option_html5_flurry_enable = copyModel.m_option_html5_flurry_enable;
						if (_sendEvents) Throw_OnChange("option_html5_flurry_enable");
					}

					// Value Types
					if (this.m_option_html5_flurry_id != copyModel.m_option_html5_flurry_id)
					{
						m_option_html5_flurry_id = copyModel.m_option_html5_flurry_id;
						if (_sendEvents) Throw_OnChange("option_html5_flurry_id");
					}

					// Value Types
					if (this.m_option_html5_google_analytics_enable != copyModel.m_option_html5_google_analytics_enable)
					{
						m_option_html5_google_analytics_enable = copyModel.m_option_html5_google_analytics_enable;
						if (_sendEvents) Throw_OnChange("option_html5_google_analytics_enable");
					}

					// Value Types
					if (this.m_option_html5_google_tracking_id != copyModel.m_option_html5_google_tracking_id)
					{
						m_option_html5_google_tracking_id = copyModel.m_option_html5_google_tracking_id;
						if (_sendEvents) Throw_OnChange("option_html5_google_tracking_id");
					}

			}
		}

		/// <summary>
		/// Overwrite this model - doesn't change the Guid
		/// </summary>
		/// <param name="_copyModel"></param>
		/// <param name="_changeList"></param>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// Runs the base overwrite first, which may already have added its own entries to
			// _changeList.
			base.OverwriteWithModel(_copyModel, _changeList);

			// If the source is not an HTML5 options model, only the base overwrite happens and no
			// HTML5 option is recorded in the list.
			GMHtml5Options_Model copyModel = _copyModel as GMHtml5Options_Model;
			// Mirrors Copy but records changes instead of raising events. A caller passing a null
			// _changeList gets a NullReferenceException as soon as any option differs.
			if (copyModel != null)
			{
					// Value Type
					if (this.m_option_html5_browser_title != copyModel.m_option_html5_browser_title)
					{
						m_option_html5_browser_title = copyModel.m_option_html5_browser_title;
						// One ModelPropertyChange per differing field. If only title and scale
						// differ, exactly two entries are added, in field order.
						_changeList.Add( new ModelPropertyChange(this, "option_html5_browser_title"));
					}					// Value Type
					if (this.m_option_html5_version != copyModel.m_option_html5_version)
					{
						// Takes the source's BuildVersion instance, not a new copy, exactly as
						// Copy does.
						m_option_html5_version = copyModel.m_option_html5_version;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_version"));
					}					// Value Type
					if (this.m_option_html5_foldername != copyModel.m_option_html5_foldername)
					{
						m_option_html5_foldername = copyModel.m_option_html5_foldername;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_foldername"));
					}					// Value Type
					if (this.m_option_html5_outputname != copyModel.m_option_html5_outputname)
					{
						m_option_html5_outputname = copyModel.m_option_html5_outputname;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_outputname"));
					}					// Value Type
					if (this.m_option_html5_splash_png != copyModel.m_option_html5_splash_png)
					{
						m_option_html5_splash_png = copyModel.m_option_html5_splash_png;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_splash_png"));
					}					// Value Type
					if (this.m_option_html5_usesplash != copyModel.m_option_html5_usesplash)
					{
						m_option_html5_usesplash = copyModel.m_option_html5_usesplash;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_usesplash"));
					}					// Value Type
					if (this.m_option_html5_outputdebugtoconsole != copyModel.m_option_html5_outputdebugtoconsole)
					{
						m_option_html5_outputdebugtoconsole = copyModel.m_option_html5_outputdebugtoconsole;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_outputdebugtoconsole"));
					}					// Value Type
					if (this.m_option_html5_display_cursor != copyModel.m_option_html5_display_cursor)
					{
						m_option_html5_display_cursor = copyModel.m_option_html5_display_cursor;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_display_cursor"));
					}					// Value Type
					if (this.m_option_html5_localrunalert != copyModel.m_option_html5_localrunalert)
					{
						m_option_html5_localrunalert = copyModel.m_option_html5_localrunalert;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_localrunalert"));
					}					// Value Type
					if (this.m_option_html5_index != copyModel.m_option_html5_index)
					{
						m_option_html5_index = copyModel.m_option_html5_index;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_index"));
					}					// Value Type
					if (this.m_option_html5_loadingbar != copyModel.m_option_html5_loadingbar)
					{
						m_option_html5_loadingbar = copyModel.m_option_html5_loadingbar;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_loadingbar"));
					}					// Value Type
					if (this.m_option_html5_jsprepend != copyModel.m_option_html5_jsprepend)
					{
						m_option_html5_jsprepend = copyModel.m_option_html5_jsprepend;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_jsprepend"));
					}					// Value Type
					if (this.m_option_html5_icon != copyModel.m_option_html5_icon)
					{
						m_option_html5_icon = copyModel.m_option_html5_icon;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_icon"));
					}					// Value Type
					if (this.m_option_html5_allow_fullscreen != copyModel.m_option_html5_allow_fullscreen)
					{
						m_option_html5_allow_fullscreen = copyModel.m_option_html5_allow_fullscreen;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_allow_fullscreen"));
					}					// Value Type
					if (this.m_option_html5_interpolate_pixels != copyModel.m_option_html5_interpolate_pixels)
					{
						m_option_html5_interpolate_pixels = copyModel.m_option_html5_interpolate_pixels;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_interpolate_pixels"));
					}					// Value Type
					if (this.m_option_html5_centregame != copyModel.m_option_html5_centregame)
					{
						m_option_html5_centregame = copyModel.m_option_html5_centregame;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_centregame"));
					}					// Value Type
					if (this.m_option_html5_usebuiltinparticles != copyModel.m_option_html5_usebuiltinparticles)
					{
						m_option_html5_usebuiltinparticles = copyModel.m_option_html5_usebuiltinparticles;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_usebuiltinparticles"));
					}					// Value Type
					if (this.m_option_html5_usebuiltinfont != copyModel.m_option_html5_usebuiltinfont)
					{
						m_option_html5_usebuiltinfont = copyModel.m_option_html5_usebuiltinfont;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_usebuiltinfont"));
					}					// Value Type
					if (this.m_option_html5_webgl != copyModel.m_option_html5_webgl)
					{
						m_option_html5_webgl = copyModel.m_option_html5_webgl;
						// Entries are recorded in declaration order, so webgl always comes before
						// scale and texture page in the list.
						_changeList.Add( new ModelPropertyChange(this, "option_html5_webgl"));
					}					// Value Type
					if (this.m_option_html5_scale != copyModel.m_option_html5_scale)
					{
						m_option_html5_scale = copyModel.m_option_html5_scale;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_scale"));
					}					// Value Type
					if (this.m_option_html5_texture_page != copyModel.m_option_html5_texture_page)
					{
						m_option_html5_texture_page = copyModel.m_option_html5_texture_page;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_texture_page"));
					}					// Value Type
					if (this.m_option_html5_use_facebook != copyModel.m_option_html5_use_facebook)
					{
						m_option_html5_use_facebook = copyModel.m_option_html5_use_facebook;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_use_facebook"));
					}					// Value Type
					if (this.m_option_html5_facebook_id != copyModel.m_option_html5_facebook_id)
					{
						m_option_html5_facebook_id = copyModel.m_option_html5_facebook_id;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_facebook_id"));
					}					// Value Type
					if (this.m_option_html5_facebook_app_display_name != copyModel.m_option_html5_facebook_app_display_name)
					{
						m_option_html5_facebook_app_display_name = copyModel.m_option_html5_facebook_app_display_name;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_facebook_app_display_name"));
					}					// Value Type
					if (this.m_option_html5_flurry_enable != copyModel.m_option_html5_flurry_enable)
					{
						m_option_html5_flurry_enable = copyModel.m_option_html5_flurry_enable;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_flurry_enable"));
					}					// Value Type
					if (this.m_option_html5_flurry_id != copyModel.m_option_html5_flurry_id)
					{
						m_option_html5_flurry_id = copyModel.m_option_html5_flurry_id;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_flurry_id"));
					}					// Value Type
					if (this.m_option_html5_google_analytics_enable != copyModel.m_option_html5_google_analytics_enable)
					{
						m_option_html5_google_analytics_enable = copyModel.m_option_html5_google_analytics_enable;
						_changeList.Add( new ModelPropertyChange(this, "option_html5_google_analytics_enable"));
					}					// Value Type
					if (this.m_option_html5_google_tracking_id != copyModel.m_option_html5_google_tracking_id)
					{
						m_option_html5_google_tracking_id = copyModel.m_option_html5_google_tracking_id;
						// The last field checked. Options equal in both models contribute no
						// entries, so an identical source leaves the list as the base call left
						// it.
						_changeList.Add( new ModelPropertyChange(this, "option_html5_google_tracking_id"));
					}
			}
		}
		
		/// <summary>
		/// Returns all the sub models of this model
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			// This model has no sub-models of its own, so the base list is returned unchanged.
			List<ModelBase> models = base.AllSubMVCModels();
			return models;
		}
		
		/// <summary>
		/// Creates and setup the Controller
		/// </summary>
		protected override void CreateController()
		{
			// The created object is stored in m_controller, which the controller property then
			// casts to GMHtml5Options_Controller.
			m_controller = CreateAccess(typeof(GMHtml5Options_Controller));
		}

		/// <summary>
		/// Creates and setup the View
		/// </summary>
		protected override void CreateView()
		{
			// Stored in m_view for the view property to cast and return.
			m_view = CreateAccess(typeof(GMHtml5Options_View));

		}
		///////////////////////////////////////////////////////////////////////////
		//
		//	Model References
		//
		///////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Clear all references to MVC objects
		/// </summary>
		internal override void DeleteMVCObjectReferences()
		{
			// No HTML5 option field holds an MVC object, so there is nothing to clear beyond what
			// the base does.
			base.DeleteMVCObjectReferences();
		}
		
		///////////////////////////////////////////////////////////////////////////
		//
		//	Dispose or destroy this Model
		//
		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Destroy this model and all of it's sub models
		/// </summary>
		internal override void DestroyMVCObjectReferences()
		{
			// Only delegates; this model owns no sub-models to destroy.
			base.DestroyMVCObjectReferences();
		}	
		
		/// <summary>
		/// Destroy this model and all of it's sub models
		/// </summary>
		internal override void DisposeMVCObjectReferences()
		{
			// Only delegates, for the same reason as the destroy step.
			base.DisposeMVCObjectReferences();
		}	
		
		/// <summary>
		/// Push Model ConfigDeltas off onto a stack before another config is applied
		/// </summary>
		internal override void PushConfig_Collections(string _configName)
		{
			// Only delegates; this model keeps no collections of its own to push.
			base.PushConfig_Collections(_configName);
		}

		/// <summary>
		/// Pop the requested configs
		/// </summary>
		internal override void PopConfig_Collections()
		{
			// Only delegates, matching the push step above.
			base.PopConfig_Collections();
		}

		/// <summary>
		/// Apply the ConfigDelta's to this class
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		/// <summary>
		/// Adds this Models config delta's to the _configDeltas Dictionary
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{ 
			// DON'T HAVE A PARENT ENTRY
		}

		/// <summary>
		/// Initialise anything required to use this model
		/// </summary>
		public override void Finalise()
		{
			//invalid values being sent across legacy API in some instances
			if (option_html5_version == null)
			{
				// These repairs go through the property setters, so on a locked or deleted model
				// they are ignored and the null remains.
				option_html5_version = new SolbeTec.Core.Utils.BuildVersion();
			}
			// Turns null into an empty string; an already empty or whitespace id is left
			// untouched.
			if (option_html5_flurry_id == null)
			{
				option_html5_flurry_id = "";
			}
			// Same null-to-empty repair as the flurry id.
			if (option_html5_google_tracking_id == null)
			{
				option_html5_google_tracking_id = "";
			}

			// replace invalid strings with paths to profile files uri
			if (String.IsNullOrWhiteSpace(option_html5_icon))
			{
				// Whitespace counts as blank, so a value of "  " is also replaced by the default
				// path, not just null or empty.
				option_html5_icon = "${base_options_dir}\\html5\\fav.ico";
			}
			// The splash path gets the same blank check and default restore as the icon.
			if (String.IsNullOrWhiteSpace(option_html5_splash_png))
			{
				option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
			}

			// finalise our direct sub-models
			base.Finalise();
		}
		

		/// <summary>
		/// Perform any required conversions
		/// </summary>
		public override void FixDeprecatedValues()
		{
			//Default icon
			if (FileError.FileNotFound == FileSystem.FileExists(option_html5_icon).wait())
            {
				// wait() blocks until the existence check finishes. Only a FileNotFound result
				// resets the path, so any other error code leaves the stored value as it was.
				option_html5_icon = "${base_options_dir}\\html5\\fav.ico";
			}
			//Default splash 
			if (FileError.FileNotFound == FileSystem.FileExists(option_html5_splash_png).wait())
			{
				// The splash path is checked the same way, after the icon. The base conversions
				// run only once both checks have completed.
				option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
			}
			// Base fixes run after this model's own path resets.
			base.FixDeprecatedValues();
		}

		/// <summary>
		/// Hides the base Clone with a typed version. The cast throws InvalidCastException if the
		/// base ever returned another model type.
		/// </summary>
		public new GMHtml5Options_Model Clone()
		{
			// Leaves the copying to the base Clone and only narrows the result's type.
			return (GMHtml5Options_Model)base.Clone();
		}

		/// <summary>
		/// A nested contract whose members have no matching fields among this model's options.
		/// Because of the DataMember attributes, DataContractSerializer includes these internal
		/// properties even though they are not public.
		/// </summary>
		[DataContract]
		internal class OriginalFormat
		{
			/// <summary>
			/// Each auto-property here keeps its own value, separate from the option_html5_ fields
			/// of the outer model.
			/// </summary>
			[DataMember]
			internal bool option_html5_generate_spotify_app { get; set; }

			[DataMember]
			internal String option_html5_browser_path { get; set; }

			/// <summary>
			/// An int member, so when a value is not set it defaults to 0.
			/// </summary>
			[DataMember]
			internal int option_html5_webserver_port { get; set; }

			[DataMember]
			internal String option_html5_webserver_ips { get; set; }

			/// <summary>
			/// Defaults to false, like every bool auto-property in this nested type.
			/// </summary>
			[DataMember]
			internal bool option_html5_advertising_enable { get; set; }

			[DataMember]
			internal bool option_html5_use_test_ads { get; set; }

			[DataMember]
			internal String option_html5_advertising_type { get; set; }

			/// <summary>
			/// A string member, which stays null when no value is ever assigned.
			/// </summary>
			[DataMember]
			internal String option_html5_advertising_key { get; set; }
		}
	}
}
