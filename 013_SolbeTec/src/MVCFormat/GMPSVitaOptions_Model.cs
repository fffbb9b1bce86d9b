/*
 * Holds the PS Vita build settings as one serializable model of twenty options, each a private
 * backing field paired with a [DataMember] property. Every property reads through
 * GetConfigProperty and writes through SetConfigProperty under its own string key, then raises
 * Throw_OnChange with that same key, so the key must match in the getter, the setter and the
 * event. Writes are dropped while the model is locked or deleted, or when the new value does not
 * differ. Copy moves all twenty backing fields over from another instance, and the controller and
 * view are created lazily on first access through CreateAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// The PS Vita platform options (their controller and view stand in GMOptionsBase.cs).
    /// </summary>
    [DataContract]
    public class GMPSVitaOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Parses the string on every read, so each access yields a freshly parsed MVCVersion; the
        /// two non-clone constructors stamp it into m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Hides the base controller with the derived type; the first read calls CreateController
        /// to fill m_controller, and the as-cast yields null rather than throwing if the stored
        /// object is not a GMPSVitaOptions_Controller. Because it uses new, callers holding a
        /// base-typed reference reach the base member instead.
        /// </summary>
        public new GMPSVitaOptions_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMPSVitaOptions_Controller; } }
        /// <summary>
        /// Same lazy pattern as controller, filling m_view through CreateView on the first read.
        /// </summary>
        public new GMPSVitaOptions_View view { get { if (m_view == null) { CreateView(); } return m_view as GMPSVitaOptions_View; } }
        /// <summary>
        /// Always reports GMOptionsBase_Model, whatever the instance.
        /// </summary>
        public new Type parentType { get { return typeof(GMOptionsBase_Model); } }
        /// <summary>
        /// Returns the instance itself, typed as its base, rather than a separate parent object.
        /// </summary>
        public new GMOptionsBase_Model parent { get { return this; } }

        /// <summary>
        /// Backing fields start as empty strings, false, zero or a new BuildVersion. The getters
        /// pass them to GetConfigProperty along with each key, and Copy compares and overwrites
        /// them directly.
        /// </summary>
        private BuildVersion m_option_psvita_version = new BuildVersion();
        /// <summary>
        /// Every property below follows the same setter flow. If m_locked or m_deleted is set, the
        /// assignment is silently ignored. Otherwise ComparePropertyValue checks the new value
        /// against the current getter result. Only a differing value is stored through
        /// SetConfigProperty, which receives the backing field by ref, and is then followed by
        /// Throw_OnChange with the key. Example: assigning a value equal to the current one stores
        /// nothing and raises no event.
        /// </summary>
        [DataMember]
        public BuildVersion option_psvita_version { get { return (BuildVersion)GetConfigProperty("option_psvita_version", m_option_psvita_version); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_version)) { SetConfigProperty<BuildVersion>("option_psvita_version", value, ref m_option_psvita_version); Throw_OnChange("option_psvita_version"); } } }
        /// <summary>
        /// The key passed to GetConfigProperty, SetConfigProperty and Throw_OnChange is the
        /// property name as a literal string. Renaming the property without changing all three
        /// literals splits reading, writing and notification onto different keys.
        /// </summary>
        private string m_option_psvita_package_id = "";
        [DataMember]
        public string option_psvita_package_id { get { return (string)GetConfigProperty("option_psvita_package_id", m_option_psvita_package_id); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_package_id)) { SetConfigProperty<string>("option_psvita_package_id", value, ref m_option_psvita_package_id); Throw_OnChange("option_psvita_package_id"); } } }
        private string m_option_psvita_passcode = "";
        [DataMember]
        public string option_psvita_passcode { get { return (string)GetConfigProperty("option_psvita_passcode", m_option_psvita_passcode); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_passcode)) { SetConfigProperty<string>("option_psvita_passcode", value, ref m_option_psvita_passcode); Throw_OnChange("option_psvita_passcode"); } } }
        private string m_option_psvita_comms_id = "";
        [DataMember]
        public string option_psvita_comms_id { get { return (string)GetConfigProperty("option_psvita_comms_id", m_option_psvita_comms_id); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_comms_id)) { SetConfigProperty<string>("option_psvita_comms_id", value, ref m_option_psvita_comms_id); Throw_OnChange("option_psvita_comms_id"); } } }
        private string m_option_psvita_comms_sig = "";
        [DataMember]
        public string option_psvita_comms_sig { get { return (string)GetConfigProperty("option_psvita_comms_sig", m_option_psvita_comms_sig); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_comms_sig)) { SetConfigProperty<string>("option_psvita_comms_sig", value, ref m_option_psvita_comms_sig); Throw_OnChange("option_psvita_comms_sig"); } } }
        private string m_option_psvita_comms_pass = "";
        [DataMember]
        public string option_psvita_comms_pass { get { return (string)GetConfigProperty("option_psvita_comms_pass", m_option_psvita_comms_pass); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_comms_pass)) { SetConfigProperty<string>("option_psvita_comms_pass", value, ref m_option_psvita_comms_pass); Throw_OnChange("option_psvita_comms_pass"); } } }
        private string m_option_psvita_company = "";
        [DataMember]
        public string option_psvita_company { get { return (string)GetConfigProperty("option_psvita_company", m_option_psvita_company); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_company)) { SetConfigProperty<string>("option_psvita_company", value, ref m_option_psvita_company); Throw_OnChange("option_psvita_company"); } } }
        private string m_option_psvita_product = "";
        [DataMember]
        public string option_psvita_product { get { return (string)GetConfigProperty("option_psvita_product", m_option_psvita_product); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_product)) { SetConfigProperty<string>("option_psvita_product", value, ref m_option_psvita_product); Throw_OnChange("option_psvita_product"); } } }
        private string m_option_psvita_copyright = "";
        [DataMember]
        public string option_psvita_copyright { get { return (string)GetConfigProperty("option_psvita_copyright", m_option_psvita_copyright); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_copyright)) { SetConfigProperty<string>("option_psvita_copyright", value, ref m_option_psvita_copyright); Throw_OnChange("option_psvita_copyright"); } } }
        private string m_option_psvita_description = "";
        [DataMember]
        public string option_psvita_description { get { return (string)GetConfigProperty("option_psvita_description", m_option_psvita_description); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_description)) { SetConfigProperty<string>("option_psvita_description", value, ref m_option_psvita_description); Throw_OnChange("option_psvita_description"); } } }
        private string m_option_psvita_splash_screen = "";
        [DataMember]
        public string option_psvita_splash_screen { get { return (string)GetConfigProperty("option_psvita_splash_screen", m_option_psvita_splash_screen); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_splash_screen)) { SetConfigProperty<string>("option_psvita_splash_screen", value, ref m_option_psvita_splash_screen); Throw_OnChange("option_psvita_splash_screen"); } } }
        private string m_option_psvita_background = "";
        [DataMember]
        public string option_psvita_background { get { return (string)GetConfigProperty("option_psvita_background", m_option_psvita_background); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_background)) { SetConfigProperty<string>("option_psvita_background", value, ref m_option_psvita_background); Throw_OnChange("option_psvita_background"); } } }
        private string m_option_psvita_startup = "";
        [DataMember]
        public string option_psvita_startup { get { return (string)GetConfigProperty("option_psvita_startup", m_option_psvita_startup); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_startup)) { SetConfigProperty<string>("option_psvita_startup", value, ref m_option_psvita_startup); Throw_OnChange("option_psvita_startup"); } } }
        /// <summary>
        /// The bool and int getters unbox the object returned by GetConfigProperty, so a null there
        /// throws NullReferenceException and a value of another type throws InvalidCastException at
        /// the cast.
        /// </summary>
        private bool m_option_psvita_interpolate_pixels = false;
        [DataMember]
        public bool option_psvita_interpolate_pixels { get { return (bool)GetConfigProperty("option_psvita_interpolate_pixels", m_option_psvita_interpolate_pixels); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_interpolate_pixels)) { SetConfigProperty<bool>("option_psvita_interpolate_pixels", value, ref m_option_psvita_interpolate_pixels); Throw_OnChange("option_psvita_interpolate_pixels"); } } }
        private bool m_option_psvita_display_cursor = false;
        [DataMember]
        public bool option_psvita_display_cursor { get { return (bool)GetConfigProperty("option_psvita_display_cursor", m_option_psvita_display_cursor); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_display_cursor)) { SetConfigProperty<bool>("option_psvita_display_cursor", value, ref m_option_psvita_display_cursor); Throw_OnChange("option_psvita_display_cursor"); } } }
        private bool m_option_psvita_fronttouch = false;
        [DataMember]
        public bool option_psvita_fronttouch { get { return (bool)GetConfigProperty("option_psvita_fronttouch", m_option_psvita_fronttouch); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_fronttouch)) { SetConfigProperty<bool>("option_psvita_fronttouch", value, ref m_option_psvita_fronttouch); Throw_OnChange("option_psvita_fronttouch"); } } }
        private bool m_option_psvita_reartouch = false;
        [DataMember]
        public bool option_psvita_reartouch { get { return (bool)GetConfigProperty("option_psvita_reartouch", m_option_psvita_reartouch); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_reartouch)) { SetConfigProperty<bool>("option_psvita_reartouch", value, ref m_option_psvita_reartouch); Throw_OnChange("option_psvita_reartouch"); } } }
        /// <summary>
        /// The setter has no range check, so any int that differs from the current value is
        /// accepted and stored.
        /// </summary>
        private int m_option_psvita_scale = 0;
        [DataMember]
        public int option_psvita_scale { get { return (int)GetConfigProperty("option_psvita_scale", m_option_psvita_scale); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_scale)) { SetConfigProperty<int>("option_psvita_scale", value, ref m_option_psvita_scale); Throw_OnChange("option_psvita_scale"); } } }
        private string m_option_psvita_texture_page = "";
        [DataMember]
        public string option_psvita_texture_page { get { return (string)GetConfigProperty("option_psvita_texture_page", m_option_psvita_texture_page); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_texture_page)) { SetConfigProperty<string>("option_psvita_texture_page", value, ref m_option_psvita_texture_page); Throw_OnChange("option_psvita_texture_page"); } } }
        private string m_option_psvita_icon = "";
        [DataMember]
        public string option_psvita_icon { get { return (string)GetConfigProperty("option_psvita_icon", m_option_psvita_icon); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_psvita_icon)) { SetConfigProperty<string>("option_psvita_icon", value, ref m_option_psvita_icon); Throw_OnChange("option_psvita_icon"); } } }

        /// <summary>
        /// The plain constructors assign the model name and version after the base constructor has
        /// run, so these values win over anything the base sets.
        /// </summary>
        public GMPSVitaOptions_Model() : base()
        {
            m_modelName = "GMPSVitaOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Hands the id and ModelManager to the base before applying the same name and version as
        /// the parameterless form.
        /// </summary>
        public GMPSVitaOptions_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMPSVitaOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Passes the source model to the base constructor for cloning; only the model name is
        /// assigned here afterwards.
        /// </summary>
        public GMPSVitaOptions_Model(Guid _id, ModelManager _pModelManager, GMPSVitaOptions_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMPSVitaOptions";
        }

        /// <summary>
        /// Runs the base copy first, then copies each backing field that differs. Fields are read
        /// and written directly, which bypasses GetConfigProperty, SetConfigProperty,
        /// ComparePropertyValue and the setters' lock and deleted checks.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Any change events raised by the base copy come before the PS Vita option events
            // raised below.
            base.Copy(_copyModel, _sendEvents);
            // The as-cast gives null for a source of another model type. In that case only the
            // base copy takes effect and no PS Vita option changes.
            GMPSVitaOptions_Model obj = _copyModel as GMPSVitaOptions_Model;
            if (obj != null)
            {
                // Each line uses the static object.Equals, which tolerates null on either side. It
                // raises Throw_OnChange for that key only when the value actually changed and
                // _sendEvents is true; with _sendEvents false the fields update silently.
                if (!Equals(m_option_psvita_version, obj.m_option_psvita_version)) { m_option_psvita_version = obj.m_option_psvita_version; if (_sendEvents) Throw_OnChange("option_psvita_version"); }
                if (!Equals(m_option_psvita_package_id, obj.m_option_psvita_package_id)) { m_option_psvita_package_id = obj.m_option_psvita_package_id; if (_sendEvents) Throw_OnChange("option_psvita_package_id"); }
                if (!Equals(m_option_psvita_passcode, obj.m_option_psvita_passcode)) { m_option_psvita_passcode = obj.m_option_psvita_passcode; if (_sendEvents) Throw_OnChange("option_psvita_passcode"); }
                if (!Equals(m_option_psvita_comms_id, obj.m_option_psvita_comms_id)) { m_option_psvita_comms_id = obj.m_option_psvita_comms_id; if (_sendEvents) Throw_OnChange("option_psvita_comms_id"); }
                if (!Equals(m_option_psvita_comms_sig, obj.m_option_psvita_comms_sig)) { m_option_psvita_comms_sig = obj.m_option_psvita_comms_sig; if (_sendEvents) Throw_OnChange("option_psvita_comms_sig"); }
                if (!Equals(m_option_psvita_comms_pass, obj.m_option_psvita_comms_pass)) { m_option_psvita_comms_pass = obj.m_option_psvita_comms_pass; if (_sendEvents) Throw_OnChange("option_psvita_comms_pass"); }
                if (!Equals(m_option_psvita_company, obj.m_option_psvita_company)) { m_option_psvita_company = obj.m_option_psvita_company; if (_sendEvents) Throw_OnChange("option_psvita_company"); }
                if (!Equals(m_option_psvita_product, obj.m_option_psvita_product)) { m_option_psvita_product = obj.m_option_psvita_product; if (_sendEvents) Throw_OnChange("option_psvita_product"); }
                if (!Equals(m_option_psvita_copyright, obj.m_option_psvita_copyright)) { m_option_psvita_copyright = obj.m_option_psvita_copyright; if (_sendEvents) Throw_OnChange("option_psvita_copyright"); }
                if (!Equals(m_option_psvita_description, obj.m_option_psvita_description)) { m_option_psvita_description = obj.m_option_psvita_description; if (_sendEvents) Throw_OnChange("option_psvita_description"); }
                if (!Equals(m_option_psvita_splash_screen, obj.m_option_psvita_splash_screen)) { m_option_psvita_splash_screen = obj.m_option_psvita_splash_screen; if (_sendEvents) Throw_OnChange("option_psvita_splash_screen"); }
                if (!Equals(m_option_psvita_background, obj.m_option_psvita_background)) { m_option_psvita_background = obj.m_option_psvita_background; if (_sendEvents) Throw_OnChange("option_psvita_background"); }
                if (!Equals(m_option_psvita_startup, obj.m_option_psvita_startup)) { m_option_psvita_startup = obj.m_option_psvita_startup; if (_sendEvents) Throw_OnChange("option_psvita_startup"); }
                // For the bool and int fields, Equals compares the boxed values by value, so
                // identical flags raise no event. Example: copying a source whose fronttouch is
                // true onto a model whose fronttouch is already true changes nothing and notifies
                // nobody.
                if (!Equals(m_option_psvita_interpolate_pixels, obj.m_option_psvita_interpolate_pixels)) { m_option_psvita_interpolate_pixels = obj.m_option_psvita_interpolate_pixels; if (_sendEvents) Throw_OnChange("option_psvita_interpolate_pixels"); }
                if (!Equals(m_option_psvita_display_cursor, obj.m_option_psvita_display_cursor)) { m_option_psvita_display_cursor = obj.m_option_psvita_display_cursor; if (_sendEvents) Throw_OnChange("option_psvita_display_cursor"); }
                if (!Equals(m_option_psvita_fronttouch, obj.m_option_psvita_fronttouch)) { m_option_psvita_fronttouch = obj.m_option_psvita_fronttouch; if (_sendEvents) Throw_OnChange("option_psvita_fronttouch"); }
                if (!Equals(m_option_psvita_reartouch, obj.m_option_psvita_reartouch)) { m_option_psvita_reartouch = obj.m_option_psvita_reartouch; if (_sendEvents) Throw_OnChange("option_psvita_reartouch"); }
                if (!Equals(m_option_psvita_scale, obj.m_option_psvita_scale)) { m_option_psvita_scale = obj.m_option_psvita_scale; if (_sendEvents) Throw_OnChange("option_psvita_scale"); }
                if (!Equals(m_option_psvita_texture_page, obj.m_option_psvita_texture_page)) { m_option_psvita_texture_page = obj.m_option_psvita_texture_page; if (_sendEvents) Throw_OnChange("option_psvita_texture_page"); }
                // Copy covers only the fields listed in this block, so an option without a line
                // here is not carried over from the source.
                if (!Equals(m_option_psvita_icon, obj.m_option_psvita_icon)) { m_option_psvita_icon = obj.m_option_psvita_icon; if (_sendEvents) Throw_OnChange("option_psvita_icon"); }
            }
        }

        /// <summary>
        /// CreateAccess receives the concrete controller type, and the result lands in
        /// m_controller, which the controller property casts back.
        /// </summary>
        protected override void CreateController() { m_controller = CreateAccess(typeof(GMPSVitaOptions_Controller)); }
        /// <summary>
        /// Mirrors CreateController for the view, filling m_view.
        /// </summary>
        protected override void CreateView() { m_view = CreateAccess(typeof(GMPSVitaOptions_View)); }

        /// <summary>
        /// Hides the base Clone and casts its result with a direct cast. If the base returned
        /// another type, this throws InvalidCastException rather than yielding null.
        /// </summary>
        public new GMPSVitaOptions_Model Clone() { return (GMPSVitaOptions_Model)(base.Clone()); }
    }
}
