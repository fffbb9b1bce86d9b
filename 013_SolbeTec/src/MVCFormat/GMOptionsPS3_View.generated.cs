/*
 * Gives read-only access to the same thirteen settings of a GMPS3Options_Model. Each getter
 * returns the model property directly, so values track the model and never go stale. Nothing can
 * be written through this class, and it keeps no state beyond the model it wraps.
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

    public class GMPS3Options_View : GMOptionsBase_View
    {
        #region Properties

        /// <summary>
        /// The `as` cast gives null for a model of another type, and every getter below would then
        /// throw.
        /// </summary>
        private GMPS3Options_Model objectModel { get { return m_pObject as GMPS3Options_Model; } }
        internal override System.Type ModelType { get { return typeof(GMPS3Options_Model); } }

        /// <summary>
        /// Each getter goes through the model's public property, so any config override the model
        /// applies is visible here as well.
        /// </summary>
        public BuildVersion option_ps3_version { get { return objectModel.option_ps3_version; } }
        public string option_ps3_package_id { get { return objectModel.option_ps3_package_id; } }
        public string option_ps3_passcode { get { return objectModel.option_ps3_passcode; } }
        public string option_ps3_comms_id { get { return objectModel.option_ps3_comms_id; } }
        public string option_ps3_comms_sig { get { return objectModel.option_ps3_comms_sig; } }
        public string option_ps3_comms_pass { get { return objectModel.option_ps3_comms_pass; } }
        public string option_ps3_hd_background { get { return objectModel.option_ps3_hd_background; } }
        public string option_ps3_save_data_icon { get { return objectModel.option_ps3_save_data_icon; } }
        public string option_ps3_splash_screen { get { return objectModel.option_ps3_splash_screen; } }
        public bool option_ps3_interpolate_pixels { get { return objectModel.option_ps3_interpolate_pixels; } }
        public int option_ps3_scale { get { return objectModel.option_ps3_scale; } }
        public string option_ps3_texture_page { get { return objectModel.option_ps3_texture_page; } }
        public string option_ps3_icon { get { return objectModel.option_ps3_icon; } }
        #endregion Properties

        #region constructor

        public GMPS3Options_View(GMPS3Options_Model _model) : base(_model)
        {

        }

        #endregion

        #region cloning

        public new GMPS3Options_View Clone()
        {
            return (GMPS3Options_View)base.Clone();
        }

        #endregion

        public System.Type parentType { get { return typeof(GMOptionsBase_View); } }
		/// <summary>
		/// Returns this same instance typed as the base view; there is no distinct parent object.
		/// </summary>
		public GMOptionsBase_View parent { get { return this; } }

    }

    #endregion
}
