/*
 * Exposes the iOS options model read-only. Every property calls the model's getter afresh, so the
 * view holds no copies of its own. ModelType tells the MVC layer which model class this view pairs
 * with, and Clone returns a view typed as this class.
 */
using System;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.MVC;

namespace SolbeTec
{
	namespace MVCFormat
	{
		public class GMiOSOptions_View : GMOptionsBase_View
		{
			/// <summary>
			/// The as-cast yields null when m_pObject is not an iOS options model. In that case
			/// every property below throws NullReferenceException when read.
			/// </summary>
			private GMiOSOptions_Model objectModel
			{
				get { return m_pObject as GMiOSOptions_Model; }
			}

			//-----------------------------------------------------------------------------             
			// Inherited methods
			internal override System.Type ModelType
			{
				// Reports the model type this view is paired with.
				get { return typeof(GMiOSOptions_Model); }
			}

			//-----------------------------------------------------------------------------             
			// Parent class properties and methods
			public Type parentType => typeof(GMOptionsBase_View);
			/// <summary>
			/// Returns this same view upcast to the base options view; parentType names that base
			/// type.
			/// </summary>
			public GMOptionsBase_View parent => this;

			//-----------------------------------------------------------------------------             
			// Properties              
			public string option_ios_display_name { get { return objectModel.option_ios_display_name; } }
			/// <summary>
			/// The getters do no caching or conversion; each read goes straight to the matching
			/// model property.
			/// </summary>
			public string option_ios_bundle_name { get { return objectModel.option_ios_bundle_name; } }
			/// <summary>
			/// Returns the BuildVersion object exactly as the model's getter supplies it.
			/// </summary>
			public BuildVersion option_ios_version { get { return objectModel.option_ios_version; } }
			public string option_ios_output_dir { get { return objectModel.option_ios_output_dir; } }
			public string option_ios_team_id { get { return objectModel.option_ios_team_id; } }
			public bool option_ios_orientation_portrait { get { return objectModel.option_ios_orientation_portrait; } }
			public bool option_ios_orientation_portrait_flipped { get { return objectModel.option_ios_orientation_portrait_flipped; } }
			public bool option_ios_orientation_landscape { get { return objectModel.option_ios_orientation_landscape; } }
			public bool option_ios_orientation_landscape_flipped { get { return objectModel.option_ios_orientation_landscape_flipped; } }
			/// <summary>
			/// Devices are passed through as the model's raw int with no interpretation here.
			/// </summary>
			public int option_ios_devices { get { return objectModel.option_ios_devices; } }
			public bool option_ios_defer_home_indicator { get { return objectModel.option_ios_defer_home_indicator; } }
			/// <summary>
			/// The icon paths are exposed one per size, with the size in pixels as the numeric
			/// suffix of each name.
			/// </summary>
			public string option_ios_icon_iphone_app_120 { get { return objectModel.option_ios_icon_iphone_app_120; } }
			public string option_ios_icon_iphone_app_180 { get { return objectModel.option_ios_icon_iphone_app_180; } }
			public string option_ios_icon_ipad_app_76 { get { return objectModel.option_ios_icon_ipad_app_76; } }
			public string option_ios_icon_ipad_app_152 { get { return objectModel.option_ios_icon_ipad_app_152; } }
			public string option_ios_icon_ipad_pro_app_167 { get { return objectModel.option_ios_icon_ipad_pro_app_167; } }
			public string option_ios_icon_iphone_notification_40 { get { return objectModel.option_ios_icon_iphone_notification_40; } }
			public string option_ios_icon_iphone_notification_60 { get { return objectModel.option_ios_icon_iphone_notification_60; } }
			public string option_ios_icon_ipad_notification_20 { get { return objectModel.option_ios_icon_ipad_notification_20; } }
			public string option_ios_icon_ipad_notification_40 { get { return objectModel.option_ios_icon_ipad_notification_40; } }
			public string option_ios_icon_iphone_spotlight_80 { get { return objectModel.option_ios_icon_iphone_spotlight_80; } }
			public string option_ios_icon_iphone_spotlight_120 { get { return objectModel.option_ios_icon_iphone_spotlight_120; } }
			public string option_ios_icon_ipad_spotlight_40 { get { return objectModel.option_ios_icon_ipad_spotlight_40; } }
			public string option_ios_icon_ipad_spotlight_80 { get { return objectModel.option_ios_icon_ipad_spotlight_80; } }
			public string option_ios_icon_iphone_settings_58 { get { return objectModel.option_ios_icon_iphone_settings_58; } }
			public string option_ios_icon_iphone_settings_87 { get { return objectModel.option_ios_icon_iphone_settings_87; } }
			public string option_ios_icon_ipad_settings_29 { get { return objectModel.option_ios_icon_ipad_settings_29; } }
			public string option_ios_icon_ipad_settings_58 { get { return objectModel.option_ios_icon_ipad_settings_58; } }
			public string option_ios_icon_itunes_artwork_1024 { get { return objectModel.option_ios_icon_itunes_artwork_1024; } }
			/// <summary>
			/// The background colour is handed through as the model's Colour value.
			/// </summary>
			public Colour option_ios_splashscreen_background_colour { get { return objectModel.option_ios_splashscreen_background_colour; } }
			public string option_ios_launchscreen_image { get { return objectModel.option_ios_launchscreen_image; } }
			public string option_ios_launchscreen_image_landscape { get { return objectModel.option_ios_launchscreen_image_landscape; } }
			/// <summary>
			/// The launch-screen fill setting is another raw int taken straight from the model.
			/// </summary>
			public int option_ios_launchscreen_fill { get { return objectModel.option_ios_launchscreen_fill; } }
			public bool option_ios_interpolate_pixels { get { return objectModel.option_ios_interpolate_pixels; } }
			public bool option_ios_half_ipad1_textures { get { return objectModel.option_ios_half_ipad1_textures; } }
			public int option_ios_scale { get { return objectModel.option_ios_scale; } }
			public string option_ios_texture_page { get { return objectModel.option_ios_texture_page; } }

			/// <summary>
			/// The model is passed only to the base constructor; this class reads it back
			/// afterwards through objectModel.
			/// </summary>
			public GMiOSOptions_View(GMiOSOptions_Model _model)
				: base(_model)
			{
			}

			/// <summary>
			/// Hides the base Clone and casts its result; a base-typed call bypasses this, and a
			/// mismatched clone gives null.
			/// </summary>
			public new GMiOSOptions_View Clone()
			{
				return base.Clone() as GMiOSOptions_View;
			}
		}
	}
}
