/*
 * Exposes the build options for one target platform as an editable controller and a read-only
 * view, and both read and write the same GMPSVitaOptions_Model held in m_pObject. Each controller
 * property forwards to the model property of the same name, and each setter drops the new value
 * without error while the model reports locked. The Inspectable and Prefs attributes on each
 * controller property carry its inspector key, tooltip key, preference path, label and preference
 * kind; the property bodies themselves never read them. The view repeats the same property names
 * with getters only.
 */
using System;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Holds no option state of its own: every value lives in the model, so two controllers over
    /// the same model see each other's writes at once.
    /// </summary>
    [Inspectable("GMPSVitaOptions", IsLocalised = false)]
    public class GMPSVitaOptions_Controller : GMOptionsBase_Controller
    {
        /// <summary>
        /// Casts the shared m_pObject with as, so if it holds some other model type the cast yields
        /// null and every property below throws NullReferenceException on first use.
        /// </summary>
        private GMPSVitaOptions_Model objectModel
        {
            get { return m_pObject as GMPSVitaOptions_Model; }
        }

        /// <summary>
        /// Reports the concrete model type this controller expects to find in m_pObject.
        /// </summary>
        internal override Type ModelType
        {
            get { return typeof(GMPSVitaOptions_Model); }
        }

        /// <summary>
        /// Reaches the view through the model instead of building one, so controller and view share
        /// one model; the as cast yields null if the model's view is some other type.
        /// </summary>
        public GMPSVitaOptions_View view
        {
            get { return m_pObject.view as GMPSVitaOptions_View; }
        }

        /// <summary>
        /// parentType names the base controller type, while parent returns this same object typed
        /// as that base; new hides the base member, so code holding this class can reach base
        /// members through parent without writing a cast.
        /// </summary>
        public Type parentType { get { return typeof(GMOptionsBase_Controller); } }
        public new GMOptionsBase_Controller parent { get { return this; } }

        #region Properties

        /// <summary>
        /// Unlike the text entries below, this entry is declared with ePrefType.children and an
        /// extra trailing argument 4, and its value is a BuildVersion rather than a string.
        /// </summary>
        [Inspectable("option_psvita_version", "Inspector_Tooltip_option_psvita_version", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.version", int.MaxValue, "Version", "ggs_version", ePrefType.children, 4)]
        public BuildVersion option_psvita_version
        {
            get { return objectModel.option_psvita_version; }
            // A write while locked is discarded silently, with no exception and no change to the
            // model, so a caller cannot tell from the setter alone whether the value was stored.
            set { if (!objectModel.locked) objectModel.option_psvita_version = value; }
        }

        [Inspectable("option_psvita_package_id", "Inspector_Tooltip_option_psvita_package_id", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.content_id", int.MaxValue, "Package Content ID", "ggs_content_id", ePrefType.text_string)]
        public string option_psvita_package_id
        {
            get { return objectModel.option_psvita_package_id; }
            set { if (!objectModel.locked) objectModel.option_psvita_package_id = value; }
        }

        [Inspectable("option_psvita_passcode", "Inspector_Tooltip_option_psvita_passcode", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.passcode", int.MaxValue, "Passcode", "ggs_passcode", ePrefType.text_string)]
        public string option_psvita_passcode
        {
            get { return objectModel.option_psvita_passcode; }
            set { if (!objectModel.locked) objectModel.option_psvita_passcode = value; }
        }

        /// <summary>
        /// The three comms entries pass an empty string as the fourth attribute argument where the
        /// other text entries pass a ggs_ key.
        /// </summary>
        [Inspectable("option_psvita_comms_id", "Inspector_Tooltip_option_psvita_comms_id", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.comms_id", int.MaxValue, "SceNpCommunicationId", "", ePrefType.text_string)]
        public string option_psvita_comms_id
        {
            get { return objectModel.option_psvita_comms_id; }
            set { if (!objectModel.locked) objectModel.option_psvita_comms_id = value; }
        }

        [Inspectable("option_psvita_comms_sig", "Inspector_Tooltip_option_psvita_comms_sig", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.comms_sig", int.MaxValue, "SceCommunicationSignature", "", ePrefType.text_string)]
        public string option_psvita_comms_sig
        {
            get { return objectModel.option_psvita_comms_sig; }
            set { if (!objectModel.locked) objectModel.option_psvita_comms_sig = value; }
        }

        [Inspectable("option_psvita_comms_pass", "Inspector_Tooltip_option_psvita_comms_pass", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.comms_pass", int.MaxValue, "SceNpCommunicationPassphrase", "", ePrefType.text_string)]
        public string option_psvita_comms_pass
        {
            get { return objectModel.option_psvita_comms_pass; }
            set { if (!objectModel.locked) objectModel.option_psvita_comms_pass = value; }
        }

        [Inspectable("option_psvita_company", "Inspector_Tooltip_option_psvita_company", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.company", int.MaxValue, "Company", "ggs_company", ePrefType.text_string)]
        public string option_psvita_company
        {
            get { return objectModel.option_psvita_company; }
            set { if (!objectModel.locked) objectModel.option_psvita_company = value; }
        }

        [Inspectable("option_psvita_product", "Inspector_Tooltip_option_psvita_product", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.product", int.MaxValue, "Product", "ggs_product", ePrefType.text_string)]
        public string option_psvita_product
        {
            get { return objectModel.option_psvita_product; }
            set { if (!objectModel.locked) objectModel.option_psvita_product = value; }
        }

        [Inspectable("option_psvita_copyright", "Inspector_Tooltip_option_psvita_copyright", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.copyright", int.MaxValue, "Copyright", "ggs_copyright", ePrefType.text_string)]
        public string option_psvita_copyright
        {
            get { return objectModel.option_psvita_copyright; }
            set { if (!objectModel.locked) objectModel.option_psvita_copyright = value; }
        }

        [Inspectable("option_psvita_description", "Inspector_Tooltip_option_psvita_description", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Product Information.description", int.MaxValue, "Description", "ggs_description", ePrefType.text_string)]
        public string option_psvita_description
        {
            get { return objectModel.option_psvita_description; }
            set { if (!objectModel.locked) objectModel.option_psvita_description = value; }
        }

        /// <summary>
        /// Image entries carry two numbers and a relative path after the preference kind; the pair
        /// differs per entry (960/544 here, 840/512 and 290/164 below, 128/128 for the icon), so
        /// each image has its own values.
        /// </summary>
        [Inspectable("option_psvita_splash_screen", "Inspector_Tooltip_option_psvita_splash_screen", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Images.splash_screen", int.MaxValue, "Splash Screen (256 Colour Indexed)", "", ePrefType.image_path, 960, 544, @"sce_sys\pic0.png")]
        public string option_psvita_splash_screen
        {
            get { return objectModel.option_psvita_splash_screen; }
            // The setter stores whatever string it is given; nothing here checks that the path
            // exists or that the image matches the numbers in the attribute.
            set { if (!objectModel.locked) objectModel.option_psvita_splash_screen = value; }
        }

        [Inspectable("option_psvita_background", "Inspector_Tooltip_option_psvita_background", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Images.background", int.MaxValue, "Background (256 Colour Indexed)", "", ePrefType.image_path, 840, 512, @"sce_sys\livearea\contents\bg0.png")]
        public string option_psvita_background
        {
            get { return objectModel.option_psvita_background; }
            set { if (!objectModel.locked) objectModel.option_psvita_background = value; }
        }

        [Inspectable("option_psvita_startup", "Inspector_Tooltip_option_psvita_startup", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Images.startup", int.MaxValue, "Startup (256 Colour Indexed)", "", ePrefType.image_path, 290, 164, @"sce_sys\livearea\contents\startup.png")]
        public string option_psvita_startup
        {
            get { return objectModel.option_psvita_startup; }
            set { if (!objectModel.locked) objectModel.option_psvita_startup = value; }
        }

        /// <summary>
        /// The four boolean options follow the same pattern; false and true both pass straight
        /// through to the model.
        /// </summary>
        [Inspectable("option_psvita_interpolate_pixels", "Inspector_Tooltip_option_psvita_interpolate_pixels", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
        public bool option_psvita_interpolate_pixels
        {
            get { return objectModel.option_psvita_interpolate_pixels; }
            set { if (!objectModel.locked) objectModel.option_psvita_interpolate_pixels = value; }
        }

        [Inspectable("option_psvita_display_cursor", "Inspector_Tooltip_option_psvita_display_cursor", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Options.display_cursor", int.MaxValue, "Display Cursor when Touchpad Active", "ggs_display_cursor_when_touchpad_active", ePrefType.boolean)]
        public bool option_psvita_display_cursor
        {
            get { return objectModel.option_psvita_display_cursor; }
            set { if (!objectModel.locked) objectModel.option_psvita_display_cursor = value; }
        }

        [Inspectable("option_psvita_fronttouch", "Inspector_Tooltip_option_psvita_fronttouch", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Options.enable_front_touch", int.MaxValue, "Enable Front Touch", "ggs_enable_front_touch", ePrefType.boolean)]
        public bool option_psvita_fronttouch
        {
            get { return objectModel.option_psvita_fronttouch; }
            set { if (!objectModel.locked) objectModel.option_psvita_fronttouch = value; }
        }

        [Inspectable("option_psvita_reartouch", "Inspector_Tooltip_option_psvita_reartouch", IsLocalised = false)]
        [Prefs("game.Playstation Vita.General.Options.enable_rear_touch", int.MaxValue, "Enable Rear Touch", "ggs_enable_rear_touch", ePrefType.boolean)]
        public bool option_psvita_reartouch
        {
            get { return objectModel.option_psvita_reartouch; }
            set { if (!objectModel.locked) objectModel.option_psvita_reartouch = value; }
        }

        #region Scale
        /// <summary>
        /// The value is an int while the attribute lists two string keys; the setter does no range
        /// check, so assigning 5 on an unlocked model stores 5 even though only two entries are
        /// listed.
        /// </summary>
        [Inspectable("option_psvita_scale", "Inspector_Tooltip_option_psvita_scale", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.radio_group,
            new object[]
            {
                "ggs_graphics_scale_keepaspectratio",
                "ggs_graphics_scale_fullscale"
            })]
        public int option_psvita_scale
        {
            get { return objectModel.option_psvita_scale; }
            set { if (!objectModel.locked) objectModel.option_psvita_scale = value; }
        }
        #endregion

        /// <summary>
        /// The attribute lists six sizes, but the setter stores any string, so an unlocked model
        /// accepts "3000x3000" or an empty string unchanged.
        /// </summary>
        [Inspectable("option_psvita_texture_page", "Inspector_Tooltip_option_psvita_texture_page", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.combobox_string,
            new object[]
            {
                "256x256",
                "512x512",
                "1024x1024",
                "2048x2048",
                "4096x4096",
                "8192x8192",
            })]
        public string option_psvita_texture_page
        {
            get { return objectModel.option_psvita_texture_page; }
            set { if (!objectModel.locked) objectModel.option_psvita_texture_page = value; }
        }

        /// <summary>
        /// The icon entry carries three extra trailing arguments ("", false and "icon") that none
        /// of the other image entries pass.
        /// </summary>
        [Inspectable("option_psvita_icon", "Inspector_Tooltip_option_psvita_icon", IsLocalised = false)]
        [Prefs("game.Playstation Vita.Graphics.Images.icon", int.MaxValue, "Icon", "ggs_icon", ePrefType.image_path, 128, 128, @"sce_sys\icon0.png", "", false, "icon")]
        public string option_psvita_icon
        {
            get { return objectModel.option_psvita_icon; }
            set { if (!objectModel.locked) objectModel.option_psvita_icon = value; }
        }

        #endregion

        /// <summary>
        /// Passes the model to the base constructor, which stores it; this class adds no fields to
        /// initialise.
        /// </summary>
        public GMPSVitaOptions_Controller(GMPSVitaOptions_Model _model)
            : base(_model)
        {
        }

        #region Clone

        /// <summary>
        /// Hides the base Clone to return the derived type; the as cast yields null if the base
        /// clone is not a GMPSVitaOptions_Controller.
        /// </summary>
        public new GMPSVitaOptions_Controller Clone()
        {
            return base.Clone() as GMPSVitaOptions_Controller;
        }

        #endregion
    }

    /// <summary>
    /// Read-only counterpart of the controller: it has no setters, so it needs no locked check and
    /// cannot change the model.
    /// </summary>
    public class GMPSVitaOptions_View : GMOptionsBase_View
    {
        /// <summary>
        /// Same as cast as in the controller: a model of another type makes every getter below
        /// throw NullReferenceException.
        /// </summary>
        private GMPSVitaOptions_Model objectModel
        {
            get { return m_pObject as GMPSVitaOptions_Model; }
        }

        internal override Type ModelType
        {
            get { return typeof(GMPSVitaOptions_Model); }
        }

        /// <summary>
        /// Same hiding pattern as the controller: parent returns this object typed as
        /// GMOptionsBase_View.
        /// </summary>
        public Type parentType { get { return typeof(GMOptionsBase_View); } }
        public new GMOptionsBase_View parent { get { return this; } }

        /// <summary>
        /// Each getter reads the model live on every call, so a view obtained earlier still shows
        /// values the controller writes later.
        /// </summary>
        public BuildVersion option_psvita_version { get { return objectModel.option_psvita_version; } }
        public string option_psvita_package_id { get { return objectModel.option_psvita_package_id; } }
        public string option_psvita_passcode { get { return objectModel.option_psvita_passcode; } }
        public string option_psvita_comms_id { get { return objectModel.option_psvita_comms_id; } }
        public string option_psvita_comms_sig { get { return objectModel.option_psvita_comms_sig; } }
        public string option_psvita_comms_pass { get { return objectModel.option_psvita_comms_pass; } }
        public string option_psvita_company { get { return objectModel.option_psvita_company; } }
        public string option_psvita_product { get { return objectModel.option_psvita_product; } }
        public string option_psvita_copyright { get { return objectModel.option_psvita_copyright; } }
        public string option_psvita_description { get { return objectModel.option_psvita_description; } }
        public string option_psvita_splash_screen { get { return objectModel.option_psvita_splash_screen; } }
        public string option_psvita_background { get { return objectModel.option_psvita_background; } }
        public string option_psvita_startup { get { return objectModel.option_psvita_startup; } }
        public bool option_psvita_interpolate_pixels { get { return objectModel.option_psvita_interpolate_pixels; } }
        public bool option_psvita_display_cursor { get { return objectModel.option_psvita_display_cursor; } }
        public bool option_psvita_fronttouch { get { return objectModel.option_psvita_fronttouch; } }
        public bool option_psvita_reartouch { get { return objectModel.option_psvita_reartouch; } }
        public int option_psvita_scale { get { return objectModel.option_psvita_scale; } }
        public string option_psvita_texture_page { get { return objectModel.option_psvita_texture_page; } }
        public string option_psvita_icon { get { return objectModel.option_psvita_icon; } }

        /// <summary>
        /// Passes the model to the base constructor; the view keeps no copy of the option values.
        /// </summary>
        public GMPSVitaOptions_View(GMPSVitaOptions_Model _model)
            : base(_model)
        {
        }

        #region Clone

        /// <summary>
        /// Returns the base clone cast to the derived type, or null if that cast fails.
        /// </summary>
        public new GMPSVitaOptions_View Clone()
        {
            return base.Clone() as GMPSVitaOptions_View;
        }

        #endregion
    }
}
