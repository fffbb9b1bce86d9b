/*
 * Holds one options record of build settings for a single console target: package and title
 * identifiers, image and data-file paths, display and scaling flags, and four integer memory
 * settings, each with a default. Every public option reads through GetConfigProperty with its
 * backing field passed in, and writes through SetConfigProperty followed by Throw_OnChange, unless
 * the model is locked or deleted or the value is unchanged. Copy and OverwriteWithModel move raw
 * backing fields from another model of the same type, either raising change events or adding
 * entries to a caller's change list. Finalise and FixDeprecatedValues repair stored values and
 * then hand over to the base class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Core.CoreOS.FileAPI;
using SolbeTec.MVC;



namespace SolbeTec.MVCFormat
{
	#region GMPS4Options_Model

	/// <summary>
	/// Model for this target's options, serialised as a data contract. The controller and view are
	/// built lazily through the overrides near the end, and most lifecycle hooks only forward to
	/// GMOptionsBase_Model.
	/// </summary>
	[System.Runtime.Serialization.DataContract]	public class GMPS4Options_Model : GMOptionsBase_Model
	{
		#region static properties

		/// <summary>
		/// Parsed anew on every read. The first two constructors stamp it onto m_mvcversion, and
		/// FixDeprecatedValues compares a loaded model's version against the same "1.1" text to
		/// decide whether the old image layout must be converted.
		/// </summary>
		internal static SolbeTec.MVC.MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.1"); } }

		#endregion
		#region properties

		/// <summary>
		/// On first access CreateController fills m_controller. The "as" cast then returns null
		/// rather than throwing if the stored object is not a GMPS4Options_Controller.
		/// </summary>
		public GMPS4Options_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMPS4Options_Controller; } }
		/// <summary>
		/// Lazy in the same way as controller: CreateView runs only while m_view is null, and a
		/// non-matching type yields null.
		/// </summary>
		public GMPS4Options_View view { get { if (m_view == null) { CreateView(); } return m_view as GMPS4Options_View; } }

		/// <summary>
		/// Reports the base options type rather than this class.
		/// </summary>
		public System.Type parentType { get { return typeof(GMOptionsBase_Model); } }
		/// <summary>
		/// Returns this same instance, typed as the base options model, so no separate parent
		/// object exists.
		/// </summary>
		public GMOptionsBase_Model parent { get { return this; } }

		/// <summary>
		/// Every option below follows this pattern. The getter passes the key and backing field to
		/// GetConfigProperty and casts the result. The setter does nothing when m_locked or
		/// m_deleted is set, or when ComparePropertyValue finds the new value equal to the current
		/// getter result. Otherwise it stores through SetConfigProperty by ref and then calls
		/// Throw_OnChange with the same key text.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public SolbeTec.Core.Utils.BuildVersion option_ps4_version { get { return (SolbeTec.Core.Utils.BuildVersion)GetConfigProperty("option_ps4_version", m_option_ps4_version); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_version)) { this.SetConfigProperty("option_ps4_version", value, ref m_option_ps4_version); Throw_OnChange("option_ps4_version"); } } }

		/// <summary>
		/// The key string must match the property name exactly, because Copy and OverwriteWithModel
		/// report changes under the same literal names.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string option_ps4_package_id { get { return (string)GetConfigProperty("option_ps4_package_id", m_option_ps4_package_id); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_package_id)) { this.SetConfigProperty("option_ps4_package_id", value, ref m_option_ps4_package_id); Throw_OnChange("option_ps4_package_id"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_passcode { get { return (string)GetConfigProperty("option_ps4_passcode", m_option_ps4_passcode); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_passcode)) { this.SetConfigProperty("option_ps4_passcode", value, ref m_option_ps4_passcode); Throw_OnChange("option_ps4_passcode"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_nptitleid { get { return (string)GetConfigProperty("option_ps4_nptitleid", m_option_ps4_nptitleid); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_nptitleid)) { this.SetConfigProperty("option_ps4_nptitleid", value, ref m_option_ps4_nptitleid); Throw_OnChange("option_ps4_nptitleid"); } } }

		/// <summary>
		/// The equality check compares against the resolved getter value, not the raw m_ field, so
		/// assigning a value that only matches the field can still trigger a store.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string option_ps4_nptitlesecret { get { return (string)GetConfigProperty("option_ps4_nptitlesecret", m_option_ps4_nptitlesecret); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_nptitlesecret)) { this.SetConfigProperty("option_ps4_nptitlesecret", value, ref m_option_ps4_nptitlesecret); Throw_OnChange("option_ps4_nptitlesecret"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_paramsfo { get { return (string)GetConfigProperty("option_ps4_paramsfo", m_option_ps4_paramsfo); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_paramsfo)) { this.SetConfigProperty("option_ps4_paramsfo", value, ref m_option_ps4_paramsfo); Throw_OnChange("option_ps4_paramsfo"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_nptitledat { get { return (string)GetConfigProperty("option_ps4_nptitledat", m_option_ps4_nptitledat); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_nptitledat)) { this.SetConfigProperty("option_ps4_nptitledat", value, ref m_option_ps4_nptitledat); Throw_OnChange("option_ps4_nptitledat"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_trophyedit { get { return (string)GetConfigProperty("option_ps4_trophyedit", m_option_ps4_trophyedit); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_trophyedit)) { this.SetConfigProperty("option_ps4_trophyedit", value, ref m_option_ps4_trophyedit); Throw_OnChange("option_ps4_trophyedit"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_shareparam { get { return (string)GetConfigProperty("option_ps4_shareparam", m_option_ps4_shareparam); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_shareparam)) { this.SetConfigProperty("option_ps4_shareparam", value, ref m_option_ps4_shareparam); Throw_OnChange("option_ps4_shareparam"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_pronunciation { get { return (string)GetConfigProperty("option_ps4_pronunciation", m_option_ps4_pronunciation); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_pronunciation)) { this.SetConfigProperty("option_ps4_pronunciation", value, ref m_option_ps4_pronunciation); Throw_OnChange("option_ps4_pronunciation"); } } }

		/// <summary>
		/// The splash and trophy screen paths are swapped by FixDeprecatedValues for models older
		/// than version 1.1. They are also reset to their defaults by Finalise when blank and by
		/// FixDeprecatedValues when the file is not found.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string option_ps4_splash_screen { get { return (string)GetConfigProperty("option_ps4_splash_screen", m_option_ps4_splash_screen); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_splash_screen)) { this.SetConfigProperty("option_ps4_splash_screen", value, ref m_option_ps4_splash_screen); Throw_OnChange("option_ps4_splash_screen"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_save_data_icon { get { return (string)GetConfigProperty("option_ps4_save_data_icon", m_option_ps4_save_data_icon); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_save_data_icon)) { this.SetConfigProperty("option_ps4_save_data_icon", value, ref m_option_ps4_save_data_icon); Throw_OnChange("option_ps4_save_data_icon"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_trophy_screen { get { return (string)GetConfigProperty("option_ps4_trophy_screen", m_option_ps4_trophy_screen); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_trophy_screen)) { this.SetConfigProperty("option_ps4_trophy_screen", value, ref m_option_ps4_trophy_screen); Throw_OnChange("option_ps4_trophy_screen"); } } }

		/// <summary>
		/// The getter unboxes the config result to bool, so a stored value of any other type throws
		/// an InvalidCastException instead of converting.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public bool option_ps4_interpolate_pixels { get { return (bool)GetConfigProperty("option_ps4_interpolate_pixels", m_option_ps4_interpolate_pixels); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_interpolate_pixels)) { this.SetConfigProperty("option_ps4_interpolate_pixels", value, ref m_option_ps4_interpolate_pixels); Throw_OnChange("option_ps4_interpolate_pixels"); } } }

		[System.Runtime.Serialization.DataMember]
		public bool option_ps4_display_cursor { get { return (bool)GetConfigProperty("option_ps4_display_cursor", m_option_ps4_display_cursor); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_display_cursor)) { this.SetConfigProperty("option_ps4_display_cursor", value, ref m_option_ps4_display_cursor); Throw_OnChange("option_ps4_display_cursor"); } } }

		/// <summary>
		/// Stored as a plain int with a default of 100. No range check is applied on set, so any
		/// integer, including zero or a negative value, is accepted.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int option_ps4_scale { get { return (int)GetConfigProperty("option_ps4_scale", m_option_ps4_scale); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_scale)) { this.SetConfigProperty("option_ps4_scale", value, ref m_option_ps4_scale); Throw_OnChange("option_ps4_scale"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_texture_page { get { return (string)GetConfigProperty("option_ps4_texture_page", m_option_ps4_texture_page); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_texture_page)) { this.SetConfigProperty("option_ps4_texture_page", value, ref m_option_ps4_texture_page); Throw_OnChange("option_ps4_texture_page"); } } }

		/// <summary>
		/// A default of -1 is used here. FixDeprecatedValues turns a stored 0 into -1, so 0 never
		/// survives that pass for either display dimension.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int option_ps4_max_display_width { get { return (int)GetConfigProperty("option_ps4_max_display_width", m_option_ps4_max_display_width); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_max_display_width)) { this.SetConfigProperty("option_ps4_max_display_width", value, ref m_option_ps4_max_display_width); Throw_OnChange("option_ps4_max_display_width"); } } }

		[System.Runtime.Serialization.DataMember]
		public int option_ps4_max_display_height { get { return (int)GetConfigProperty("option_ps4_max_display_height", m_option_ps4_max_display_height); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_max_display_height)) { this.SetConfigProperty("option_ps4_max_display_height", value, ref m_option_ps4_max_display_height); Throw_OnChange("option_ps4_max_display_height"); } } }

		/// <summary>
		/// The icon and share overlay image follow the same repair rules as the splash screen: a
		/// blank value is refilled in Finalise, and a missing file is refilled in
		/// FixDeprecatedValues.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string option_ps4_icon { get { return (string)GetConfigProperty("option_ps4_icon", m_option_ps4_icon); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_icon)) { this.SetConfigProperty("option_ps4_icon", value, ref m_option_ps4_icon); Throw_OnChange("option_ps4_icon"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_shareoverlay_image { get { return (string)GetConfigProperty("option_ps4_shareoverlay_image", m_option_ps4_shareoverlay_image); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_shareoverlay_image)) { this.SetConfigProperty("option_ps4_shareoverlay_image", value, ref m_option_ps4_shareoverlay_image); Throw_OnChange("option_ps4_shareoverlay_image"); } } }

		/// <summary>
		/// The six _file and _sig paths starting here can be set like the others, but Finalise
		/// reassigns all of them to fixed ${options_dir} paths each time it runs.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string option_ps4_nptitledat_file { get { return (string)GetConfigProperty("option_ps4_nptitledat_file", m_option_ps4_nptitledat_file); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_nptitledat_file)) { this.SetConfigProperty("option_ps4_nptitledat_file", value, ref m_option_ps4_nptitledat_file); Throw_OnChange("option_ps4_nptitledat_file"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_paramsfo_file { get { return (string)GetConfigProperty("option_ps4_paramsfo_file", m_option_ps4_paramsfo_file); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_paramsfo_file)) { this.SetConfigProperty("option_ps4_paramsfo_file", value, ref m_option_ps4_paramsfo_file); Throw_OnChange("option_ps4_paramsfo_file"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_trophy00trp_file { get { return (string)GetConfigProperty("option_ps4_trophy00trp_file", m_option_ps4_trophy00trp_file); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_trophy00trp_file)) { this.SetConfigProperty("option_ps4_trophy00trp_file", value, ref m_option_ps4_trophy00trp_file); Throw_OnChange("option_ps4_trophy00trp_file"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_shareparam_file { get { return (string)GetConfigProperty("option_ps4_shareparam_file", m_option_ps4_shareparam_file); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_shareparam_file)) { this.SetConfigProperty("option_ps4_shareparam_file", value, ref m_option_ps4_shareparam_file); Throw_OnChange("option_ps4_shareparam_file"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_pronunciation_file { get { return (string)GetConfigProperty("option_ps4_pronunciation_file", m_option_ps4_pronunciation_file); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_pronunciation_file)) { this.SetConfigProperty("option_ps4_pronunciation_file", value, ref m_option_ps4_pronunciation_file); Throw_OnChange("option_ps4_pronunciation_file"); } } }

		[System.Runtime.Serialization.DataMember]
		public string option_ps4_pronunciation_sig { get { return (string)GetConfigProperty("option_ps4_pronunciation_sig", m_option_ps4_pronunciation_sig); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_pronunciation_sig)) { this.SetConfigProperty("option_ps4_pronunciation_sig", value, ref m_option_ps4_pronunciation_sig); Throw_OnChange("option_ps4_pronunciation_sig"); } } }

		/// <summary>
		/// FixDeprecatedValues treats 0 as unset for this and the next three settings, restoring
		/// 2048, 1024, 2048 and 1536 respectively.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int option_ps4_onion { get { return (int)GetConfigProperty("option_ps4_onion", m_option_ps4_onion); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_onion)) { this.SetConfigProperty("option_ps4_onion", value, ref m_option_ps4_onion); Throw_OnChange("option_ps4_onion"); } } }

		[System.Runtime.Serialization.DataMember]
		public int option_ps4_garlic { get { return (int)GetConfigProperty("option_ps4_garlic", m_option_ps4_garlic); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_garlic)) { this.SetConfigProperty("option_ps4_garlic", value, ref m_option_ps4_garlic); Throw_OnChange("option_ps4_garlic"); } } }

		[System.Runtime.Serialization.DataMember]
		public int option_ps4_neo_onion { get { return (int)GetConfigProperty("option_ps4_neo_onion", m_option_ps4_neo_onion); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_neo_onion)) { this.SetConfigProperty("option_ps4_neo_onion", value, ref m_option_ps4_neo_onion); Throw_OnChange("option_ps4_neo_onion"); } } }

		[System.Runtime.Serialization.DataMember]
		public int option_ps4_neo_garlic { get { return (int)GetConfigProperty("option_ps4_neo_garlic", m_option_ps4_neo_garlic); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.option_ps4_neo_garlic)) { this.SetConfigProperty("option_ps4_neo_garlic", value, ref m_option_ps4_neo_garlic); Throw_OnChange("option_ps4_neo_garlic"); } } }


	
		#endregion
		#region vars


		/// <summary>
		/// Starts as a freshly constructed BuildVersion. Copy and OverwriteWithModel compare it
		/// with != and then assign the other model's instance directly.
		/// </summary>
		SolbeTec.Core.Utils.BuildVersion m_option_ps4_version = new SolbeTec.Core.Utils.BuildVersion();

		/// <summary>
		/// Default returned by option_ps4_package_id until a setter or configuration supplies
		/// another value.
		/// </summary>
		string m_option_ps4_package_id = "IV0000-ABCD00000_00-PLACEHOLDER00000";

		string m_option_ps4_passcode = "YOUR_PASSCODE_PLACEHOLDER_000000";

		/// <summary>
		/// The seven string options from here down to m_option_ps4_pronunciation start empty. No
		/// repair step in this class refills them.
		/// </summary>
		string m_option_ps4_nptitleid = "";

		string m_option_ps4_nptitlesecret = "";

		string m_option_ps4_paramsfo = "";

		string m_option_ps4_nptitledat = "";

		string m_option_ps4_trophyedit = "";

		string m_option_ps4_shareparam = "";

		string m_option_ps4_pronunciation = "";

		/// <summary>
		/// Image defaults use the ${base_options_dir} token, while the data-file defaults further
		/// down use ${options_dir}. The tokens are kept verbatim in these strings and are not
		/// expanded here.
		/// </summary>
		string m_option_ps4_splash_screen = "${base_options_dir}\\ps4\\sce_sys\\pic1.png";

		string m_option_ps4_save_data_icon = "${base_options_dir}\\ps4\\sce_sys\\save_data.png";

		string m_option_ps4_trophy_screen = "${base_options_dir}\\ps4\\sce_sys\\pic0.png";

		/// <summary>
		/// Both boolean display options default to true.
		/// </summary>
		bool m_option_ps4_interpolate_pixels = true;

		bool m_option_ps4_display_cursor = true;

		int m_option_ps4_scale = 100;

		/// <summary>
		/// Kept as text in width-by-height form rather than as two numbers. No parsing or
		/// validation happens in this class.
		/// </summary>
		string m_option_ps4_texture_page = "2048x2048";

		/// <summary>
		/// -1 is both the initial value and the value a stored 0 is mapped to during
		/// FixDeprecatedValues.
		/// </summary>
		int m_option_ps4_max_display_width = -1;

		int m_option_ps4_max_display_height = -1;

		string m_option_ps4_icon = "${base_options_dir}\\ps4\\sce_sys\\icon0.png";

		string m_option_ps4_shareoverlay_image = "${base_options_dir}\\ps4\\sce_sys\\shareoverlayimage.png";

		/// <summary>
		/// Same text that Finalise writes back, so a model built fresh and then finalised keeps
		/// this value unchanged.
		/// </summary>
		string m_option_ps4_nptitledat_file = "${options_dir}\\ps4\\sce_sys\\nptitle.dat";

		string m_option_ps4_paramsfo_file = "${options_dir}\\ps4\\sce_sys\\param.sfo";

		string m_option_ps4_trophy00trp_file = "${options_dir}\\ps4\\sce_sys\\trophy\\trophy00.trp";

		string m_option_ps4_shareparam_file = "${options_dir}\\ps4\\sce_sys\\shareparam.json";

		string m_option_ps4_pronunciation_file = "${options_dir}\\ps4\\sce_sys\\pronunciation.xml";

		string m_option_ps4_pronunciation_sig = "${options_dir}\\ps4\\sce_sys\\pronunciation.sig";

		/// <summary>
		/// Initial values for the four memory-style settings. They match the replacements
		/// FixDeprecatedValues uses when a stored value is 0.
		/// </summary>
		int m_option_ps4_onion = 2048;

		int m_option_ps4_garlic = 1024;

		int m_option_ps4_neo_onion = 2048;

		int m_option_ps4_neo_garlic = 1536;


		#endregion

		#region constructors

		/// <summary>
		/// Parameterless form, usable by serialisers. It sets the model name and marks the instance
		/// with the latest MVC version.
		/// </summary>
		public GMPS4Options_Model() 
		{ 
			m_modelName = "GMPS4Options";
			m_mvcversion = LatestMVCVersion;
		}	

		/// <summary>
		/// Registers the id and model manager through the base constructor, then sets the name and
		/// the latest version, as the parameterless form does.
		/// </summary>
		public GMPS4Options_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager) : base(_id, _pModelManager) 
		{ 
			m_modelName = "GMPS4Options";
			m_mvcversion = LatestMVCVersion;
		}	

		/// <summary>
		/// Clone form. Only the model name is set here; the version stays whatever the base
		/// constructor with _cloneModel leaves in m_mvcversion.
		/// </summary>
		public GMPS4Options_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMPS4Options_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) 
		{ 
			m_modelName = "GMPS4Options";
		}	


		#endregion

		#region custom code



		#endregion

		#region IModel_methods

		/// <summary>
		/// Copies the other model's raw backing fields into this one, one option at a time. It
		/// skips the locked, deleted and config-layer checks the public setters apply. When
		/// _sendEvents is true, each field that actually changed raises Throw_OnChange under its
		/// property name. If _copyModel is not a GMPS4Options_Model, only the base part is copied.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base part is copied first, so base-level events fire before any of this class's
			// option events.
			base.Copy(_copyModel, _sendEvents);

			// The "as" cast gives null for a different model type, which silently skips every
			// field below.
			GMPS4Options_Model copyModel = _copyModel as GMPS4Options_Model;
			if (copyModel != null)
			{

				// For strings, != compares text, so equal paths produce no event. The same field,
				// compare, assign and notify step repeats for every option below.
				if (this.m_option_ps4_version != copyModel.m_option_ps4_version) { this.m_option_ps4_version = copyModel.m_option_ps4_version; if (_sendEvents) Throw_OnChange("option_ps4_version"); }

				if (this.m_option_ps4_package_id != copyModel.m_option_ps4_package_id) { this.m_option_ps4_package_id = copyModel.m_option_ps4_package_id; if (_sendEvents) Throw_OnChange("option_ps4_package_id"); }

				if (this.m_option_ps4_passcode != copyModel.m_option_ps4_passcode) { this.m_option_ps4_passcode = copyModel.m_option_ps4_passcode; if (_sendEvents) Throw_OnChange("option_ps4_passcode"); }

				if (this.m_option_ps4_nptitleid != copyModel.m_option_ps4_nptitleid) { this.m_option_ps4_nptitleid = copyModel.m_option_ps4_nptitleid; if (_sendEvents) Throw_OnChange("option_ps4_nptitleid"); }

				if (this.m_option_ps4_nptitlesecret != copyModel.m_option_ps4_nptitlesecret) { this.m_option_ps4_nptitlesecret = copyModel.m_option_ps4_nptitlesecret; if (_sendEvents) Throw_OnChange("option_ps4_nptitlesecret"); }

				if (this.m_option_ps4_paramsfo != copyModel.m_option_ps4_paramsfo) { this.m_option_ps4_paramsfo = copyModel.m_option_ps4_paramsfo; if (_sendEvents) Throw_OnChange("option_ps4_paramsfo"); }

				if (this.m_option_ps4_nptitledat != copyModel.m_option_ps4_nptitledat) { this.m_option_ps4_nptitledat = copyModel.m_option_ps4_nptitledat; if (_sendEvents) Throw_OnChange("option_ps4_nptitledat"); }

				if (this.m_option_ps4_trophyedit != copyModel.m_option_ps4_trophyedit) { this.m_option_ps4_trophyedit = copyModel.m_option_ps4_trophyedit; if (_sendEvents) Throw_OnChange("option_ps4_trophyedit"); }

				if (this.m_option_ps4_shareparam != copyModel.m_option_ps4_shareparam) { this.m_option_ps4_shareparam = copyModel.m_option_ps4_shareparam; if (_sendEvents) Throw_OnChange("option_ps4_shareparam"); }

				if (this.m_option_ps4_pronunciation != copyModel.m_option_ps4_pronunciation) { this.m_option_ps4_pronunciation = copyModel.m_option_ps4_pronunciation; if (_sendEvents) Throw_OnChange("option_ps4_pronunciation"); }

				if (this.m_option_ps4_splash_screen != copyModel.m_option_ps4_splash_screen) { this.m_option_ps4_splash_screen = copyModel.m_option_ps4_splash_screen; if (_sendEvents) Throw_OnChange("option_ps4_splash_screen"); }

				if (this.m_option_ps4_save_data_icon != copyModel.m_option_ps4_save_data_icon) { this.m_option_ps4_save_data_icon = copyModel.m_option_ps4_save_data_icon; if (_sendEvents) Throw_OnChange("option_ps4_save_data_icon"); }

				if (this.m_option_ps4_trophy_screen != copyModel.m_option_ps4_trophy_screen) { this.m_option_ps4_trophy_screen = copyModel.m_option_ps4_trophy_screen; if (_sendEvents) Throw_OnChange("option_ps4_trophy_screen"); }

				// Booleans and ints compare by value, so copying a model with identical settings
				// raises no events at all.
				if (this.m_option_ps4_interpolate_pixels != copyModel.m_option_ps4_interpolate_pixels) { this.m_option_ps4_interpolate_pixels = copyModel.m_option_ps4_interpolate_pixels; if (_sendEvents) Throw_OnChange("option_ps4_interpolate_pixels"); }

				if (this.m_option_ps4_display_cursor != copyModel.m_option_ps4_display_cursor) { this.m_option_ps4_display_cursor = copyModel.m_option_ps4_display_cursor; if (_sendEvents) Throw_OnChange("option_ps4_display_cursor"); }

				if (this.m_option_ps4_scale != copyModel.m_option_ps4_scale) { this.m_option_ps4_scale = copyModel.m_option_ps4_scale; if (_sendEvents) Throw_OnChange("option_ps4_scale"); }

				if (this.m_option_ps4_texture_page != copyModel.m_option_ps4_texture_page) { this.m_option_ps4_texture_page = copyModel.m_option_ps4_texture_page; if (_sendEvents) Throw_OnChange("option_ps4_texture_page"); }

				if (this.m_option_ps4_max_display_width != copyModel.m_option_ps4_max_display_width) { this.m_option_ps4_max_display_width = copyModel.m_option_ps4_max_display_width; if (_sendEvents) Throw_OnChange("option_ps4_max_display_width"); }

				if (this.m_option_ps4_max_display_height != copyModel.m_option_ps4_max_display_height) { this.m_option_ps4_max_display_height = copyModel.m_option_ps4_max_display_height; if (_sendEvents) Throw_OnChange("option_ps4_max_display_height"); }

				if (this.m_option_ps4_icon != copyModel.m_option_ps4_icon) { this.m_option_ps4_icon = copyModel.m_option_ps4_icon; if (_sendEvents) Throw_OnChange("option_ps4_icon"); }

				if (this.m_option_ps4_shareoverlay_image != copyModel.m_option_ps4_shareoverlay_image) { this.m_option_ps4_shareoverlay_image = copyModel.m_option_ps4_shareoverlay_image; if (_sendEvents) Throw_OnChange("option_ps4_shareoverlay_image"); }

				if (this.m_option_ps4_nptitledat_file != copyModel.m_option_ps4_nptitledat_file) { this.m_option_ps4_nptitledat_file = copyModel.m_option_ps4_nptitledat_file; if (_sendEvents) Throw_OnChange("option_ps4_nptitledat_file"); }

				if (this.m_option_ps4_paramsfo_file != copyModel.m_option_ps4_paramsfo_file) { this.m_option_ps4_paramsfo_file = copyModel.m_option_ps4_paramsfo_file; if (_sendEvents) Throw_OnChange("option_ps4_paramsfo_file"); }

				if (this.m_option_ps4_trophy00trp_file != copyModel.m_option_ps4_trophy00trp_file) { this.m_option_ps4_trophy00trp_file = copyModel.m_option_ps4_trophy00trp_file; if (_sendEvents) Throw_OnChange("option_ps4_trophy00trp_file"); }

				if (this.m_option_ps4_shareparam_file != copyModel.m_option_ps4_shareparam_file) { this.m_option_ps4_shareparam_file = copyModel.m_option_ps4_shareparam_file; if (_sendEvents) Throw_OnChange("option_ps4_shareparam_file"); }

				if (this.m_option_ps4_pronunciation_file != copyModel.m_option_ps4_pronunciation_file) { this.m_option_ps4_pronunciation_file = copyModel.m_option_ps4_pronunciation_file; if (_sendEvents) Throw_OnChange("option_ps4_pronunciation_file"); }

				if (this.m_option_ps4_pronunciation_sig != copyModel.m_option_ps4_pronunciation_sig) { this.m_option_ps4_pronunciation_sig = copyModel.m_option_ps4_pronunciation_sig; if (_sendEvents) Throw_OnChange("option_ps4_pronunciation_sig"); }

				if (this.m_option_ps4_onion != copyModel.m_option_ps4_onion) { this.m_option_ps4_onion = copyModel.m_option_ps4_onion; if (_sendEvents) Throw_OnChange("option_ps4_onion"); }

				if (this.m_option_ps4_garlic != copyModel.m_option_ps4_garlic) { this.m_option_ps4_garlic = copyModel.m_option_ps4_garlic; if (_sendEvents) Throw_OnChange("option_ps4_garlic"); }

				if (this.m_option_ps4_neo_onion != copyModel.m_option_ps4_neo_onion) { this.m_option_ps4_neo_onion = copyModel.m_option_ps4_neo_onion; if (_sendEvents) Throw_OnChange("option_ps4_neo_onion"); }

				// Last option copied; the method adds nothing after this.
				if (this.m_option_ps4_neo_garlic != copyModel.m_option_ps4_neo_garlic) { this.m_option_ps4_neo_garlic = copyModel.m_option_ps4_neo_garlic; if (_sendEvents) Throw_OnChange("option_ps4_neo_garlic"); }

			}
		}

		/// <summary>
		/// Same field-by-field transfer as Copy, but each changed field adds a ModelPropertyChange
		/// naming that property to _changeList instead of raising an event. The caller can then
		/// process all changes together. _changeList must be non-null whenever a field differs, or
		/// the first Add throws.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// The base class records its own changes into the same list first, so this class's
			// entries follow the base entries.
			base.OverwriteWithModel(_copyModel, _changeList);

			// A model of another type contributes nothing here; the list keeps only the base
			// entries.
			GMPS4Options_Model copyModel = _copyModel as GMPS4Options_Model;
			if (copyModel != null)
			{

				// Entries are added only for fields whose values differ. Overwriting with an
				// identical model adds none from this class.
				if (this.m_option_ps4_version != copyModel.m_option_ps4_version) { this.m_option_ps4_version = copyModel.m_option_ps4_version; _changeList.Add(new ModelPropertyChange(this, "option_ps4_version")); }

				if (this.m_option_ps4_package_id != copyModel.m_option_ps4_package_id) { this.m_option_ps4_package_id = copyModel.m_option_ps4_package_id; _changeList.Add(new ModelPropertyChange(this, "option_ps4_package_id")); }

				if (this.m_option_ps4_passcode != copyModel.m_option_ps4_passcode) { this.m_option_ps4_passcode = copyModel.m_option_ps4_passcode; _changeList.Add(new ModelPropertyChange(this, "option_ps4_passcode")); }

				if (this.m_option_ps4_nptitleid != copyModel.m_option_ps4_nptitleid) { this.m_option_ps4_nptitleid = copyModel.m_option_ps4_nptitleid; _changeList.Add(new ModelPropertyChange(this, "option_ps4_nptitleid")); }

				if (this.m_option_ps4_nptitlesecret != copyModel.m_option_ps4_nptitlesecret) { this.m_option_ps4_nptitlesecret = copyModel.m_option_ps4_nptitlesecret; _changeList.Add(new ModelPropertyChange(this, "option_ps4_nptitlesecret")); }

				if (this.m_option_ps4_paramsfo != copyModel.m_option_ps4_paramsfo) { this.m_option_ps4_paramsfo = copyModel.m_option_ps4_paramsfo; _changeList.Add(new ModelPropertyChange(this, "option_ps4_paramsfo")); }

				if (this.m_option_ps4_nptitledat != copyModel.m_option_ps4_nptitledat) { this.m_option_ps4_nptitledat = copyModel.m_option_ps4_nptitledat; _changeList.Add(new ModelPropertyChange(this, "option_ps4_nptitledat")); }

				if (this.m_option_ps4_trophyedit != copyModel.m_option_ps4_trophyedit) { this.m_option_ps4_trophyedit = copyModel.m_option_ps4_trophyedit; _changeList.Add(new ModelPropertyChange(this, "option_ps4_trophyedit")); }

				if (this.m_option_ps4_shareparam != copyModel.m_option_ps4_shareparam) { this.m_option_ps4_shareparam = copyModel.m_option_ps4_shareparam; _changeList.Add(new ModelPropertyChange(this, "option_ps4_shareparam")); }

				if (this.m_option_ps4_pronunciation != copyModel.m_option_ps4_pronunciation) { this.m_option_ps4_pronunciation = copyModel.m_option_ps4_pronunciation; _changeList.Add(new ModelPropertyChange(this, "option_ps4_pronunciation")); }

				if (this.m_option_ps4_splash_screen != copyModel.m_option_ps4_splash_screen) { this.m_option_ps4_splash_screen = copyModel.m_option_ps4_splash_screen; _changeList.Add(new ModelPropertyChange(this, "option_ps4_splash_screen")); }

				if (this.m_option_ps4_save_data_icon != copyModel.m_option_ps4_save_data_icon) { this.m_option_ps4_save_data_icon = copyModel.m_option_ps4_save_data_icon; _changeList.Add(new ModelPropertyChange(this, "option_ps4_save_data_icon")); }

				if (this.m_option_ps4_trophy_screen != copyModel.m_option_ps4_trophy_screen) { this.m_option_ps4_trophy_screen = copyModel.m_option_ps4_trophy_screen; _changeList.Add(new ModelPropertyChange(this, "option_ps4_trophy_screen")); }

				if (this.m_option_ps4_interpolate_pixels != copyModel.m_option_ps4_interpolate_pixels) { this.m_option_ps4_interpolate_pixels = copyModel.m_option_ps4_interpolate_pixels; _changeList.Add(new ModelPropertyChange(this, "option_ps4_interpolate_pixels")); }

				if (this.m_option_ps4_display_cursor != copyModel.m_option_ps4_display_cursor) { this.m_option_ps4_display_cursor = copyModel.m_option_ps4_display_cursor; _changeList.Add(new ModelPropertyChange(this, "option_ps4_display_cursor")); }

				if (this.m_option_ps4_scale != copyModel.m_option_ps4_scale) { this.m_option_ps4_scale = copyModel.m_option_ps4_scale; _changeList.Add(new ModelPropertyChange(this, "option_ps4_scale")); }

				if (this.m_option_ps4_texture_page != copyModel.m_option_ps4_texture_page) { this.m_option_ps4_texture_page = copyModel.m_option_ps4_texture_page; _changeList.Add(new ModelPropertyChange(this, "option_ps4_texture_page")); }

				if (this.m_option_ps4_max_display_width != copyModel.m_option_ps4_max_display_width) { this.m_option_ps4_max_display_width = copyModel.m_option_ps4_max_display_width; _changeList.Add(new ModelPropertyChange(this, "option_ps4_max_display_width")); }

				if (this.m_option_ps4_max_display_height != copyModel.m_option_ps4_max_display_height) { this.m_option_ps4_max_display_height = copyModel.m_option_ps4_max_display_height; _changeList.Add(new ModelPropertyChange(this, "option_ps4_max_display_height")); }

				if (this.m_option_ps4_icon != copyModel.m_option_ps4_icon) { this.m_option_ps4_icon = copyModel.m_option_ps4_icon; _changeList.Add(new ModelPropertyChange(this, "option_ps4_icon")); }

				if (this.m_option_ps4_shareoverlay_image != copyModel.m_option_ps4_shareoverlay_image) { this.m_option_ps4_shareoverlay_image = copyModel.m_option_ps4_shareoverlay_image; _changeList.Add(new ModelPropertyChange(this, "option_ps4_shareoverlay_image")); }

				if (this.m_option_ps4_nptitledat_file != copyModel.m_option_ps4_nptitledat_file) { this.m_option_ps4_nptitledat_file = copyModel.m_option_ps4_nptitledat_file; _changeList.Add(new ModelPropertyChange(this, "option_ps4_nptitledat_file")); }

				if (this.m_option_ps4_paramsfo_file != copyModel.m_option_ps4_paramsfo_file) { this.m_option_ps4_paramsfo_file = copyModel.m_option_ps4_paramsfo_file; _changeList.Add(new ModelPropertyChange(this, "option_ps4_paramsfo_file")); }

				if (this.m_option_ps4_trophy00trp_file != copyModel.m_option_ps4_trophy00trp_file) { this.m_option_ps4_trophy00trp_file = copyModel.m_option_ps4_trophy00trp_file; _changeList.Add(new ModelPropertyChange(this, "option_ps4_trophy00trp_file")); }

				if (this.m_option_ps4_shareparam_file != copyModel.m_option_ps4_shareparam_file) { this.m_option_ps4_shareparam_file = copyModel.m_option_ps4_shareparam_file; _changeList.Add(new ModelPropertyChange(this, "option_ps4_shareparam_file")); }

				if (this.m_option_ps4_pronunciation_file != copyModel.m_option_ps4_pronunciation_file) { this.m_option_ps4_pronunciation_file = copyModel.m_option_ps4_pronunciation_file; _changeList.Add(new ModelPropertyChange(this, "option_ps4_pronunciation_file")); }

				if (this.m_option_ps4_pronunciation_sig != copyModel.m_option_ps4_pronunciation_sig) { this.m_option_ps4_pronunciation_sig = copyModel.m_option_ps4_pronunciation_sig; _changeList.Add(new ModelPropertyChange(this, "option_ps4_pronunciation_sig")); }

				if (this.m_option_ps4_onion != copyModel.m_option_ps4_onion) { this.m_option_ps4_onion = copyModel.m_option_ps4_onion; _changeList.Add(new ModelPropertyChange(this, "option_ps4_onion")); }

				if (this.m_option_ps4_garlic != copyModel.m_option_ps4_garlic) { this.m_option_ps4_garlic = copyModel.m_option_ps4_garlic; _changeList.Add(new ModelPropertyChange(this, "option_ps4_garlic")); }

				if (this.m_option_ps4_neo_onion != copyModel.m_option_ps4_neo_onion) { this.m_option_ps4_neo_onion = copyModel.m_option_ps4_neo_onion; _changeList.Add(new ModelPropertyChange(this, "option_ps4_neo_onion")); }

				if (this.m_option_ps4_neo_garlic != copyModel.m_option_ps4_neo_garlic) { this.m_option_ps4_neo_garlic = copyModel.m_option_ps4_neo_garlic; _changeList.Add(new ModelPropertyChange(this, "option_ps4_neo_garlic")); }

			}
		}

		#endregion

		#region MVC_methods

		/// <summary>
		/// No sub-models of its own are added, so the list returned is exactly what the base class
		/// builds.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			var returnValue = base.AllSubMVCModels();



			return returnValue;
		}
	
		/// <summary>
		/// Called lazily by the controller getter. The object from CreateAccess is stored untyped
		/// and cast when read.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMPS4Options_Controller));
		}

		/// <summary>
		/// Counterpart for the view getter, storing the CreateAccess result in m_view.
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMPS4Options_View));
		}

		/// <summary>
		/// The option fields hold no references to other MVC objects, so this and the next two
		/// cleanup hooks only forward to the base class.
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
		/// No collection-typed options exist here, so pushing and popping configurations is handled
		/// entirely by the base class.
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
		/// Intentionally left with no body: this model has no sub-MVC objects to forward
		/// configuration calls to.
		/// </summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		/// <summary>
		/// With no sub-models, no deltas are added to _configDeltas here.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{

		}

		/// <summary>
		/// Runs through the public setters, so a locked or deleted model is left unchanged and
		/// every actual change raises its event. The six data-file paths are always rewritten to
		/// fixed ${options_dir} locations. The five image paths are refilled only when null, empty
		/// or whitespace. base.Finalise runs last, after these values are settled.
		/// </summary>
		public override void Finalise()
		{
			// These assignments are unconditional, so any custom path set earlier for these files
			// does not survive Finalise.
			option_ps4_nptitledat_file = "${options_dir}\\ps4\\sce_sys\\nptitle.dat";
			option_ps4_paramsfo_file = "${options_dir}\\ps4\\sce_sys\\param.sfo";
			option_ps4_trophy00trp_file = "${options_dir}\\ps4\\sce_sys\\trophy\\trophy00.trp";
			option_ps4_shareparam_file = "${options_dir}\\ps4\\sce_sys\\shareparam.json";
			option_ps4_pronunciation_file = "${options_dir}\\ps4\\sce_sys\\pronunciation.xml";
			option_ps4_pronunciation_sig = "${options_dir}\\ps4\\sce_sys\\pronunciation.sig";
			// IsNullOrWhiteSpace also catches a value of only spaces. For example, " " becomes the
			// default pic1.png path, while any non-blank path is kept even if the file is missing.
			if (string.IsNullOrWhiteSpace(option_ps4_splash_screen)) option_ps4_splash_screen = "${base_options_dir}\\ps4\\sce_sys\\pic1.png"; 
			if (string.IsNullOrWhiteSpace(option_ps4_trophy_screen)) option_ps4_trophy_screen = "${base_options_dir}\\ps4\\sce_sys\\pic0.png"; 
			if (string.IsNullOrWhiteSpace(option_ps4_save_data_icon)) option_ps4_save_data_icon = "${base_options_dir}\\ps4\\sce_sys\\save_data.png"; 
			if (string.IsNullOrWhiteSpace(option_ps4_icon)) option_ps4_icon = "${base_options_dir}\\ps4\\sce_sys\\icon0.png"; 
			if (string.IsNullOrWhiteSpace(option_ps4_shareoverlay_image)) option_ps4_shareoverlay_image = "${base_options_dir}\\ps4\\sce_sys\\shareoverlayimage.png"; 
			// The base runs after this class's fixes, so it sees the repaired paths.
			base.Finalise();
		}
		/// <summary>
		/// Repairs values from older saves through the setters. Zero memory settings get their
		/// defaults, and zero display limits become -1. Models older than 1.1 have their trophy and
		/// splash paths swapped. Then each image path whose file is reported as FileNotFound is
		/// reset to its default. The base class runs last.
		/// </summary>
		public override void FixDeprecatedValues()
		{
			// 0 is treated as unset. Any other value, including a negative one, is kept as stored.
			if(option_ps4_onion == 0) option_ps4_onion = 2048;
			if(option_ps4_garlic == 0) option_ps4_garlic = 1024;
			if(option_ps4_neo_onion == 0) option_ps4_neo_onion = 2048;
			if(option_ps4_neo_garlic == 0) option_ps4_neo_garlic = 1536;
			// Converts a stored 0 to -1, the default this class uses for both limits.
			if(option_ps4_max_display_width == 0) option_ps4_max_display_width = -1;
			if(option_ps4_max_display_height == 0) option_ps4_max_display_height = -1;
			// Runs before the file checks below, so the existence test applies to the swapped
			// paths. For example, a 1.0 model with splash "a.png" and trophy "b.png" ends with
			// splash "b.png" and trophy "a.png", and then each path is checked.
			if(mvcVersion < "1.1"){
				var t = option_ps4_trophy_screen;
				option_ps4_trophy_screen = option_ps4_splash_screen;
				option_ps4_splash_screen = t;
			}
			// FileExists is waited on synchronously. Only a FileNotFound result resets the path;
			// any other result leaves the stored path as it is.
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_ps4_splash_screen, null, null).wait()) option_ps4_splash_screen = "${base_options_dir}\\ps4\\sce_sys\\pic1.png"; 
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_ps4_trophy_screen, null, null).wait()) option_ps4_trophy_screen = "${base_options_dir}\\ps4\\sce_sys\\pic0.png"; 
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_ps4_save_data_icon, null, null).wait()) option_ps4_save_data_icon = "${base_options_dir}\\ps4\\sce_sys\\save_data.png"; 
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_ps4_icon, null, null).wait()) option_ps4_icon = "${base_options_dir}\\ps4\\sce_sys\\icon0.png"; 
			if (global::Core.CoreOS.FileAPI.FileError.FileNotFound == SolbeTec.FileAPI.FileSystem.FileExists(option_ps4_shareoverlay_image, null, null).wait()) option_ps4_shareoverlay_image = "${base_options_dir}\\ps4\\sce_sys\\shareoverlayimage.png"; 
			// Base fixes run after this class's values are repaired.
			base.FixDeprecatedValues();
		}
		/// <summary>
		/// Hides the base Clone with a typed result. The cast throws InvalidCastException if the
		/// base returns any other model type.
		/// </summary>
		new public GMPS4Options_Model Clone() 
		{
			return (GMPS4Options_Model)base.Clone();
		}

		#endregion
	}

	#endregion
}
