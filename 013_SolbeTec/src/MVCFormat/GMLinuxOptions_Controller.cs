/*
 * Exposes a model's Linux build options as read-write properties, each tagged with Inspectable and
 * Prefs attributes that give a preference key path, a label, a resource key, an editor kind and
 * extra arguments. Every getter reads straight from the model held in m_pObject. Every setter
 * writes only while the model's locked flag is false, so a write to a locked model is dropped
 * without any error. Clone and view come from the base class and only narrow the type they return.
 */
using System;
using SolbeTec.Core;
using SolbeTec;

namespace SolbeTec.MVCFormat
{
	[SolbeTec.Inspector.Inspectable("GMLinuxOptions", null, 709, IsLocalised = false)]
	public class GMLinuxOptions_Controller : GMOptionsBase_Controller
	{
		/// <summary>
		/// Narrows the base's m_pObject to this model type. Because `as` yields null instead of
		/// throwing, a mismatched model only fails at the first property access, with a
		/// NullReferenceException.
		/// </summary>
		private GMLinuxOptions_Model objectModel => m_pObject as GMLinuxOptions_Model;

		/// <summary>
		/// Reports the concrete model type this controller expects, which is the same type
		/// objectModel casts to; keep the two in step if the model class changes.
		/// </summary>
		internal override Type ModelType => typeof(GMLinuxOptions_Model);

		/// <summary>
		/// Hides the base member instead of overriding it, so code holding a
		/// GMOptionsBase_Controller reference still gets the base member. The result is null when
		/// the model's view is not a GMLinuxOptions_View.
		/// </summary>
		public new GMLinuxOptions_View view => m_pObject.view as GMLinuxOptions_View;

		public new Type parentType => typeof(GMOptionsBase_Controller);

		/// <summary>
		/// Returns this same instance typed as the base controller, not a separate parent object,
		/// so anything done through it acts on the same model.
		/// </summary>
		public new GMOptionsBase_Controller parent => this;

