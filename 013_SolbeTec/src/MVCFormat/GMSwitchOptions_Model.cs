/*
 * Holds the Switch options as serialisable, change-tracked properties on a model, with a
 * controller that can write them and a view that can only read them. Every model property reads
 * through GetConfigProperty with its backing field and writes through SetConfigProperty followed
 * by Throw_OnChange. Each of these calls names the property by a string that has to stay equal to
 * the property's own name. The controller and view are created on first access and reach the model
 * through m_pObject, and the controller's lock check runs ahead of the model's own. Copy moves
 * values between two models field by field and does not go through the setters.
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
    /// The Switch platform options of the 2.2 format (registered in ModelManager; the conversion copies them by name to the options of the current model, SolbeTec.Resources.GMSwitchOptions).
    /// </summary>
    [DataContract]
    public class GMSwitchOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Parsed anew on each read. The two non-clone constructors stamp it into m_mvcversion; the
        /// clone constructor sets only the name and keeps whatever version the base constructor
        /// gives it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Creates the controller on first read through CreateController, which fills m_controller.
        /// The new modifier hides the base member, so only callers typed as this class get the
        /// Switch controller. The as-cast gives null if m_controller holds some other type.
        /// </summary>
        public new GMSwitchOptions_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMSwitchOptions_Controller; } }
        /// <summary>
        /// Same lazy pattern for the view, filled by CreateView; later reads return the instance
        /// made on the first.
        /// </summary>
        public new GMSwitchOptions_View view { get { if (m_view == null) { CreateView(); } return m_view as GMSwitchOptions_View; } }
        public new Type parentType { get { return typeof(GMOptionsBase_Model); } }
        public new GMOptionsBase_Model parent { get { return this; } }

        /// <summary>
        /// Each option pairs a backing field, whose initial value is its default, with a property.
        /// The getter hands the name and the field to GetConfigProperty and casts the result. The
        /// setter does nothing when the model is locked or deleted, or when ComparePropertyValue
        /// finds the value equal to what the getter returns now. Otherwise SetConfigProperty writes
        /// it through the ref, and Throw_OnChange raises the change under the same name.
        /// </summary>
        private string m_option_switch_project_nmeta = "";
        [DataMember]
        public string option_switch_project_nmeta { get { return (string)GetConfigProperty("option_switch_project_nmeta", m_option_switch_project_nmeta); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_project_nmeta)) { SetConfigProperty<string>("option_switch_project_nmeta", value, ref m_option_switch_project_nmeta); Throw_OnChange("option_switch_project_nmeta"); } } }
        /// <summary>
        /// The boolean options all start false and the string options start empty rather than null.
        /// </summary>
        private bool m_option_switch_enable_nex_libraries = false;
        [DataMember]
        public bool option_switch_enable_nex_libraries { get { return (bool)GetConfigProperty("option_switch_enable_nex_libraries", m_option_switch_enable_nex_libraries); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_enable_nex_libraries)) { SetConfigProperty<bool>("option_switch_enable_nex_libraries", value, ref m_option_switch_enable_nex_libraries); Throw_OnChange("option_switch_enable_nex_libraries"); } } }
        private bool m_option_switch_enable_npln_libraries = false;
        [DataMember]
        public bool option_switch_enable_npln_libraries { get { return (bool)GetConfigProperty("option_switch_enable_npln_libraries", m_option_switch_enable_npln_libraries); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_enable_npln_libraries)) { SetConfigProperty<bool>("option_switch_enable_npln_libraries", value, ref m_option_switch_enable_npln_libraries); Throw_OnChange("option_switch_enable_npln_libraries"); } } }
        private bool m_option_switch_interpolate_pixels = false;
        [DataMember]
        public bool option_switch_interpolate_pixels { get { return (bool)GetConfigProperty("option_switch_interpolate_pixels", m_option_switch_interpolate_pixels); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_interpolate_pixels)) { SetConfigProperty<bool>("option_switch_interpolate_pixels", value, ref m_option_switch_interpolate_pixels); Throw_OnChange("option_switch_interpolate_pixels"); } } }
        /// <summary>
        /// The one integer option, starting at 0. Its getter casts to int, so whatever
        /// GetConfigProperty returns for this name has to be a boxed int or the cast throws.
        /// </summary>
        private int m_option_switch_scale = 0;
        [DataMember]
        public int option_switch_scale { get { return (int)GetConfigProperty("option_switch_scale", m_option_switch_scale); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_scale)) { SetConfigProperty<int>("option_switch_scale", value, ref m_option_switch_scale); Throw_OnChange("option_switch_scale"); } } }
        private string m_option_switch_texture_page = "";
        [DataMember]
        public string option_switch_texture_page { get { return (string)GetConfigProperty("option_switch_texture_page", m_option_switch_texture_page); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_texture_page)) { SetConfigProperty<string>("option_switch_texture_page", value, ref m_option_switch_texture_page); Throw_OnChange("option_switch_texture_page"); } } }
        private bool m_option_switch_check_nsp_publish_errors = false;
        [DataMember]
        public bool option_switch_check_nsp_publish_errors { get { return (bool)GetConfigProperty("option_switch_check_nsp_publish_errors", m_option_switch_check_nsp_publish_errors); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_check_nsp_publish_errors)) { SetConfigProperty<bool>("option_switch_check_nsp_publish_errors", value, ref m_option_switch_check_nsp_publish_errors); Throw_OnChange("option_switch_check_nsp_publish_errors"); } } }
        private bool m_option_switch_enable_fileaccess_checking = false;
        [DataMember]
        public bool option_switch_enable_fileaccess_checking { get { return (bool)GetConfigProperty("option_switch_enable_fileaccess_checking", m_option_switch_enable_fileaccess_checking); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_enable_fileaccess_checking)) { SetConfigProperty<bool>("option_switch_enable_fileaccess_checking", value, ref m_option_switch_enable_fileaccess_checking); Throw_OnChange("option_switch_enable_fileaccess_checking"); } } }
        private string m_option_switch_splash_screen = "";
        [DataMember]
        public string option_switch_splash_screen { get { return (string)GetConfigProperty("option_switch_splash_screen", m_option_switch_splash_screen); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_splash_screen)) { SetConfigProperty<string>("option_switch_splash_screen", value, ref m_option_switch_splash_screen); Throw_OnChange("option_switch_splash_screen"); } } }
        private bool m_option_switch_use_splash = false;
        [DataMember]
        public bool option_switch_use_splash { get { return (bool)GetConfigProperty("option_switch_use_splash", m_option_switch_use_splash); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_use_splash)) { SetConfigProperty<bool>("option_switch_use_splash", value, ref m_option_switch_use_splash); Throw_OnChange("option_switch_use_splash"); } } }
        private bool m_option_switch_allow_debug_output = false;
        [DataMember]
        public bool option_switch_allow_debug_output { get { return (bool)GetConfigProperty("option_switch_allow_debug_output", m_option_switch_allow_debug_output); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_switch_allow_debug_output)) { SetConfigProperty<bool>("option_switch_allow_debug_output", value, ref m_option_switch_allow_debug_output); Throw_OnChange("option_switch_allow_debug_output"); } } }

        /// <summary>
        /// Runs the base constructor first and then sets the model name and the newest version,
        /// replacing any value the base gave them.
        /// </summary>
        public GMSwitchOptions_Model() : base()
        {
            m_modelName = "GMSwitchOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Same setup for a model built with a given id and manager.
        /// </summary>
        public GMSwitchOptions_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMSwitchOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// The base constructor copies from _cloneModel; only the name is set again here.
        /// </summary>
        public GMSwitchOptions_Model(Guid _id, ModelManager _pModelManager, GMSwitchOptions_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMSwitchOptions";
        }

        /// <summary>
        /// Calls base.Copy first, then takes each backing field of _copyModel that differs, but
        /// only when _copyModel is also a Switch options model; a model of another type gets the
        /// base copy alone. Values go straight into the fields, so the setters' lock and deleted
        /// checks, ComparePropertyValue and SetConfigProperty are all skipped. A change is raised
        /// only for a field that actually changed, and only when _sendEvents is true. For example,
        /// if only the scale differs, 0 here and 2 there, the copy writes 2 and raises one change,
        /// option_switch_scale.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMSwitchOptions_Model obj = _copyModel as GMSwitchOptions_Model;
            if (obj != null)
            {
                // The static object.Equals is null-safe for the strings and compares the boxed
                // bools and int by value, so equal values never raise a change.
                if (!Equals(m_option_switch_project_nmeta, obj.m_option_switch_project_nmeta)) { m_option_switch_project_nmeta = obj.m_option_switch_project_nmeta; if (_sendEvents) Throw_OnChange("option_switch_project_nmeta"); }
                if (!Equals(m_option_switch_enable_nex_libraries, obj.m_option_switch_enable_nex_libraries)) { m_option_switch_enable_nex_libraries = obj.m_option_switch_enable_nex_libraries; if (_sendEvents) Throw_OnChange("option_switch_enable_nex_libraries"); }
                if (!Equals(m_option_switch_enable_npln_libraries, obj.m_option_switch_enable_npln_libraries)) { m_option_switch_enable_npln_libraries = obj.m_option_switch_enable_npln_libraries; if (_sendEvents) Throw_OnChange("option_switch_enable_npln_libraries"); }
                if (!Equals(m_option_switch_interpolate_pixels, obj.m_option_switch_interpolate_pixels)) { m_option_switch_interpolate_pixels = obj.m_option_switch_interpolate_pixels; if (_sendEvents) Throw_OnChange("option_switch_interpolate_pixels"); }
                if (!Equals(m_option_switch_scale, obj.m_option_switch_scale)) { m_option_switch_scale = obj.m_option_switch_scale; if (_sendEvents) Throw_OnChange("option_switch_scale"); }
                if (!Equals(m_option_switch_texture_page, obj.m_option_switch_texture_page)) { m_option_switch_texture_page = obj.m_option_switch_texture_page; if (_sendEvents) Throw_OnChange("option_switch_texture_page"); }
                if (!Equals(m_option_switch_check_nsp_publish_errors, obj.m_option_switch_check_nsp_publish_errors)) { m_option_switch_check_nsp_publish_errors = obj.m_option_switch_check_nsp_publish_errors; if (_sendEvents) Throw_OnChange("option_switch_check_nsp_publish_errors"); }
                if (!Equals(m_option_switch_enable_fileaccess_checking, obj.m_option_switch_enable_fileaccess_checking)) { m_option_switch_enable_fileaccess_checking = obj.m_option_switch_enable_fileaccess_checking; if (_sendEvents) Throw_OnChange("option_switch_enable_fileaccess_checking"); }
                if (!Equals(m_option_switch_splash_screen, obj.m_option_switch_splash_screen)) { m_option_switch_splash_screen = obj.m_option_switch_splash_screen; if (_sendEvents) Throw_OnChange("option_switch_splash_screen"); }
                if (!Equals(m_option_switch_use_splash, obj.m_option_switch_use_splash)) { m_option_switch_use_splash = obj.m_option_switch_use_splash; if (_sendEvents) Throw_OnChange("option_switch_use_splash"); }
                if (!Equals(m_option_switch_allow_debug_output, obj.m_option_switch_allow_debug_output)) { m_option_switch_allow_debug_output = obj.m_option_switch_allow_debug_output; if (_sendEvents) Throw_OnChange("option_switch_allow_debug_output"); }
            }
        }

        /// <summary>
        /// These two back the lazy controller and view getters. Each asks CreateAccess for the
        /// concrete Switch type, so the as-casts in those getters match what is stored.
        /// </summary>
        protected override void CreateController() { m_controller = CreateAccess(typeof(GMSwitchOptions_Controller)); }
        protected override void CreateView() { m_view = CreateAccess(typeof(GMSwitchOptions_View)); }

        /// <summary>
        /// Hides the base Clone with a typed result; the explicit cast throws InvalidCastException
        /// if the base returns some other type.
        /// </summary>
        public new GMSwitchOptions_Model Clone() { return (GMSwitchOptions_Model)(base.Clone()); }
    }

    /// <summary>
    /// Writes options through the model. It requires m_pObject to be a Switch options model:
    /// otherwise objectModel is null and every property here throws.
    /// </summary>
    public class GMSwitchOptions_Controller : GMOptionsBase_Controller
    {
        private GMSwitchOptions_Model objectModel { get { return m_pObject as GMSwitchOptions_Model; } }
        internal override Type ModelType { get { return typeof(GMSwitchOptions_Model); } }
        /// <summary>
        /// Reads the view through the model, so it returns the model's lazily created view.
        /// </summary>
        public new GMSwitchOptions_View view { get { return m_pObject.view as GMSwitchOptions_View; } }
        /// <summary>
        /// Each setter skips the write when the model reports locked. Past that check, the model's
        /// own setter still checks its lock and deleted flags and ignores an unchanged value.
        /// </summary>
        public string option_switch_project_nmeta { get { return objectModel.option_switch_project_nmeta; } set { if (!objectModel.locked) objectModel.option_switch_project_nmeta = value; } }
        public bool option_switch_enable_nex_libraries { get { return objectModel.option_switch_enable_nex_libraries; } set { if (!objectModel.locked) objectModel.option_switch_enable_nex_libraries = value; } }
        public bool option_switch_enable_npln_libraries { get { return objectModel.option_switch_enable_npln_libraries; } set { if (!objectModel.locked) objectModel.option_switch_enable_npln_libraries = value; } }
        public bool option_switch_interpolate_pixels { get { return objectModel.option_switch_interpolate_pixels; } set { if (!objectModel.locked) objectModel.option_switch_interpolate_pixels = value; } }
        public int option_switch_scale { get { return objectModel.option_switch_scale; } set { if (!objectModel.locked) objectModel.option_switch_scale = value; } }
        public string option_switch_texture_page { get { return objectModel.option_switch_texture_page; } set { if (!objectModel.locked) objectModel.option_switch_texture_page = value; } }
        public bool option_switch_check_nsp_publish_errors { get { return objectModel.option_switch_check_nsp_publish_errors; } set { if (!objectModel.locked) objectModel.option_switch_check_nsp_publish_errors = value; } }
        public bool option_switch_enable_fileaccess_checking { get { return objectModel.option_switch_enable_fileaccess_checking; } set { if (!objectModel.locked) objectModel.option_switch_enable_fileaccess_checking = value; } }
        public string option_switch_splash_screen { get { return objectModel.option_switch_splash_screen; } set { if (!objectModel.locked) objectModel.option_switch_splash_screen = value; } }
        public bool option_switch_use_splash { get { return objectModel.option_switch_use_splash; } set { if (!objectModel.locked) objectModel.option_switch_use_splash = value; } }
        public bool option_switch_allow_debug_output { get { return objectModel.option_switch_allow_debug_output; } set { if (!objectModel.locked) objectModel.option_switch_allow_debug_output = value; } }
        public GMSwitchOptions_Controller(GMSwitchOptions_Model _model) : base(_model) { }
        /// <summary>
        /// Typed Clone; the cast throws if base.Clone returns some other type.
        /// </summary>
        public new GMSwitchOptions_Controller Clone() { return (GMSwitchOptions_Controller)base.Clone(); }
    }

    /// <summary>
    /// Read-only mirror of the options: each property reads the model's getter and none has a
    /// setter, so changes go through the controller or the model.
    /// </summary>
    public class GMSwitchOptions_View : GMOptionsBase_View
    {
        private GMSwitchOptions_Model objectModel { get { return m_pObject as GMSwitchOptions_Model; } }
        internal override Type ModelType { get { return typeof(GMSwitchOptions_Model); } }
        public string option_switch_project_nmeta { get { return objectModel.option_switch_project_nmeta; } }
        public bool option_switch_enable_nex_libraries { get { return objectModel.option_switch_enable_nex_libraries; } }
        public bool option_switch_enable_npln_libraries { get { return objectModel.option_switch_enable_npln_libraries; } }
        public bool option_switch_interpolate_pixels { get { return objectModel.option_switch_interpolate_pixels; } }
        public int option_switch_scale { get { return objectModel.option_switch_scale; } }
        public string option_switch_texture_page { get { return objectModel.option_switch_texture_page; } }
        public bool option_switch_check_nsp_publish_errors { get { return objectModel.option_switch_check_nsp_publish_errors; } }
        public bool option_switch_enable_fileaccess_checking { get { return objectModel.option_switch_enable_fileaccess_checking; } }
        public string option_switch_splash_screen { get { return objectModel.option_switch_splash_screen; } }
        public bool option_switch_use_splash { get { return objectModel.option_switch_use_splash; } }
        public bool option_switch_allow_debug_output { get { return objectModel.option_switch_allow_debug_output; } }
        public GMSwitchOptions_View(GMSwitchOptions_Model _model) : base(_model) { }
        public new GMSwitchOptions_View Clone() { return (GMSwitchOptions_View)base.Clone(); }
    }
}
