/*
 * Exposes the PS5 platform options held in a GMPS5Options resource as properties that the
 * inspector and preferences system find through their attributes. Each property is a pass-through:
 * the getter reads the field of the same name from Resource and the setter writes the value back.
 * There is no caching, validation or conversion, so the adapter and the resource always show the
 * same value. Every accessor casts Resource with as, so the resource given to the constructor must
 * be a GMPS5Options; any other type gives null, and the first property access then throws
 * NullReferenceException.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.Utils;
using System;


using System.Runtime.Serialization.Json;

namespace SolbeTec.Resources
{
	/// <summary>
	/// A Class representing a GMPS5OptionsAdapter
	/// </summary>
	public class GMPS5OptionsAdapter : GMOptionsAdapter
	{
		/// <summary>
		/// The passcode is held as plain text. The getter returns whatever string the resource
		/// holds, including null, and the setter stores the given value unchanged.
		/// </summary>
		[Inspectable("option_ps5_passcode", "Inspector_Tooltip_option_ps5_passcode", 16, IsLocalised = false)]
		[Prefs("game.PlayStation 5.General.Product Information.passcode", int.MaxValue, "Passcode", "ggs_passcode", ePrefType.text_string)]
		public string option_ps5_passcode { get { return (Resource as GMPS5Options).option_ps5_passcode; } set { (Resource as GMPS5Options).option_ps5_passcode = value; } }

        /// <summary>
        /// This is the only entry in the file whose Prefs attribute adds a tooltip key argument
        /// after the preference type. The value is still a single string on the resource.
        /// </summary>
        [Inspectable("option_ps5_sharedbinarysubconfigs", "Inspector_Tooltip_option_ps5_sharedbinarysubconfigs", 29, IsLocalised = false)]
        [Prefs("game.PlayStation 5.General.Product Information.sharedbinarysubconfigs", int.MaxValue, "SharedBinary SubConfigs", "ggs_ps5_shared_binary", ePrefType.text_string, "tooltip:ggs_ps5_shared_binary_tooltip")]
		public string option_ps5_sharedbinarysubconfigs { get { return (Resource as GMPS5Options).option_ps5_sharedbinarysubconfigs; } set { (Resource as GMPS5Options).option_ps5_sharedbinarysubconfigs = value; } }

        /// <summary>
        /// The Prefs entry uses its own ps5_param_json type and an empty label key, while the value
        /// itself is held as one string on the resource.
        /// </summary>
        [Inspectable("option_ps5_paramsfo", "Inspector_Tooltip_option_ps5_paramsfo", 40, IsLocalised = false)]
        [Prefs("game.PlayStation 5.General.Product Information.param_json", int.MaxValue, "PARAM.JSON", "", ePrefType.ps5_param_json)]
		public string option_ps5_paramsfo { get { return (Resource as GMPS5Options).option_ps5_paramsfo; } set { (Resource as GMPS5Options).option_ps5_paramsfo = value; } }

        /// <summary>
        /// The trophy, splash and foreground screens pass the same pair 3840 and 2160 to Prefs.
        /// They differ only in their default file name (pic0, pic1 or pic2 under sce_sys) and in
        /// the trailing boolean, which is true only for the foreground screen.
        /// </summary>
        [Inspectable("option_ps5_trophy_screen", "Inspector_Tooltip_option_ps5_trophy_screen", 87, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Images.trophy_screen", int.MaxValue, "Trophy Screen", "ggs_trophy_screen", ePrefType.image_path, 3840, 2160, "sce_sys\\pic0.png", "", false)]
		public string option_ps5_trophy_screen { get { return (Resource as GMPS5Options).option_ps5_trophy_screen; } set { (Resource as GMPS5Options).option_ps5_trophy_screen = value; } }

        /// <summary>
        /// This entry has the same shape as the trophy screen entry; only the key, the labels and
        /// the default path pic1.png change.
        /// </summary>
        [Inspectable("option_ps5_splash_screen", "Inspector_Tooltip_option_ps5_splash_screen", 97, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Images.splash_screen", int.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, 3840, 2160, "sce_sys\\pic1.png", "", false)]
		public string option_ps5_splash_screen { get { return (Resource as GMPS5Options).option_ps5_splash_screen; } set { (Resource as GMPS5Options).option_ps5_splash_screen = value; } }

        /// <summary>
        /// This is the only image entry whose trailing boolean is true. The property itself stores
        /// the path string exactly as given.
        /// </summary>
        [Inspectable("option_ps5_foreground_screen", "Inspector_Tooltip_option_ps5_foreground_screen", 105, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Images.foreground_screen", int.MaxValue, "Foreground Screen", "ggs_foreground_screen", ePrefType.image_path, 3840, 2160, "sce_sys\\pic2.png", "", true)]
		public string option_ps5_foreground_screen { get { return (Resource as GMPS5Options).option_ps5_foreground_screen; } set { (Resource as GMPS5Options).option_ps5_foreground_screen = value; } }

        /// <summary>
        /// This entry passes -1 for both size arguments where the screen images pass 3840 and 2160.
        /// It also adds arguments that no other entry here carries: the "icon" tag,
        /// ImageFormat.RGBA8888, a true flag and the pair 776, 436.
        /// </summary>
        [Inspectable("option_ps5_save_data_icon", "Inspector_Tooltip_option_ps5_save_data_icon", 117, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Images.save_data_icon", int.MaxValue, "Save Data Icon", "ggs_save_data_icon_ps5", ePrefType.image_path, -1, -1, "sce_sys\\save_data.png", "", false, "icon", ImageFormat.RGBA8888, true, 776, 436)]
        public string option_ps5_save_data_icon { get { return (Resource as GMPS5Options).option_ps5_save_data_icon; } set { (Resource as GMPS5Options).option_ps5_save_data_icon = value; } }

        /// <summary>
        /// Boolean flags are copied straight through; the value shown is the value of the resource
        /// field at the moment of the read.
        /// </summary>
        [Inspectable("option_ps5_interpolate_pixels", "Inspector_Tooltip_option_ps5_interpolate_pixels", 130, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
		public bool option_ps5_interpolate_pixels { get { return (Resource as GMPS5Options).option_ps5_interpolate_pixels; } set { (Resource as GMPS5Options).option_ps5_interpolate_pixels = value; } }

        [Inspectable("option_ps5_display_cursor", "Inspector_Tooltip_option_ps5_display_cursor", 141, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Graphics.Options.display_cursor", int.MaxValue, "Display Cursor when Touchpad active", "ggs_display_cursor_when_touchpad_active", ePrefType.boolean)]
		public bool option_ps5_display_cursor { get { return (Resource as GMPS5Options).option_ps5_display_cursor; } set { (Resource as GMPS5Options).option_ps5_display_cursor = value; } }

        /// <summary>
        /// The scale is held as an int on the resource. Its Enum entry lists two label keys, keep
        /// aspect ratio and full scale, and nothing here checks that the stored int falls within
        /// them.
        /// </summary>
        [Inspectable("option_ps5_scale", "Inspector_Tooltip_option_ps5_scale", 152, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.Enum, "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
		public int option_ps5_scale { get { return (Resource as GMPS5Options).option_ps5_scale; } set { (Resource as GMPS5Options).option_ps5_scale = value; } }

        /// <summary>
        /// The texture page is stored as a string such as "2048x2048". The Prefs choices start at
        /// 256x256 and double at each step up to 16384x16384, seven in all, and "ps5" is passed to
        /// the texture page gadget ahead of them. The setter does not check the string against that
        /// list.
        /// </summary>
        [Inspectable("option_ps5_texture_page", "Inspector_Tooltip_option_ps5_texture_page", 163, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.texture_page_gadget, "ps5", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384")]
		public string option_ps5_texture_page { get { return (Resource as GMPS5Options).option_ps5_texture_page; } set { (Resource as GMPS5Options).option_ps5_texture_page = value; } }

        /// <summary>
        /// This entry passes square 512 by 512 arguments and the extra "icon" argument, as the save
        /// data icon does, but without that entry's format and size extras.
        /// </summary>
        [Inspectable("option_ps5_icon", "Inspector_Tooltip_option_ps5_icon", 197, IsLocalised = false)]
        [Prefs("game.PlayStation 5.Images.icon", int.MaxValue, "Icon", "ggs_icon", ePrefType.image_path, 512, 512, "sce_sys\\icon0.png", "", false, "icon")]
		public string option_ps5_icon { get { return (Resource as GMPS5Options).option_ps5_icon; } set { (Resource as GMPS5Options).option_ps5_icon = value; } }

        /// <summary>
        /// The three debug file entries use text_filename with an empty label key and hold a path
        /// string. Nothing here checks that the path exists.
        /// </summary>
        [Inspectable("option_ps5_nptitledat_file", "Inspector_Tooltip_option_ps5_nptitledat_file", 219, IsLocalised = false)]
        [Prefs("game.PlayStation 5.debug.Files.nptitledat", int.MaxValue, "nptitle.dat path", "", ePrefType.text_filename)]
		public string option_ps5_nptitledat_file { get { return (Resource as GMPS5Options).option_ps5_nptitledat_file; } set { (Resource as GMPS5Options).option_ps5_nptitledat_file = value; } }

        /// <summary>
        /// This property is stored and returned unchanged, like the other debug file paths.
        /// </summary>
        [Inspectable("option_ps5_paramsfo_file", "Inspector_Tooltip_option_ps5_paramsfo_file", 230, IsLocalised = false)]
        [Prefs("game.PlayStation 5.debug.Files.paramsfo", int.MaxValue, "param.sfo path", "", ePrefType.text_filename)]
		public string option_ps5_paramsfo_file { get { return (Resource as GMPS5Options).option_ps5_paramsfo_file; } set { (Resource as GMPS5Options).option_ps5_paramsfo_file = value; } }

        /// <summary>
        /// This is the last debug path. Like the others it is a plain string pass-through to the
        /// resource field of the same name.
        /// </summary>
        [Inspectable("option_ps5_trophy00trp_file", "Inspector_Tooltip_option_ps5_trophy00trp_file", 241, IsLocalised = false)]
        [Prefs("game.PlayStation 5.debug.Files.trophy00trp", int.MaxValue, "trophy00.trp path", "", ePrefType.text_filename)]
		public string option_ps5_trophy00trp_file { get { return (Resource as GMPS5Options).option_ps5_trophy00trp_file; } set { (Resource as GMPS5Options).option_ps5_trophy00trp_file = value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public GMPS5OptionsAdapter(ResourceBase _res) : base(_res) { }
    }
}