		/// <summary>
		/// Every option below has the same shape: the getter passes the model value through, and
		/// the setter skips the assignment while the model is locked. A set on a locked model
		/// therefore keeps the old value and reports nothing. A new option needs this shape and a
		/// matching member on the model.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_display_name", "Inspector_Tooltip_option_linux_display_name", 738, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.display_name", 
			2147483647, "Display Name", "ggs_displayname", 
			SolbeTec.Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
		public string option_linux_display_name
		{
			get { return this.objectModel.option_linux_display_name; }
			// The locked flag is checked on every set, so a model that becomes locked after the
			// controller exists still refuses later writes.
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_display_name = value; } }
		}

		/// <summary>
		/// Unlike the text options, the version uses the children preference kind with the single
		/// extra argument 3, and it holds a BuildVersion instead of a string.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_version", "Inspector_Tooltip_option_linux_version", 749, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.version", 
			2147483647, "Version", "ggs_version", 
			SolbeTec.Core.Utils.Preferences.ePrefType.children, new object[] { 3 })]
		public Core.Utils.BuildVersion option_linux_version
		{
			get { return this.objectModel.option_linux_version; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_version = value; } }
		}

		/// <summary>
		/// Uses the text_email kind, but the setter does no format check, so any string, including
		/// null or empty, reaches an unlocked model.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_maintainer_email", "Inspector_Tooltip_option_linux_maintainer_email", 760, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.maintainer_email", 
			2147483647, "Maintainer Email", "ggs_maintainer_email", 
			SolbeTec.Core.Utils.Preferences.ePrefType.text_email, new object[] { })]
		public string option_linux_maintainer_email
		{
			get { return this.objectModel.option_linux_maintainer_email; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_maintainer_email = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_homepage", "Inspector_Tooltip_option_linux_homepage", 771, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.homepage", 
			2147483647, "Homepage", "ggs_homepage", 
			SolbeTec.Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
		public string option_linux_homepage
		{
			get { return this.objectModel.option_linux_homepage; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_homepage = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_short_desc", "Inspector_Tooltip_option_linux_short_desc", 782, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.short_description", 
			2147483647, "Short Description", "ggs_short_description", 
			SolbeTec.Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
		public string option_linux_short_desc
		{
			get { return this.objectModel.option_linux_short_desc; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_short_desc = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_long_desc", "Inspector_Tooltip_option_linux_long_desc", 793, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.Product Information.long_description", 
			2147483647, "Long Description", "ggs_long_description", 
			SolbeTec.Core.Utils.Preferences.ePrefType.text_multiline, new object[] { })]
		public string option_linux_long_desc
		{
			get { return this.objectModel.option_linux_long_desc; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_long_desc = value; } }
		}

		/// <summary>
		/// Here the image_path extra arguments begin with -1, -1, while the icon option passes 64,
		/// 64 and more arguments. The escaped default path holds a single backslash.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_splash_screen", "Inspector_Tooltip_option_linux_splash_screen", 804, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Images.splash_screen", 
			2147483647, "Splash Screen", "ggs_splash_screen", 
			SolbeTec.Core.Utils.Preferences.ePrefType.image_path, new object[] { -1, -1, "splash\\splash.png" })]
		public string option_linux_splash_screen
		{
			get { return this.objectModel.option_linux_splash_screen; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_splash_screen = value; } }
		}

		/// <summary>
		/// This flag sits in the Images group beside the splash path but is stored apart from it;
		/// the setter does not check that a path is set.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_display_splash", "Inspector_Tooltip_option_linux_display_splash", 815, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Images.display_splash", 
			2147483647, "Use Splash Screen", "ggs_use_splash_screen", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_display_splash
		{
			get { return this.objectModel.option_linux_display_splash; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_display_splash = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_icon", "Inspector_Tooltip_option_linux_icon", 826, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Images.game_icon", 
			2147483647, "Icon", "ggs_icon", 
			SolbeTec.Core.Utils.Preferences.ePrefType.image_path, new object[] { 64, 64, "icons\\64.png", "png", false, "icon" })]
		public string option_linux_icon
		{
			get { return this.objectModel.option_linux_icon; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_icon = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_start_fullscreen", "Inspector_Tooltip_option_linux_start_fullscreen", 837, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.start_fullscreen", 
			2147483647, "Start Fullscreen", "ggs_start_fullscreen", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_start_fullscreen
		{
			get { return this.objectModel.option_linux_start_fullscreen; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_start_fullscreen = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_allow_fullscreen", "Inspector_Tooltip_option_linux_allow_fullscreen", 848, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.allow_fullscreen", 
			2147483647, "Allow Fullscreen Switching", "ggs_allow_fullscreen", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_allow_fullscreen
		{
			get { return this.objectModel.option_linux_allow_fullscreen; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_allow_fullscreen = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_interpolate_pixels", "Inspector_Tooltip_option_linux_interpolate_pixels", 859, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.interpolate_pixels", 
			2147483647, "Interpolate colours between pixels", "ggs_interpolate_pixels", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_interpolate_pixels
		{
			get { return this.objectModel.option_linux_interpolate_pixels; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_interpolate_pixels = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_display_cursor", "Inspector_Tooltip_option_linux_display_cursor", 870, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.display_cursor", 
			2147483647, "Display cursor", "ggs_display_cursor", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_display_cursor
		{
			get { return this.objectModel.option_linux_display_cursor; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_display_cursor = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_sync", "Inspector_Tooltip_option_linux_sync", 881, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.vsync", 
			2147483647, "Use synchronization to avoid tearing", "ggs_vsync", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_sync
		{
			get { return this.objectModel.option_linux_sync; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_sync = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_resize_window", "Inspector_Tooltip_option_linux_resize_window", 892, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.resize_window", 
			2147483647, "Allow player to resize window", "ggs_player_resize_window", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_resize_window
		{
			get { return this.objectModel.option_linux_resize_window; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_resize_window = value; } }
		}

		/// <summary>
		/// Stored as an int while the radio_group arguments list two label keys. The setter does
		/// not limit the value to those choices, so any int reaches an unlocked model.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_scale", "Inspector_Tooltip_option_linux_scale", 903, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.scale", 
			2147483647, "Scaling", "ggs_scaling", 
			SolbeTec.Core.Utils.Preferences.ePrefType.radio_group, new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" })]
		public int option_linux_scale
		{
			get { return this.objectModel.option_linux_scale; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_scale = value; } }
		}

		/// <summary>
		/// The texture_page_gadget arguments start with the platform key linux, followed by six
		/// size labels from 256x256 to 8192x8192. The option itself is a plain string, and the
		/// setter accepts any value, not only these labels.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_texture_page", "Inspector_Tooltip_option_linux_texture_page", 914, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.Graphics.Options.texture_page", 
			2147483647, "Texture Page Size", "ggs_texturepage_size", 
			SolbeTec.Core.Utils.Preferences.ePrefType.texture_page_gadget, 
			new object[] { "linux", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192" })]
		public string option_linux_texture_page
		{
			get { return this.objectModel.option_linux_texture_page; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_texture_page = value; } }
		}

		/// <summary>
		/// Its preference key sits directly under General, not under Product Information like the
		/// descriptive options above.
		/// </summary>
		[SolbeTec.Inspector.Inspectable("option_linux_enable_steam", "Inspector_Tooltip_option_linux_enable_steam", 925, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.enable", 
			2147483647, "Enable Steam", "ggs_enable_steam", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_enable_steam
		{
			get { return this.objectModel.option_linux_enable_steam; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_enable_steam = value; } }
		}

		[SolbeTec.Inspector.Inspectable("option_linux_disable_sandbox", "Inspector_Tooltip_option_linux_disable_sandbox", 936, IsLocalised = false)]
		[SolbeTec.Core.Utils.Preferences.Prefs("game.Linux.General.disable_sandbox", 
			2147483647, "Disable file sandboxing", "ggs_disable_sandbox", 
			SolbeTec.Core.Utils.Preferences.ePrefType.boolean, new object[] { })]
		public bool option_linux_disable_sandbox
		{
			get { return this.objectModel.option_linux_disable_sandbox; }
			set { if (!this.objectModel.locked) { this.objectModel.option_linux_disable_sandbox = value; } }
		}


		/// <summary>
		/// Hands the model to the base constructor and adds no fields of its own, so every property
		/// above depends on what the base keeps for that model.
		/// </summary>
		public GMLinuxOptions_Controller(GMLinuxOptions_Model _model)
			: base(_model)
		{

		}

		/// <summary>
		/// Hides the base Clone to return the narrower type. The cast throws InvalidCastException
		/// if the base Clone yields another type, and a call through a base reference runs the base
		/// version instead.
		/// </summary>
		public new GMLinuxOptions_Controller Clone()
		{
			return (GMLinuxOptions_Controller)base.Clone();
		}
	}
}
