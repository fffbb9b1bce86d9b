/*
 * Exposes the tvOS build settings held by a GMtvOSOptions_Model as editable properties. Each
 * property is tagged so the inspector and preferences system can list it with a label, key and
 * editor type. Every property reads straight from the model and writes back only while the model's
 * locked flag is false. A locked model therefore keeps its old values and raises no error. The
 * model is reached by casting the base's m_pObject, the matching view comes through the model's
 * view member, and Clone and view hide their base versions to return the tvOS-specific types.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
[Inspectable("GMtvOSOptions", null, 720, IsLocalised = false)]
public class GMtvOSOptions_Controller : GMOptionsBase_Controller
{
	/// <summary>
	/// Casts m_pObject with "as", so if it holds some other model type this yields null and the
	/// first property access throws NullReferenceException; every accessor below depends on it.
	/// </summary>
	GMtvOSOptions_Model objectModel
	{
		get { return (m_pObject as GMtvOSOptions_Model); }
	}
	
	/// <summary>
	/// Reports which model class this controller wraps; it must stay in step with the cast in
	/// objectModel.
	/// </summary>
	internal override Type ModelType
	{
		get { return typeof(GMtvOSOptions_Model);}
	}
	
	/// <summary>
	/// Hides the base view member with "new", so the tvOS view type is returned only when the
	/// caller holds a reference of this class's type; through a base reference the base member is
	/// used.
	/// </summary>
	public new GMtvOSOptions_View view
	{
		get { return (m_pObject.view as GMtvOSOptions_View); }
	}

	/// <summary>
	/// Pairs with parent: both expose this same object, typed as the base controller.
	/// </summary>
	public System.Type parentType
	{
		get{return typeof(GMOptionsBase_Controller);}
	}
	
	public GMOptionsBase_Controller parent
	{
		get{return this;}
	}

	/// <summary>
	/// Every option below follows this pattern: the getter is unguarded, while the setter drops the
	/// value when the model is locked. The Prefs key is a dotted path that need not match the
	/// property name (output_dir maps to app_output, team_id to team_identifier), so renaming a
	/// property leaves its stored key unchanged.
	/// </summary>
	[Inspectable("option_tvos_display_name", "Inspector_Tooltip_option_tvos_display_name", 749, IsLocalised = false)]
	[Prefs("game.tvOS.General.Product Information.display_name", 0x7FFFFFFF, "Display Name", "ggs_displayname", ePrefType.text_string)]
	public string option_tvos_display_name
	{
		get { return objectModel.option_tvos_display_name; }
		set { if (!objectModel.locked) { objectModel.option_tvos_display_name = value; } }
	}

	[Inspectable("option_tvos_bundle_name", "Inspector_Tooltip_option_tvos_bundle_name", 760, IsLocalised = false)]
	[Prefs("game.tvOS.General.Product Information.bundle_name", 0x7FFFFFFF, "Bundle Id", "ggs_bundle_id", ePrefType.text_string)]
	public string option_tvos_bundle_name
	{
		get { return objectModel.option_tvos_bundle_name; }
		set { if (!objectModel.locked) { objectModel.option_tvos_bundle_name = value; } }
	}

	/// <summary>
	/// Unlike the text options, version uses the children pref type with one extra argument, 3, and
	/// holds a BuildVersion rather than a string.
	/// </summary>
	[Inspectable("option_tvos_version", "Inspector_Tooltip_option_tvos_version", 771, IsLocalised = false)]
	[Prefs("game.tvOS.General.Product Information.version", 0x7FFFFFFF, "Version", "ggs_version", ePrefType.children, new object[] { 3 })]
	public BuildVersion option_tvos_version
	{
		get { return objectModel.option_tvos_version; }
		set { if (!objectModel.locked) { objectModel.option_tvos_version = value; } }
	}

	[Inspectable("option_tvos_output_dir", "Inspector_Tooltip_option_tvos_output_dir", 782, IsLocalised = false)]
	[Prefs("game.tvOS.General.Product Information.app_output", 0x7FFFFFFF, "App Output", "ggs_app_output", ePrefType.text_string)]
	public string option_tvos_output_dir
	{
		get { return objectModel.option_tvos_output_dir; }
		set { if (!objectModel.locked) { objectModel.option_tvos_output_dir = value; } }
	}

	/// <summary>
	/// Only this text option passes an extra tooltip argument in its Prefs attribute.
	/// </summary>
	[Inspectable("option_tvos_team_id", "Inspector_Tooltip_option_tvos_team_id", 793, IsLocalised = false)]
	[Prefs("game.tvOS.General.Product Information.team_identifier", 0x7FFFFFFF, "Team Identifier", "ggs_team_identifier", ePrefType.text_string, new object[]{"tooltip:ggs_team_id_tooltip"})]
	public string option_tvos_team_id
	{
		get { return objectModel.option_tvos_team_id; }
		set { if (!objectModel.locked) { objectModel.option_tvos_team_id = value; } }
	}

	/// <summary>
	/// For each image option the first two numbers match the size in the label: 400x240 here, and
	/// the 2x variant below doubles both to 800x480. Icon entries carry three more values after the
	/// default path than the top shelf and splash entries do.
	/// </summary>
	[Inspectable("option_tvos_icon_400", "Inspector_Tooltip_option_tvos_icon_400", 804, IsLocalised = false)]
	[Prefs("game.tvOS.Icons.400", 0x7FFFFFFF, "400x240 icon", "ggs_icon_400", ePrefType.image_path, new object[]{400,240,@"icons\400.png", "", false, "icon"})]
	public string option_tvos_icon_400
	{
		get { return objectModel.option_tvos_icon_400; }
		set { if (!objectModel.locked) { objectModel.option_tvos_icon_400 = value; } }
	}

	[Inspectable("option_tvos_icon_400_2x", "Inspector_Tooltip_option_tvos_icon_400_2x", 815, IsLocalised = false)]
	[Prefs("game.tvOS.Icons.400_2x", 0x7FFFFFFF, "400x240 2x icon", "ggs_icon_400_2x", ePrefType.image_path, new object[]{800,480,@"icons\400_2x.png", "", false, "icon"})]
	public string option_tvos_icon_400_2x
	{
		get { return objectModel.option_tvos_icon_400_2x; }
		set { if (!objectModel.locked) { objectModel.option_tvos_icon_400_2x = value; } }
	}

	[Inspectable("option_tvos_icon_1280", "Inspector_Tooltip_option_tvos_icon_1280", 826, IsLocalised = false)]
	[Prefs("game.tvOS.Icons.1280", 0x7FFFFFFF, "1280x768 icon", "ggs_icon_1280", ePrefType.image_path, new object[]{1280,768,@"icons\1280.png", "", false, "icon"})]
	public string option_tvos_icon_1280
	{
		get { return objectModel.option_tvos_icon_1280; }
		set { if (!objectModel.locked) { objectModel.option_tvos_icon_1280 = value; } }
	}

	/// <summary>
	/// Top shelf sizes follow the same doubling: 1920x720 becomes 3840x1440, and the wide form
	/// 2320x720 becomes 4640x1440.
	/// </summary>
	[Inspectable("option_tvos_topshelf", "Inspector_Tooltip_option_tvos_topshelf", 837, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Top Shelf.top_shelf", 0x7FFFFFFF, "Top Shelf Image", "ggs_top_shelf", ePrefType.image_path, new object[]{1920,720,@"topshelf\topshelf.png"})]
	public string option_tvos_topshelf
	{
		get { return objectModel.option_tvos_topshelf; }
		set { if (!objectModel.locked) { objectModel.option_tvos_topshelf = value; } }
	}

	[Inspectable("option_tvos_topshelf_2x", "Inspector_Tooltip_option_tvos_topshelf_2x", 848, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Top Shelf.top_shelf_2x", 0x7FFFFFFF, "Top Shelf Image 2x", "ggs_top_shelf_2x", ePrefType.image_path, new object[]{3840,1440,@"topshelf\topshelf_2x.png"})]
	public string option_tvos_topshelf_2x
	{
		get { return objectModel.option_tvos_topshelf_2x; }
		set { if (!objectModel.locked) { objectModel.option_tvos_topshelf_2x = value; } }
	}

	[Inspectable("option_tvos_topshelf_wide", "Inspector_Tooltip_option_tvos_topshelf_wide", 859, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Top Shelf.top_shelf_wide", 0x7FFFFFFF, "Top Shelf Image Wide", "ggs_top_shelf_wide", ePrefType.image_path, new object[]{2320,720,@"topshelf\topshelf_wide.png"})]
	public string option_tvos_topshelf_wide
	{
		get { return objectModel.option_tvos_topshelf_wide; }
		set { if (!objectModel.locked) { objectModel.option_tvos_topshelf_wide = value; } }
	}

	[Inspectable("option_tvos_topshelf_wide_2x", "Inspector_Tooltip_option_tvos_topshelf_wide_2x", 870, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Top Shelf.top_shelf_wide_2x", 0x7FFFFFFF, "Top Shelf Image Wide 2x", "ggs_top_shelf_wide_2x", ePrefType.image_path, new object[]{4640,1440,@"topshelf\topshelf_wide_2x.png"})]
	public string option_tvos_topshelf_wide_2x
	{
		get { return objectModel.option_tvos_topshelf_wide_2x; }
		set { if (!objectModel.locked) { objectModel.option_tvos_topshelf_wide_2x = value; } }
	}

	/// <summary>
	/// Splash sizes are 1920x1080 here, doubled to 3840x2160 for the 2x image.
	/// </summary>
	[Inspectable("option_tvos_splashscreen", "Inspector_Tooltip_option_tvos_splashscreen", 881, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Splash Screen.splash_screen", 0x7FFFFFFF, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, new object[]{1920,1080,@"splash\splash.png"})]
	public string option_tvos_splashscreen
	{
		get { return objectModel.option_tvos_splashscreen; }
		set { if (!objectModel.locked) { objectModel.option_tvos_splashscreen = value; } }
	}

	[Inspectable("option_tvos_splashscreen_2x", "Inspector_Tooltip_option_tvos_splashscreen_2x", 892, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Splash Screen.splash_screen_2x", 0x7FFFFFFF, "Splash Screen 2x", "ggs_splash_screen_2x", ePrefType.image_path, new object[]{3840,2160,@"splash\splash_2x.png"})]
	public string option_tvos_splashscreen_2x
	{
		get { return objectModel.option_tvos_splashscreen_2x; }
		set { if (!objectModel.locked) { objectModel.option_tvos_splashscreen_2x = value; } }
	}

	/// <summary>
	/// The combo box lists eleven entries, from 0 to 10 seconds, while the stored value is an int.
	/// </summary>
	[Inspectable("option_tvos_splash_time", "Inspector_Tooltip_option_tvos_splash_time", 903, IsLocalised = false)]
	[Prefs("game.tvOS.Images.Splash Screen.splash_time", 0x7FFFFFFF, "Minimum Display Time", "ggs_minimum_display_time", ePrefType.combobox_int, new object[] {"ggs_0_seconds", "ggs_1_seconds", "ggs_2_seconds", "ggs_3_seconds", "ggs_4_seconds", "ggs_5_seconds", "ggs_6_seconds", "ggs_7_seconds", "ggs_8_seconds", "ggs_9_seconds", "ggs_10_seconds"})]
	public int option_tvos_splash_time
	{
		get { return objectModel.option_tvos_splash_time; }
		set { if (!objectModel.locked) { objectModel.option_tvos_splash_time = value; } }
	}

	[Inspectable("option_tvos_interpolate_pixels", "Inspector_Tooltip_option_tvos_interpolate_pixels", 914, IsLocalised = false)]
	[Prefs("game.tvOS.Graphics.Options.interpolate_pixels", 0x7FFFFFFF, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
	public bool option_tvos_interpolate_pixels
	{
		get { return objectModel.option_tvos_interpolate_pixels; }
		set { if (!objectModel.locked) { objectModel.option_tvos_interpolate_pixels = value; } }
	}

	/// <summary>
	/// Stored as an int, while the radio group lists two choices: keep aspect ratio and full scale.
	/// </summary>
	[Inspectable("option_tvos_scale", "Inspector_Tooltip_option_tvos_scale", 925, IsLocalised = false)]
	[Prefs("game.tvOS.Graphics.Options.scale", 0x7FFFFFFF, "Scaling", "ggs_scaling", ePrefType.radio_group, new object[] {"ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale"})]
	public int option_tvos_scale
	{
		get { return objectModel.option_tvos_scale; }
		set { if (!objectModel.locked) { objectModel.option_tvos_scale = value; } }
	}

	/// <summary>
	/// The option list begins with "tvos", followed by six sizes from 256x256 to 8192x8192; the
	/// chosen value is kept as a string.
	/// </summary>
	[Inspectable("option_tvos_texture_page", "Inspector_Tooltip_option_tvos_texture_page", 936, IsLocalised = false)]
	[Prefs("game.tvOS.Graphics.Options.texture_page", 0x7FFFFFFF, "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, new object[] {"tvos", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192" })]
	public string option_tvos_texture_page
	{
		get { return objectModel.option_tvos_texture_page; }
		set { if (!objectModel.locked) { objectModel.option_tvos_texture_page = value; } }
	}

	[Inspectable("option_tvos_display_cursor", "Inspector_Tooltip_option_tvos_display_cursor", 947, IsLocalised = false)]
	[Prefs("game.tvOS.Graphics.Options.display_cursor", 0x7FFFFFFF, "Display the cursor", "ggs_display_cursor", ePrefType.boolean)]
	public bool option_tvos_display_cursor
	{
		get { return objectModel.option_tvos_display_cursor; }
		set { if (!objectModel.locked) { objectModel.option_tvos_display_cursor = value; } }
	}

	/// <summary>
	/// Hands the model to the base constructor; every accessor later reads it back through
	/// m_pObject.
	/// </summary>
	public GMtvOSOptions_Controller(GMtvOSOptions_Model _model) : base(_model) { }

	/// <summary>
	/// Hides the base Clone to return the tvOS type; the cast throws InvalidCastException if
	/// base.Clone returns an object of another type.
	/// </summary>
	new public GMtvOSOptions_Controller Clone()
	{
		return (GMtvOSOptions_Controller)base.Clone();
	}
}

}
