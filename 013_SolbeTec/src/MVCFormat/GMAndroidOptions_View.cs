/*
 * Exposes the Android options model as read-only properties for display and querying. Every getter
 * goes through the private objectModel accessor, which casts the held model object to
 * GMAndroidOptions_Model, and reads the same-named model property on every call. The view
 * therefore keeps no copy of any value and always shows the model's current state. There are no
 * setters, so changes must be made elsewhere. Construction hands the model to the
 * GMOptionsBase_View base, and Clone narrows the base class's clone back to this type.
 */
using System;

namespace SolbeTec.MVCFormat
{
    using MVC;
    using Core.Utils;
    

    using SolbeTec.Resources;
    #region // $DependentRes
	using SolbeTec.MVCFormat;
#endregion
    
    #region $GenDocs { "descriptionSummary" : "", "descriptionRemarks" : "", "exampleUsage" : "" }
	/// <summary>
	/// 
	/// Model 'GMAndroidOptions' : 
	/// </summary>
#endregion // $GenDocs
	/// <summary>
	/// This is used for accessing/displaying model data, and should be retrieved through ModelManager.
	/// </summary>
    public class GMAndroidOptions_View : GMOptionsBase_View
    {
        /// <summary>
        /// Uses an 'as' cast, so if the held object is not a GMAndroidOptions_Model this yields
        /// null. Every property below would then throw a NullReferenceException when read, rather
        /// than the view failing at construction.
        /// </summary>
        private GMAndroidOptions_Model objectModel { get { return m_pObject as GMAndroidOptions_Model; } }

		#region // $InheritanceDefinition
		/// <summary>
		/// Names the concrete model type this view reads from. It must stay in step with the cast
		/// in objectModel, since both describe the same model.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMAndroidOptions_Model); } }
			/// <summary>
			/// Get the type of the base model that this model view inherits from.
			/// </summary>
            public Type parentType { get { return typeof(GMOptionsBase_View); } }
            /// <summary>
            /// Get the base model view that this model view inherits from.
            /// </summary>
            public GMOptionsBase_View parent { get { return this; } }
		#endregion
        
