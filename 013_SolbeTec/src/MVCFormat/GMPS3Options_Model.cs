/*
 * Holds thirteen platform build settings and their defaults, and routes each read and write
 * through the base class's per-configuration property store. A setter runs in a fixed order: it
 * checks for a locked or deleted model and an unchanged value, stores the new value, then raises a
 * change event. Copy and OverwriteWithModel transfer the backing fields from another model of this
 * type. Copy optionally raises events, while OverwriteWithModel records each change in a caller's
 * list instead. The controller and view are created lazily on first access and cached in
 * m_controller and m_view. This model has no child models, so the child-collection, config and
 * delta hooks only forward to the base or do nothing.
 */
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using System.Collections.Generic;
using System;
using SolbeTec.Inspector;
using SolbeTec.Core.Utils.Preferences;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat {
    #region GMPS3Options

    /// <summary>
    /// Only members marked DataMember are serialized, which here means the thirteen public
    /// properties. A DataContractSerializer does not run constructors or field initializers when it
    /// reads, so the field defaults below apply only to models created with new.
    /// </summary>
    [DataContract]
    public class GMPS3Options_Model : GMOptionsBase_Model
    {

        /// <summary>
        /// Parses "1.0" again on every access, so each call returns a fresh MVCVersion. The two
        /// non-cloning constructors stamp new models with it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }

        /// <summary>
        /// Lazy creation: the first access calls CreateController, which fills m_controller, and
        /// later calls return the cached instance. The `as` cast yields null if m_controller was
        /// set to some other type.
        /// </summary>
        public GMPS3Options_Controller controller
        {
            get
            {
                if (m_controller == null)
                    CreateController();
                return m_controller as GMPS3Options_Controller;
            }
        }

        /// <summary>
        /// Same lazy pattern as controller, using CreateView and m_view.
        /// </summary>
        public GMPS3Options_View view
        {
            get
            {
                if (m_view == null)
                    CreateView();
                return m_view as GMPS3Options_View;
            }
        }

        /// <summary>
        /// parentType names the base model type, and parent returns this instance rather than a
        /// separate object.
        /// </summary>
        public System.Type parentType { get { return typeof(GMOptionsBase_Model); } }
        public GMOptionsBase_Model parent { get { return this; } }

        #region Properties

        #region option_ps3_version

        /// <summary>
        /// Default applied when no configuration supplies a value. Copy and OverwriteWithModel
        /// replace this reference with the other model's field.
        /// </summary>
        private BuildVersion m_option_ps3_version = new BuildVersion();

        /// <summary>Property option_ps3_version.  <b>[V1.0]</b></summary>
        [DataMember]
        public BuildVersion option_ps3_version
        {
            get
            {
                // The backing field is passed as the fallback, so a value stored for a
                // configuration can take its place. The cast must match what is stored under this
                // name.
                return (BuildVersion)GetConfigProperty("option_ps3_version", m_option_ps3_version);
            }
            set
            {
                // The comparison uses the getter rather than the field, so a value equal to what
                // the active configuration already returns counts as unchanged. In that case no
                // store and no event happen.
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_version))
                    return;
                // The property name string must match the one used in the getter. Otherwise the
                // getter would read a different config entry from the one written here.
                SetConfigProperty<BuildVersion>("option_ps3_version", value, ref m_option_ps3_version);
                // The event fires only after the store, so a listener that reads the property sees
                // the new value.
                Throw_OnChange("option_ps3_version");
            }
        }

        #endregion option_ps3_version

        #region option_ps3_package_id

        /// <summary>
        /// Default value for models built with new; every string property here follows the same
        /// get/compare/store/notify pattern as option_ps3_version.
        /// </summary>
        private string m_option_ps3_package_id = "<ps3-content-id>";

        /// <summary>Property option_ps3_package_id.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_package_id
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_package_id", m_option_ps3_package_id);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_package_id))
                    return;
                SetConfigProperty<string>("option_ps3_package_id", value, ref m_option_ps3_package_id);
                Throw_OnChange("option_ps3_package_id");
            }
        }

        #endregion option_ps3_package_id

        #region option_ps3_passcode

        private string m_option_ps3_passcode = "<ps3-passcode>";

        /// <summary>Property option_ps3_passcode.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_passcode
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_passcode", m_option_ps3_passcode);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_passcode))
                    return;
                SetConfigProperty<string>("option_ps3_passcode", value, ref m_option_ps3_passcode);
                Throw_OnChange("option_ps3_passcode");
            }
        }

        #endregion option_ps3_passcode

        #region option_ps3_comms_id

        /// <summary>
        /// The three comms options start as empty strings, unlike the other string options, which
        /// have non-empty defaults.
        /// </summary>
        private string m_option_ps3_comms_id = "";

        /// <summary>Property option_ps3_comms_id.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_comms_id
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_comms_id", m_option_ps3_comms_id);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_comms_id))
                    return;
                SetConfigProperty<string>("option_ps3_comms_id", value, ref m_option_ps3_comms_id);
                Throw_OnChange("option_ps3_comms_id");
            }
        }

        #endregion option_ps3_comms_id

        #region option_ps3_comms_sig

        private string m_option_ps3_comms_sig = "";

        /// <summary>Property option_ps3_comms_sig.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_comms_sig
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_comms_sig", m_option_ps3_comms_sig);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_comms_sig))
                    return;
                SetConfigProperty<string>("option_ps3_comms_sig", value, ref m_option_ps3_comms_sig);
                Throw_OnChange("option_ps3_comms_sig");
            }
        }

        #endregion option_ps3_comms_sig

        #region option_ps3_comms_pass

        private string m_option_ps3_comms_pass = "";

        /// <summary>Property option_ps3_comms_pass.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_comms_pass
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_comms_pass", m_option_ps3_comms_pass);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_comms_pass))
                    return;
                SetConfigProperty<string>("option_ps3_comms_pass", value, ref m_option_ps3_comms_pass);
                Throw_OnChange("option_ps3_comms_pass");
            }
        }

        #endregion option_ps3_comms_pass

        #region option_ps3_hd_background

        /// <summary>
        /// The default path starts with a ${base_options_dir} token, which nothing in this class
        /// expands. The stored string keeps the token as written.
        /// </summary>
        private string m_option_ps3_hd_background = "${base_options_dir}\\ps3\\pic1.png";

        /// <summary>Property option_ps3_hd_background.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_hd_background
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_hd_background", m_option_ps3_hd_background);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_hd_background))
                    return;
                SetConfigProperty<string>("option_ps3_hd_background", value, ref m_option_ps3_hd_background);
                Throw_OnChange("option_ps3_hd_background");
            }
        }

        #endregion option_ps3_hd_background

        #region option_ps3_save_data_icon

        private string m_option_ps3_save_data_icon = "${base_options_dir}\\ps3\\usrdir\\savedata.png";

        /// <summary>Property option_ps3_save_data_icon.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_save_data_icon
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_save_data_icon", m_option_ps3_save_data_icon);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_save_data_icon))
                    return;
                SetConfigProperty<string>("option_ps3_save_data_icon", value, ref m_option_ps3_save_data_icon);
                Throw_OnChange("option_ps3_save_data_icon");
            }
        }

        #endregion option_ps3_save_data_icon

        #region option_ps3_splash_screen

        private string m_option_ps3_splash_screen = "${base_options_dir}\\ps3\\pic0.png";

        /// <summary>Property option_ps3_splash_screen.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_splash_screen
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_splash_screen", m_option_ps3_splash_screen);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_splash_screen))
                    return;
                SetConfigProperty<string>("option_ps3_splash_screen", value, ref m_option_ps3_splash_screen);
                Throw_OnChange("option_ps3_splash_screen");
            }
        }

        #endregion option_ps3_splash_screen

        #region option_ps3_interpolate_pixels

        /// <summary>
        /// The boolean and int properties unbox the result of GetConfigProperty, so the stored
        /// object must be exactly bool or int for the cast to succeed.
        /// </summary>
        private bool m_option_ps3_interpolate_pixels = true;

        /// <summary>Property option_ps3_interpolate_pixels.  <b>[V1.0]</b></summary>
        [DataMember]
        public bool option_ps3_interpolate_pixels
        {
            get
            {
                return (bool)GetConfigProperty("option_ps3_interpolate_pixels", m_option_ps3_interpolate_pixels);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_interpolate_pixels))
                    return;
                SetConfigProperty<bool>("option_ps3_interpolate_pixels", value, ref m_option_ps3_interpolate_pixels);
                Throw_OnChange("option_ps3_interpolate_pixels");
            }
        }

        #endregion option_ps3_interpolate_pixels

        #region option_ps3_scale

        /// <summary>
        /// Starts at 0; the controller presents this int as a two-entry radio group.
        /// </summary>
        private int m_option_ps3_scale = 0;

        /// <summary>Property option_ps3_scale.  <b>[V1.0]</b></summary>
        [DataMember]
        public int option_ps3_scale
        {
            get
            {
                return (int)GetConfigProperty("option_ps3_scale", m_option_ps3_scale);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_scale))
                    return;
                SetConfigProperty<int>("option_ps3_scale", value, ref m_option_ps3_scale);
                Throw_OnChange("option_ps3_scale");
            }
        }

        #endregion option_ps3_scale

        #region option_ps3_texture_page

        /// <summary>
        /// Default texture page size, one of the seven choices listed on the controller's combobox.
        /// </summary>
        private string m_option_ps3_texture_page = "2048x2048";

        /// <summary>Property option_ps3_texture_page.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_texture_page
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_texture_page", m_option_ps3_texture_page);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_texture_page))
                    return;
                SetConfigProperty<string>("option_ps3_texture_page", value, ref m_option_ps3_texture_page);
                Throw_OnChange("option_ps3_texture_page");
            }
        }

        #endregion option_ps3_texture_page

        #region option_ps3_icon

        private string m_option_ps3_icon = "${base_options_dir}\\ps3\\icon0.png";

        /// <summary>Property option_ps3_icon.  <b>[V1.0]</b></summary>
        [DataMember]
        public string option_ps3_icon
        {
            get
            {
                return (string)GetConfigProperty("option_ps3_icon", m_option_ps3_icon);
            }
            set
            {
                if (m_locked || m_deleted || ComparePropertyValue(value, this.option_ps3_icon))
                    return;
                SetConfigProperty<string>("option_ps3_icon", value, ref m_option_ps3_icon);
                Throw_OnChange("option_ps3_icon");
            }
        }

        #endregion option_ps3_icon

        #endregion Properties

        #region constructor

        /// <summary>
        /// Sets the model name and stamps the current MVC version after the base constructor has
        /// run.
        /// </summary>
        public GMPS3Options_Model()
            : base()
        {
            m_modelName = "GMPS3Options";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Same stamping as the default constructor, for a model created with an id under a model
        /// manager.
        /// </summary>
        public GMPS3Options_Model(System.Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMPS3Options";

            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>Constructor that copies the config info.</summary>

        public GMPS3Options_Model(System.Guid _id, ModelManager _pModelManager, GMPS3Options_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            // Sets only the model name. m_mvcversion is not assigned here, so its value comes from
            // whatever the base constructor did with the clone source.
            m_modelName = "GMPS3Options";
        }

        #endregion

        #region cloning

        /// <summary>
        /// Runs the base copy first, then copies each backing field that differs. Fields are
        /// compared and assigned directly, so the config-aware getters and setters, their lock and
        /// deleted checks and ComparePropertyValue are all bypassed.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            // When _copyModel is not a GMPS3Options_Model, the cast gives null and only the base
            // part is copied.
            GMPS3Options_Model rtModel = _copyModel as GMPS3Options_Model;
            if (rtModel != null)
            {
                // For strings, != compares contents, so a field whose text is equal is skipped and
                // raises no event. For BuildVersion, the comparison uses whatever != means for
                // that type.
                if (m_option_ps3_version != rtModel.m_option_ps3_version)
                {
                    m_option_ps3_version = rtModel.m_option_ps3_version;
                    // Events are raised one at a time as each field is assigned, so a listener may
                    // see some fields already copied and others not yet.
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_version");
                }

                if (m_option_ps3_package_id != rtModel.m_option_ps3_package_id)
                {
                    m_option_ps3_package_id = rtModel.m_option_ps3_package_id;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_package_id");
                }

                if (m_option_ps3_passcode != rtModel.m_option_ps3_passcode)
                {
                    m_option_ps3_passcode = rtModel.m_option_ps3_passcode;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_passcode");
                }

                if (m_option_ps3_comms_id != rtModel.m_option_ps3_comms_id)
                {
                    m_option_ps3_comms_id = rtModel.m_option_ps3_comms_id;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_comms_id");
                }

                if (m_option_ps3_comms_sig != rtModel.m_option_ps3_comms_sig)
                {
                    m_option_ps3_comms_sig = rtModel.m_option_ps3_comms_sig;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_comms_sig");
                }

                if (m_option_ps3_comms_pass != rtModel.m_option_ps3_comms_pass)
                {
                    m_option_ps3_comms_pass = rtModel.m_option_ps3_comms_pass;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_comms_pass");
                }

                if (m_option_ps3_hd_background != rtModel.m_option_ps3_hd_background)
                {
                    m_option_ps3_hd_background = rtModel.m_option_ps3_hd_background;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_hd_background");
                }

                if (m_option_ps3_save_data_icon != rtModel.m_option_ps3_save_data_icon)
                {
                    m_option_ps3_save_data_icon = rtModel.m_option_ps3_save_data_icon;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_save_data_icon");
                }

                if (m_option_ps3_splash_screen != rtModel.m_option_ps3_splash_screen)
                {
                    m_option_ps3_splash_screen = rtModel.m_option_ps3_splash_screen;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_splash_screen");
                }

                // The bool and int fields compare by value, so copying equal values raises
                // nothing.
                if (m_option_ps3_interpolate_pixels != rtModel.m_option_ps3_interpolate_pixels)
                {
                    m_option_ps3_interpolate_pixels = rtModel.m_option_ps3_interpolate_pixels;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_interpolate_pixels");
                }

                if (m_option_ps3_scale != rtModel.m_option_ps3_scale)
                {
                    m_option_ps3_scale = rtModel.m_option_ps3_scale;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_scale");
                }

                if (m_option_ps3_texture_page != rtModel.m_option_ps3_texture_page)
                {
                    m_option_ps3_texture_page = rtModel.m_option_ps3_texture_page;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_texture_page");
                }

                if (m_option_ps3_icon != rtModel.m_option_ps3_icon)
                {
                    m_option_ps3_icon = rtModel.m_option_ps3_icon;
                    if (_sendEvents)
                        Throw_OnChange("option_ps3_icon");
                }
            }
        }

        /// <summary>
        /// Applies the same field-by-field copy as Copy but raises no events. Each differing field
        /// instead adds a ModelPropertyChange to _changeList, which must not be null once any field
        /// differs.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Base fields are overwritten and listed first, so base changes come before this
            // type's entries in _changeList.
            base.OverwriteWithModel(_copyModel, _changeList);

            GMPS3Options_Model rtModel = _copyModel as GMPS3Options_Model;
            if (rtModel != null)
            {
                // Example: if only option_ps3_scale differs (0 here, 1 in the other model), the
                // field becomes 1 and exactly one entry named "option_ps3_scale" is appended.
                if (m_option_ps3_version != rtModel.m_option_ps3_version)
                {
                    m_option_ps3_version = rtModel.m_option_ps3_version;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_version"));
                }

                if (m_option_ps3_package_id != rtModel.m_option_ps3_package_id)
                {
                    m_option_ps3_package_id = rtModel.m_option_ps3_package_id;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_package_id"));
                }

                if (m_option_ps3_passcode != rtModel.m_option_ps3_passcode)
                {
                    m_option_ps3_passcode = rtModel.m_option_ps3_passcode;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_passcode"));
                }

                if (m_option_ps3_comms_id != rtModel.m_option_ps3_comms_id)
                {
                    m_option_ps3_comms_id = rtModel.m_option_ps3_comms_id;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_comms_id"));
                }

                if (m_option_ps3_comms_sig != rtModel.m_option_ps3_comms_sig)
                {
                    m_option_ps3_comms_sig = rtModel.m_option_ps3_comms_sig;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_comms_sig"));
                }

                if (m_option_ps3_comms_pass != rtModel.m_option_ps3_comms_pass)
                {
                    m_option_ps3_comms_pass = rtModel.m_option_ps3_comms_pass;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_comms_pass"));
                }

                if (m_option_ps3_hd_background != rtModel.m_option_ps3_hd_background)
                {
                    m_option_ps3_hd_background = rtModel.m_option_ps3_hd_background;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_hd_background"));
                }

                if (m_option_ps3_save_data_icon != rtModel.m_option_ps3_save_data_icon)
                {
                    m_option_ps3_save_data_icon = rtModel.m_option_ps3_save_data_icon;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_save_data_icon"));
                }

                if (m_option_ps3_splash_screen != rtModel.m_option_ps3_splash_screen)
                {
                    m_option_ps3_splash_screen = rtModel.m_option_ps3_splash_screen;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_splash_screen"));
                }

                if (m_option_ps3_interpolate_pixels != rtModel.m_option_ps3_interpolate_pixels)
                {
                    m_option_ps3_interpolate_pixels = rtModel.m_option_ps3_interpolate_pixels;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_interpolate_pixels"));
                }

                if (m_option_ps3_scale != rtModel.m_option_ps3_scale)
                {
                    m_option_ps3_scale = rtModel.m_option_ps3_scale;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_scale"));
                }

                if (m_option_ps3_texture_page != rtModel.m_option_ps3_texture_page)
                {
                    m_option_ps3_texture_page = rtModel.m_option_ps3_texture_page;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_texture_page"));
                }

                if (m_option_ps3_icon != rtModel.m_option_ps3_icon)
                {
                    m_option_ps3_icon = rtModel.m_option_ps3_icon;
                    _changeList.Add(new ModelPropertyChange(this, "option_ps3_icon"));
                }
            }
        }

        #endregion

        #region Child MVC Directory

        /// <summary>
        /// Adds no models of its own, so the result is exactly the base list.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> allModels = base.AllSubMVCModels();
            return allModels;
        }

        #endregion

        #region MVC Create Control

        /// <summary>
        /// Called on first access to the controller property; CreateAccess receives the concrete
        /// controller type to build.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMPS3Options_Controller));
        }

        /// <summary>
        /// Called on first access to the view property, mirroring CreateController.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMPS3Options_View));
        }

        #endregion

        #region Deletion

        /// <summary>
        /// No child references to clear, so this only forwards to the base; the same holds for
        /// destruction and disposal below.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

        #endregion

        #region Destruction

        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        #endregion

        #region Dispose

        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

        #endregion

        #region Config Control

        /// <summary>
        /// With no collections of its own, pushing and popping configs only forwards to the base.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        #endregion

        #region config delta stuff

        /// <summary>
        /// Left empty and without a base call, so calls routed here for this model do nothing.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
        }

        /// <summary>
        /// Adds nothing to _configDeltas, since this model has no sub-models to contribute deltas.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {

        }

        #endregion config delta stuff

        /// <summary>
        /// Typed clone over the base Clone; the direct cast throws InvalidCastException if the base
        /// returns another type.
        /// </summary>
        public new GMPS3Options_Model Clone()
        {
            return (GMPS3Options_Model)base.Clone();
        }
    }

    #endregion
}
