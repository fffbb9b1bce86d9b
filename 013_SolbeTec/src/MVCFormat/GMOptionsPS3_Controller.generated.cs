/*
 * Exposes the settings held by a GMPS3Options_Model for editing. Each of the thirteen properties
 * reads straight from the model and writes straight back to it, so the controller keeps no state
 * of its own beyond m_pObject, the model passed to the constructor. Every property carries a Prefs
 * attribute and an Inspectable attribute. The Prefs attribute places the property under a dotted
 * key in a preferences tree and gives it a label and an input kind. A write passes through two
 * lock checks, one here and one in the model, and a locked model ignores the edit silently instead
 * of throwing.
 */
using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using System;
using SolbeTec.Inspector;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.MVCFormat
{
    #region GMPS3Options

    [Inspectable("GMPS3Options", null, 525, IsLocalised = false)]
    public class GMPS3Options_Controller : GMOptionsBase_Controller
    {
        #region Properties

        /// <summary>
        /// Typed access to the wrapped model. The `as` cast gives null if m_pObject is some other
        /// model type, and every property below then fails with a NullReferenceException on first
        /// use.
        /// </summary>
        private GMPS3Options_Model objectModel { get { return m_pObject as GMPS3Options_Model; } }
        /// <summary>
        /// Reports the model type this controller is built for; it agrees with the cast in
        /// objectModel.
        /// </summary>
        internal override System.Type ModelType { get { return typeof(GMPS3Options_Model); } }

        /// <summary>
        /// Goes through the model's own view property rather than building a view here. The `as`
        /// cast yields null if that view is not a GMPS3Options_View.
        /// </summary>
        public GMPS3Options_View view { get { return m_pObject.view as GMPS3Options_View; } }

        #region option_ps3_version

        /// <summary>
        /// The first argument is the dotted preferences key, and its segments form the tree this
        /// option is grouped under. The fifth argument sets the input kind, and the trailing object
        /// array carries arguments specific to that kind; here it is the children kind with a
        /// single argument.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.version", int.MaxValue, "Version", "ggs_version", ePrefType.children, new object[] { 1})]
        [Inspectable("option_ps3_version", "Inspector_Tooltip_option_ps3_version", 554, IsLocalised = false)]
        public BuildVersion option_ps3_version
        {
            get
            {
                return objectModel.option_ps3_version;
            }
            set
            {
                // A locked model drops the write without any signal, so callers cannot tell from
                // the setter alone whether the value was stored. The model setter repeats this
                // check and also rejects deleted models and unchanged values.
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_version = value;
            }
        }

        #endregion option_ps3_version

        #region option_ps3_package_id

        /// <summary>
        /// A free-text option: text_string takes no extra arguments, so the trailing array is
        /// empty.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.content_id", int.MaxValue, "Package Content ID", "ggs_content_id", ePrefType.text_string, new object[] {  })]
        [Inspectable("option_ps3_package_id", "Inspector_Tooltip_option_ps3_package_id", 565, IsLocalised = false)]
        public string option_ps3_package_id
        {
            get
            {
                return objectModel.option_ps3_package_id;
            }
            set
            {
                // Same silent lock guard as the other setters; the string goes to the model
                // unchanged, with no trimming or format check here.
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_package_id = value;
            }
        }

        #endregion option_ps3_package_id

        #region option_ps3_passcode

        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.passcode", int.MaxValue, "Passcode", "ggs_passcode", ePrefType.text_string, new object[] {  })]
        [Inspectable("option_ps3_passcode", "Inspector_Tooltip_option_ps3_passcode", 576, IsLocalised = false)]
        public string option_ps3_passcode
        {
            get
            {
                return objectModel.option_ps3_passcode;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_passcode = value;
            }
        }

        #endregion option_ps3_passcode

        #region option_ps3_comms_id

        /// <summary>
        /// Unlike most entries, the fourth argument is an empty string; the three comms options
        /// share this shape.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.comms_id", int.MaxValue, "SceNpCommunicationId", "", ePrefType.text_string, new object[] {  })]
        [Inspectable("option_ps3_comms_id", "Inspector_Tooltip_option_ps3_comms_id", 587, IsLocalised = false)]
        public string option_ps3_comms_id
        {
            get
            {
                return objectModel.option_ps3_comms_id;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_comms_id = value;
            }
        }

        #endregion option_ps3_comms_id

        #region option_ps3_comms_sig

        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.comms_sig", int.MaxValue, "SceCommunicationSignature", "", ePrefType.text_string, new object[] {  })]
        [Inspectable("option_ps3_comms_sig", "Inspector_Tooltip_option_ps3_comms_sig", 598, IsLocalised = false)]
        public string option_ps3_comms_sig
        {
            get
            {
                return objectModel.option_ps3_comms_sig;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_comms_sig = value;
            }
        }

        #endregion option_ps3_comms_sig

        #region option_ps3_comms_pass

        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.General.Product Information.comms_pass", int.MaxValue, "SceNpCommunicationPassphrase", "", ePrefType.text_string, new object[] {  })]
        [Inspectable("option_ps3_comms_pass", "Inspector_Tooltip_option_ps3_comms_pass", 609, IsLocalised = false)]
        public string option_ps3_comms_pass
        {
            get
            {
                return objectModel.option_ps3_comms_pass;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_comms_pass = value;
            }
        }

        #endregion option_ps3_comms_pass

        #region option_ps3_hd_background

        /// <summary>
        /// For image_path options, the trailing array holds two numbers and a file name. The file
        /// name matches the last part of the model's default path for this option,
        /// "${base_options_dir}\\ps3\\pic1.png".
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Images.hd_background", int.MaxValue, "HD Background Image (PIC1.PNG)", "", ePrefType.image_path, new object[] { 1920, 1080, "pic1.png"})]
        [Inspectable("option_ps3_hd_background", "Inspector_Tooltip_option_ps3_hd_background", 620, IsLocalised = false)]
        public string option_ps3_hd_background
        {
            get
            {
                return objectModel.option_ps3_hd_background;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_hd_background = value;
            }
        }

        #endregion option_ps3_hd_background

        #region option_ps3_save_data_icon

        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Images.save_data_icon", int.MaxValue, "Save Data Icon", "ggs_save_data_icon", ePrefType.image_path, new object[] { 320, 176, "usrdir\\savedata.png"})]
        [Inspectable("option_ps3_save_data_icon", "Inspector_Tooltip_option_ps3_save_data_icon", 631, IsLocalised = false)]
        public string option_ps3_save_data_icon
        {
            get
            {
                return objectModel.option_ps3_save_data_icon;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_save_data_icon = value;
            }
        }

        #endregion option_ps3_save_data_icon

        #region option_ps3_splash_screen

        /// <summary>
        /// Same image_path shape as the other image options; "pic0.png" matches the end of the
        /// model's default splash path.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Images.splash_screen", int.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, new object[] { 1000, 560, "pic0.png"})]
        [Inspectable("option_ps3_splash_screen", "Inspector_Tooltip_option_ps3_splash_screen", 642, IsLocalised = false)]
        public string option_ps3_splash_screen
        {
            get
            {
                return objectModel.option_ps3_splash_screen;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_splash_screen = value;
            }
        }

        #endregion option_ps3_splash_screen

        #region option_ps3_interpolate_pixels

        /// <summary>
        /// Boolean options take no extra arguments. The model default for this one is true.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean, new object[] {  })]
        [Inspectable("option_ps3_interpolate_pixels", "Inspector_Tooltip_option_ps3_interpolate_pixels", 653, IsLocalised = false)]
        public bool option_ps3_interpolate_pixels
        {
            get
            {
                return objectModel.option_ps3_interpolate_pixels;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_interpolate_pixels = value;
            }
        }

        #endregion option_ps3_interpolate_pixels

        #region option_ps3_scale

        /// <summary>
        /// The radio group lists two option keys, but the property itself is an int. The model
        /// starts it at 0.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.radio_group, new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale"})]
        [Inspectable("option_ps3_scale", "Inspector_Tooltip_option_ps3_scale", 664, IsLocalised = false)]
        public int option_ps3_scale
        {
            get
            {
                return objectModel.option_ps3_scale;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_scale = value;
            }
        }

        #endregion option_ps3_scale

        #region option_ps3_texture_page

        /// <summary>
        /// The combobox lists seven fixed sizes, and the model default "2048x2048" is one of them.
        /// The setter does not compare incoming values against this list.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.combobox_string, new object[] { "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384"})]
        [Inspectable("option_ps3_texture_page", "Inspector_Tooltip_option_ps3_texture_page", 675, IsLocalised = false)]
        public string option_ps3_texture_page
        {
            get
            {
                return objectModel.option_ps3_texture_page;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_texture_page = value;
            }
        }

        #endregion option_ps3_texture_page

        #region option_ps3_icon

        /// <summary>
        /// Last image option; "icon0.png" matches the tail of the model's default icon path.
        /// </summary>
        [SolbeTec.Core.Utils.Preferences.Prefs("game.Playstation 3.Graphics.Images.icon", int.MaxValue, "Icon", "ggs_icon", ePrefType.image_path, new object[] { 320, 176, "icon0.png"})]
        [Inspectable("option_ps3_icon", "Inspector_Tooltip_option_ps3_icon", 686, IsLocalised = false)]
        public string option_ps3_icon
        {
            get
            {
                return objectModel.option_ps3_icon;
            }
            set
            {
                if (objectModel.locked)
                    return;
                objectModel.option_ps3_icon = value;
            }
        }

        #endregion option_ps3_icon

        #endregion Properties

        #region constructor

        /// <summary>
        /// Hands the model to the base controller, which holds it as m_pObject; every property
        /// above depends on that.
        /// </summary>
        public GMPS3Options_Controller(GMPS3Options_Model _model)
            : base(_model)
        {

        }

        #endregion

        #region cloning

        /// <summary>
        /// Hides the base Clone with a typed result. The direct cast throws InvalidCastException if
        /// the base returns an object of another type.
        /// </summary>
        public new GMPS3Options_Controller Clone()
        {
            return (GMPS3Options_Controller)base.Clone();
        }

        #endregion

        /// <summary>
        /// parentType names the base controller type, and parent returns this same instance typed
        /// as that base. No separate parent object exists.
        /// </summary>
        public System.Type parentType { get { return typeof(GMOptionsBase_Controller); } }
		public GMOptionsBase_Controller parent { get { return this; } }

    }






    #endregion
}