		#region // $Properties
        /// <summary>
        /// Each getter below is a plain pass-through with no caching, validation or conversion. A
        /// value changed on the model, for example through its controller, is visible here on the
        /// next read.
        /// </summary>
        public bool option_android_sync_amazon { get { return objectModel.option_android_sync_amazon; } }
        public string option_android_display_name { get { return objectModel.option_android_display_name; } }
        /// <summary>
        /// BuildVersion and Colour values are returned just as the model gives them, and this view
        /// adds no copy of its own. Whether callers share the model's instance therefore depends on
        /// those types.
        /// </summary>
        public BuildVersion option_android_version { get { return objectModel.option_android_version; } }
        public bool option_android_tools_from_version { get { return objectModel.option_android_tools_from_version; } }
        public string option_android_build_tools { get { return objectModel.option_android_build_tools; } }
        public string option_android_support_lib { get { return objectModel.option_android_support_lib; } }
        public string option_android_target_sdk { get { return objectModel.option_android_target_sdk; } }
        public string option_android_minimum_sdk { get { return objectModel.option_android_minimum_sdk; } }
        public string option_android_compile_sdk { get { return objectModel.option_android_compile_sdk; } }
        public string option_android_package_domain { get { return objectModel.option_android_package_domain; } }
        public string option_android_package_company { get { return objectModel.option_android_package_company; } }
        public string option_android_package_product { get { return objectModel.option_android_package_product; } }
        public bool option_android_arch_armv7 { get { return objectModel.option_android_arch_armv7; } }
        public bool option_android_arch_arm64 { get { return objectModel.option_android_arch_arm64; } }
        public bool option_android_arch_x86_64 { get { return objectModel.option_android_arch_x86_64; } }
        public bool option_android_orient_portrait { get { return objectModel.option_android_orient_portrait; } }
        public bool option_android_orient_portrait_flipped { get { return objectModel.option_android_orient_portrait_flipped; } }
        public bool option_android_orient_landscape { get { return objectModel.option_android_orient_landscape; } }
        public bool option_android_orient_landscape_flipped { get { return objectModel.option_android_orient_landscape_flipped; } }
        public bool option_android_gamepad_support { get { return objectModel.option_android_gamepad_support; } }
        public bool option_android_lint { get { return objectModel.option_android_lint; } }
        /// <summary>
        /// Integer options such as this one are passed on unchanged. No range check is done here,
        /// so any value the model holds reaches the caller.
        /// </summary>
        public int option_android_install_location { get { return objectModel.option_android_install_location; } }
        public int option_android_sleep_margin { get { return objectModel.option_android_sleep_margin; } }
        /// <summary>
        /// String options are returned exactly as the model stores them, so callers must handle
        /// empty or missing values themselves.
        /// </summary>
        public string option_android_splash_screens_landscape { get { return objectModel.option_android_splash_screens_landscape; } }
        public string option_android_splash_screens_portrait { get { return objectModel.option_android_splash_screens_portrait; } }
        public int option_android_splash_time { get { return objectModel.option_android_splash_time; } }
        public Colour option_android_splashscreen_background_colour { get { return objectModel.option_android_splashscreen_background_colour; } }
        public int option_android_launchscreen_fill { get { return objectModel.option_android_launchscreen_fill; } }
        public string option_android_tv_banner { get { return objectModel.option_android_tv_banner; } }
        public bool option_android_interpolate_pixels { get { return objectModel.option_android_interpolate_pixels; } }
        public int option_android_screen_depth { get { return objectModel.option_android_screen_depth; } }
        public int option_android_device_support { get { return objectModel.option_android_device_support; } }
        public int option_android_scale { get { return objectModel.option_android_scale; } }
        public string option_android_texture_page { get { return objectModel.option_android_texture_page; } }
        /// <summary>
        /// The icon getters come in three groups of six densities each: plain, adaptive and
        /// adaptivebg. Each getter reads only its own model property, and nothing here falls back
        /// from one density to another.
        /// </summary>
        public string option_android_icon_ldpi { get { return objectModel.option_android_icon_ldpi; } }
        public string option_android_icon_mdpi { get { return objectModel.option_android_icon_mdpi; } }
        public string option_android_icon_hdpi { get { return objectModel.option_android_icon_hdpi; } }
        public string option_android_icon_xhdpi { get { return objectModel.option_android_icon_xhdpi; } }
        public string option_android_icon_xxhdpi { get { return objectModel.option_android_icon_xxhdpi; } }
        public string option_android_icon_xxxhdpi { get { return objectModel.option_android_icon_xxxhdpi; } }
        /// <summary>
        /// This flag is read on its own, independently of the adaptive icon strings that follow;
        /// the view does not tie their values together.
        /// </summary>
        public bool option_android_icon_adaptive_generate { get { return objectModel.option_android_icon_adaptive_generate; } }
        public string option_android_icon_adaptive_ldpi { get { return objectModel.option_android_icon_adaptive_ldpi; } }
        public string option_android_icon_adaptive_mdpi { get { return objectModel.option_android_icon_adaptive_mdpi; } }
        public string option_android_icon_adaptive_hdpi { get { return objectModel.option_android_icon_adaptive_hdpi; } }
        public string option_android_icon_adaptive_xhdpi { get { return objectModel.option_android_icon_adaptive_xhdpi; } }
        public string option_android_icon_adaptive_xxhdpi { get { return objectModel.option_android_icon_adaptive_xxhdpi; } }
        public string option_android_icon_adaptive_xxxhdpi { get { return objectModel.option_android_icon_adaptive_xxxhdpi; } }
        public string option_android_icon_adaptivebg_ldpi { get { return objectModel.option_android_icon_adaptivebg_ldpi; } }
        public string option_android_icon_adaptivebg_mdpi { get { return objectModel.option_android_icon_adaptivebg_mdpi; } }
        public string option_android_icon_adaptivebg_hdpi { get { return objectModel.option_android_icon_adaptivebg_hdpi; } }
        public string option_android_icon_adaptivebg_xhdpi { get { return objectModel.option_android_icon_adaptivebg_xhdpi; } }
        public string option_android_icon_adaptivebg_xxhdpi { get { return objectModel.option_android_icon_adaptivebg_xxhdpi; } }
        public string option_android_icon_adaptivebg_xxxhdpi { get { return objectModel.option_android_icon_adaptivebg_xxxhdpi; } }
        public bool option_android_use_facebook { get { return objectModel.option_android_use_facebook; } }
        public string option_android_facebook_id { get { return objectModel.option_android_facebook_id; } }
        public string option_android_facebook_app_display_name { get { return objectModel.option_android_facebook_app_display_name; } }
        public bool option_android_google_cloud_saving { get { return objectModel.option_android_google_cloud_saving; } }
        public string option_android_google_services_app_id { get { return objectModel.option_android_google_services_app_id; } }
        /// <summary>
        /// The six permission flags are separate booleans, each read from its own model property.
        /// The view neither combines them nor checks them against one another.
        /// </summary>
        public bool option_android_permission_write_external_storage { get { return objectModel.option_android_permission_write_external_storage; } }
        public bool option_android_permission_read_phone_state { get { return objectModel.option_android_permission_read_phone_state; } }
        public bool option_android_permission_network_state { get { return objectModel.option_android_permission_network_state; } }
        public bool option_android_permission_internet { get { return objectModel.option_android_permission_internet; } }
        public bool option_android_permission_bluetooth { get { return objectModel.option_android_permission_bluetooth; } }
        public bool option_android_permission_record_audio { get { return objectModel.option_android_permission_record_audio; } }
        /// <summary>
        /// The tag text is returned verbatim; the view neither parses nor escapes it.
        /// </summary>
        public string option_android_application_tag_inject { get { return objectModel.option_android_application_tag_inject; } }
        public bool option_android_google_apk_expansion { get { return objectModel.option_android_google_apk_expansion; } }
        public bool option_android_google_dynamic_asset_delivery { get { return objectModel.option_android_google_dynamic_asset_delivery; } }
        public string option_android_google_licensing_public_key { get { return objectModel.option_android_google_licensing_public_key; } }
        public bool option_android_tv_isgame { get { return objectModel.option_android_tv_isgame; } }
		#endregion
        
        /// <summary>
        /// Passes the model straight to the GMOptionsBase_View constructor. The view keeps no extra
        /// state, so every property read depends on the model given here.
        /// </summary>
        public GMAndroidOptions_View(GMAndroidOptions_Model _model) : base(_model)
        {  
            #region // $ViewConstruction
		
		#endregion
        
			#region // $ObjectConstruction
			#endregion
        }

		#region // $MVCFormat_CloneView
		/// <summary>
		/// Create a full clone of this object.
		/// </summary>
		public GMAndroidOptions_View Clone()
		{
			// Uses a direct cast, so if the base clone returns an object that is not a
			// GMAndroidOptions_View this throws InvalidCastException instead of returning null.
			return (GMAndroidOptions_View)base.Clone();
		}
		#endregion
    }
}
