/*
 * Gives read-only access to the macOS target settings held in a GMMacOptions_Model. Every public
 * property returns the model's current value with no locked check, so readers see the model's
 * present state. Writes go through GMMacOptions_Controller instead, whose setters respect the
 * model's lock. Beyond that the class relies on GMOptionsBase_View and adds only the typed parent,
 * clone and model-type members.
 */
using System;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Unlike the controller, the view carries no Inspectable attribute and its properties bear no
	/// Prefs metadata.
	/// </summary>
	public class GMMacOptions_View : GMOptionsBase_View
	{
        /// <summary>
        /// Null when m_pObject is not a GMMacOptions_Model, in which case each getter below throws
        /// NullReferenceException.
        /// </summary>
        private GMMacOptions_Model objectModel { get { return m_pObject as GMMacOptions_Model; } }

        /// <summary>
        /// Names GMMacOptions_Model as the model type this view wraps.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMMacOptions_Model); } }

        public Type parentType
        {
            get
            {
                return typeof(GMOptionsBase_View);
            }
        }
        
        /// <summary>
        /// Returns this instance typed as the base view, matching parentType above.
        /// </summary>
        public new GMOptionsBase_View parent
        {
            get
            {
                return this;
            }
        }
        #region Public Properties

        			
		public string option_mac_display_name
		{
			get { return objectModel.option_mac_display_name; }
        }

        			
		public string option_mac_app_id
		{
			get { return objectModel.option_mac_app_id; }
        }

        			
		/// <summary>
		/// Hands back the model's BuildVersion value as the model holds it, where the neighbouring
		/// getters return strings, bools or an int.
		/// </summary>
		public SolbeTec.Core.Utils.BuildVersion option_mac_version
		{
			get { return objectModel.option_mac_version; }
        }

        			
		public string option_mac_output_dir
		{
			get { return objectModel.option_mac_output_dir; }
        }

        			
		public string option_mac_team_id
		{
			get { return objectModel.option_mac_team_id; }
        }

        			
		public string option_mac_signing_identity
		{
			get { return objectModel.option_mac_signing_identity; }
        }

        			
		public string option_mac_copyright
		{
			get { return objectModel.option_mac_copyright; }
        }

        			
		public string option_mac_splash_png
		{
			get { return objectModel.option_mac_splash_png; }
        }

        			
		public string option_mac_icon_png
		{
			get { return objectModel.option_mac_icon_png; }
        }

        			
		public bool option_mac_menu_dock
		{
			get { return objectModel.option_mac_menu_dock; }
        }

        			
		public bool option_mac_display_cursor
		{
			get { return objectModel.option_mac_display_cursor; }
        }

        			
		public bool option_mac_start_fullscreen
		{
			get { return objectModel.option_mac_start_fullscreen; }
        }

        			
		public bool option_mac_allow_fullscreen
		{
			get { return objectModel.option_mac_allow_fullscreen; }
        }

        			
		public bool option_mac_interpolate_pixels
		{
			get { return objectModel.option_mac_interpolate_pixels; }
        }

        			
		public bool option_mac_vsync
		{
			get { return objectModel.option_mac_vsync; }
        }

        			
		public bool option_mac_resize_window
		{
			get { return objectModel.option_mac_resize_window; }
        }

        			
		public bool option_mac_enable_retina
		{
			get { return objectModel.option_mac_enable_retina; }
        }

        			
		public int option_mac_scale
		{
			get { return objectModel.option_mac_scale; }
        }

        			
		public string option_mac_texture_page
		{
			get { return objectModel.option_mac_texture_page; }
        }

        			
		public bool option_mac_build_app_store
		{
			get { return objectModel.option_mac_build_app_store; }
        }

        			
		public bool option_mac_allow_incoming_network
		{
			get { return objectModel.option_mac_allow_incoming_network; }
        }

        			
		public bool option_mac_allow_outgoing_network
		{
			get { return objectModel.option_mac_allow_outgoing_network; }
        }

        			
		public string option_mac_app_category
		{
			get { return objectModel.option_mac_app_category; }
        }

        			
		public bool option_mac_enable_steam
		{
			get { return objectModel.option_mac_enable_steam; }
        }

        			
		public bool option_mac_disable_sandbox
		{
			get { return objectModel.option_mac_disable_sandbox; }
        }

        			
		public bool option_mac_apple_sign_in
		{
			get { return objectModel.option_mac_apple_sign_in; }
        }

        			
		public string option_mac_min_version
		{
			get { return objectModel.option_mac_min_version; }
        }

        #endregion
        #region  Constructor and Clone

        /// <summary>
        /// This class adds no fields, so every property reads through the model given here.
        /// </summary>
        public GMMacOptions_View(GMMacOptions_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Typed wrapper over the base Clone. It yields null instead of throwing if the base clone
        /// is not a GMMacOptions_View.
        /// </summary>
        public new GMMacOptions_View Clone()
        {
            return (base.Clone() as GMMacOptions_View);
        }

        #endregion
	}
}
