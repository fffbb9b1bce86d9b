using System;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat {
    // controller
    [Inspectable("GMPS4Options")]
    public class GMPS4Options_Controller : GMOptionsBase_Controller {
        /// <summary>
        /// The cast yields null when m_pObject is not a GMPS4Options_Model, and every accessor
        /// below then throws a NullReferenceException, so the controller must only be built over
        /// that model type.
        /// </summary>
        private GMPS4Options_Model objectModel => m_pObject as GMPS4Options_Model;
        internal override Type ModelType => typeof(GMPS4Options_Model);
        /// <summary>
        /// Declared with new, so this hides the base member rather than overriding it: code holding
        /// the object as GMOptionsBase_Controller gets the base view, not this typed one.
        /// </summary>
        public new GMPS4Options_View view => m_pObject.view as GMPS4Options_View;
        /// <summary>
        /// Also hides the base member with new; it always reports GMOptionsBase_Controller as the
        /// parent type, whatever the runtime type is.
        /// </summary>
        public new Type parentType { get { return typeof(GMOptionsBase_Controller); } }
        /// <summary>
        /// Returns this same instance seen as its base type, not a separate object, so changes made
        /// through parent land on this controller's model.
        /// </summary>
        public new GMOptionsBase_Controller parent { get { return this; } }
         
        /// <summary>
        /// Every setter in this class follows the same rule: while the model is locked the write is
        /// dropped silently, with no exception. A caller that sets a value and reads it back gets
        /// the old value, so check locked first if the change must take effect.
        /// </summary>
        [Inspectable("option_ps4_version", _localiseddescription: "Inspector_Tooltip_option_ps4_version")]
        [Prefs("game.PlayStation 4.General.Product Information.version", theLocationCodes: int.MaxValue, theComplexTitle: "ggs_version", theTitle: "", thePrefsType: ePrefType.children, options: new object[] { 4 })]
        public BuildVersion option_ps4_version { get { return objectModel.option_ps4_version; } set { if (!objectModel.locked) { objectModel.option_ps4_version = value; } } }
        [Inspectable("option_ps4_package_id", _localiseddescription: "Inspector_Tooltip_option_ps4_package_id")]
        [Prefs("game.PlayStation 4.General.Product Information.content_id", theLocationCodes: int.MaxValue, theComplexTitle:"Package Content ID", theTitle: "ggs_content_id", thePrefsType: ePrefType.text_string)]
        public string option_ps4_package_id { get { return objectModel.option_ps4_package_id; } set { if (!objectModel.locked) { objectModel.option_ps4_package_id = value; } } }
        [Inspectable("option_ps4_passcode", _localiseddescription: "Inspector_Tooltip_option_ps4_passcode")]
        [Prefs("game.PlayStation 4.General.Product Information.passcode", theLocationCodes: int.MaxValue, theComplexTitle: "Passcode", theTitle: "ggs_passcode", thePrefsType: ePrefType.text_string)]
        public string option_ps4_passcode { get { return objectModel.option_ps4_passcode; } set { if (!objectModel.locked) { objectModel.option_ps4_passcode = value; } } }
        [Inspectable("option_ps4_nptitleid", _localiseddescription: "Inspector_Tooltip_option_ps4_nptitleid")]
        [Prefs("game.PlayStation 4.General.Product Information.title_id", theLocationCodes: int.MaxValue, theComplexTitle: "NpTitleId", theTitle:"", thePrefsType: ePrefType.text_string)]
        public string option_ps4_nptitleid { get { return objectModel.option_ps4_nptitleid; } set { if (!objectModel.locked) { objectModel.option_ps4_nptitleid = value; } } }
        /// <summary>
        /// The title secret and passcode are held as plain strings, with no transform or masking
        /// here, so any formatting or validation has to happen where they are consumed.
        /// </summary>
        [Inspectable("option_ps4_nptitlesecret", _localiseddescription: "Inspector_Tooltip_option_ps4_nptitlesecret")]
        [Prefs("game.PlayStation 4.General.Product Information.title_secret", theLocationCodes: int.MaxValue, theComplexTitle: "NpTitleSecret", theTitle: "", thePrefsType: ePrefType.text_string)]
        public string option_ps4_nptitlesecret { get { return objectModel.option_ps4_nptitlesecret; } set { if (!objectModel.locked) { objectModel.option_ps4_nptitlesecret = value; } } }
        /// <summary>
        /// The ps4_* prefs types below use their own editors, not a text box, so these values go
        /// through that gadget's handling instead of free text entry.
        /// </summary>
        [Inspectable("option_ps4_paramsfo", _localiseddescription: "Inspector_Tooltip_option_ps4_paramsfo")]
        [Prefs("game.PlayStation 4.General.Product Information.param_sfo", theLocationCodes: int.MaxValue, theComplexTitle: "PARAM.SFO", theTitle: "", thePrefsType: ePrefType.ps4_param_sfo)]
        public string option_ps4_paramsfo { get { return objectModel.option_ps4_paramsfo; } set { if (!objectModel.locked) { objectModel.option_ps4_paramsfo = value; } } }
        [Inspectable("option_ps4_nptitledat", _localiseddescription: "Inspector_Tooltip_option_ps4_nptitledat")]
        [Prefs("game.PlayStation 4.General.Product Information.np_title_dat", theLocationCodes: int.MaxValue, theComplexTitle: "nptitle.dat", theTitle: "", thePrefsType: ePrefType.ps4_np_titledat)]
        public string option_ps4_nptitledat { get { return objectModel.option_ps4_nptitledat; } set { if (!objectModel.locked) { objectModel.option_ps4_nptitledat = value; } } }
        [Inspectable("option_ps4_trophyedit", _localiseddescription: "Inspector_Tooltip_option_ps4_trophyedit")]
        [Prefs("game.PlayStation 4.General.Product Information.trophy_edit", theLocationCodes: int.MaxValue, theComplexTitle: "Trophy Editor", theTitle: "", thePrefsType: ePrefType.ps4_trophy_edit)]
        public string option_ps4_trophyedit { get { return objectModel.option_ps4_trophyedit; } set { if (!objectModel.locked) { objectModel.option_ps4_trophyedit = value; } } }
        [Inspectable("option_ps4_shareparam", _localiseddescription: "Inspector_Tooltip_option_ps4_shareparam")]
        [Prefs("game.PlayStation 4.General.Product Information.share_param", theLocationCodes: int.MaxValue, theComplexTitle: "Share Param", theTitle: "", thePrefsType: ePrefType.ps4_share_param)]
        public string option_ps4_shareparam { get { return objectModel.option_ps4_shareparam; } set { if (!objectModel.locked) { objectModel.option_ps4_shareparam = value; } } }
        [Inspectable("option_ps4_pronunciation", _localiseddescription: "Inspector_Tooltip_option_ps4_pronunciation")]
        [Prefs("game.PlayStation 4.General.Product Information.pronunciation", theLocationCodes: int.MaxValue, theComplexTitle: "Voice Recognition", theTitle: "", thePrefsType: ePrefType.ps4_voice_recognition)]
        public string option_ps4_pronunciation { get { return objectModel.option_ps4_pronunciation; } set { if (!objectModel.locked) { objectModel.option_ps4_pronunciation = value; } } }

        /// <summary>
        /// The image options are read as width, height, then the target file path in the package:
        /// 1920 by 1080 written to sce_sys\pic1.png. The images below follow the same order.
        /// </summary>
        [Inspectable("option_ps4_splash_screen", _localiseddescription: "Inspector_Tooltip_option_ps4_splash_screen")]
        [Prefs("game.PlayStation 4.Images.splash_screen", theLocationCodes: int.MaxValue, theComplexTitle: "Splash Screen", theTitle: "ggs_splash_screen", thePrefsType: ePrefType.image_path, options: new object[]{1920, 1080, @"sce_sys\pic1.png"})]
        public string option_ps4_splash_screen { get { return objectModel.option_ps4_splash_screen; } set { if (!objectModel.locked) { objectModel.option_ps4_splash_screen = value; } } }
        /// <summary>
        /// This one has six options: after width, height and path come an empty string, false and
        /// "icon". The icon and share overlay entries use the same shape, unlike the three-item
        /// screen images.
        /// </summary>
        [Inspectable("option_ps4_save_data_icon", _localiseddescription: "Inspector_Tooltip_option_ps4_save_data_icon")]
        [Prefs("game.PlayStation 4.Images.save_data_icon", theLocationCodes: int.MaxValue, theComplexTitle: "Save Data Icon", theTitle: "ggs_save_data_icon", thePrefsType: ePrefType.image_path, options: new object[]{228, 128, @"sce_sys\save_data.png", "", false, "icon"})]
        public string option_ps4_save_data_icon { get { return objectModel.option_ps4_save_data_icon; } set { if (!objectModel.locked) { objectModel.option_ps4_save_data_icon = value; } } }
        [Inspectable("option_ps4_trophy_screen", _localiseddescription: "Inspector_Tooltip_option_ps4_trophy_screen")]
        [Prefs("game.PlayStation 4.Images.trophy_screen", theLocationCodes: int.MaxValue, theComplexTitle: "Trophy Screen", theTitle: "ggs_trophy_screen", thePrefsType: ePrefType.image_path, options: new object[]{1920, 1080, @"sce_sys\pic0.png"})]
        public string option_ps4_trophy_screen { get { return objectModel.option_ps4_trophy_screen; } set { if (!objectModel.locked) { objectModel.option_ps4_trophy_screen = value; } } }
        [Inspectable("option_ps4_interpolate_pixels", _localiseddescription: "Inspector_Tooltip_option_ps4_interpolate_pixels")]
        [Prefs("game.PlayStation 4.Graphics.Options.interpolate_pixels", theLocationCodes: int.MaxValue, theComplexTitle: "Interpolate colours between pixels", theTitle: "ggs_interpolate_pixels", thePrefsType: ePrefType.boolean)]
        public bool option_ps4_interpolate_pixels { get { return objectModel.option_ps4_interpolate_pixels; } set { if (!objectModel.locked) { objectModel.option_ps4_interpolate_pixels = value; } } }
        [Inspectable("option_ps4_display_cursor", _localiseddescription: "Inspector_Tooltip_option_ps4_display_cursor")]
        [Prefs("game.PlayStation 4.Graphics.Options.display_cursor", theLocationCodes: int.MaxValue, theComplexTitle: "Display Cursor when Touchpad active", theTitle: "ggs_display_cursor_when_touchpad_active", thePrefsType: ePrefType.boolean)]
        public bool option_ps4_display_cursor { get { return objectModel.option_ps4_display_cursor; } set { if (!objectModel.locked) { objectModel.option_ps4_display_cursor = value; } } }
        /// <summary>
        /// A radio group stores the index of the chosen entry, so 0 is keep aspect ratio and 1 is
        /// full scale. Reordering the option strings would change what saved values mean.
        /// </summary>
        [Inspectable("option_ps4_scale", _localiseddescription: "Inspector_Tooltip_option_ps4_scale")]
        [Prefs("game.PlayStation 4.Graphics.Options.scale", theLocationCodes: int.MaxValue, theComplexTitle: "Scaling", theTitle: "ggs_scaling", thePrefsType: ePrefType.radio_group, options: new object[]{ "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" })]
        public int option_ps4_scale { get { return objectModel.option_ps4_scale; } set { if (!objectModel.locked) { objectModel.option_ps4_scale = value; } } }
        /// <summary>
        /// The first option, "ps4", is not a size. The entries after it run from 256x256 to
        /// 16384x16384, each side double the one before. The property holds the chosen text, not a
        /// number.
        /// </summary>
        [Inspectable("option_ps4_texture_page", _localiseddescription: "Inspector_Tooltip_option_ps4_texture_page")]
        [Prefs("game.PlayStation 4.Graphics.Options.texture_page", theLocationCodes: int.MaxValue, theComplexTitle: "Texture Page Size", theTitle: "ggs_texturepage_size", thePrefsType: ePrefType.texture_page_gadget, options: new object[]{ "ps4", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384" })]
        public string option_ps4_texture_page { get { return objectModel.option_ps4_texture_page; } set { if (!objectModel.locked) { objectModel.option_ps4_texture_page = value; } } }
        /// <summary>
        /// Options are lower bound, upper bound, then tooltip: from -1 to 65536. The -1 lower bound
        /// allows a negative value, so code reading this must not treat it as a size without
        /// checking the sign. The setter itself does no range check.
        /// </summary>
        [Inspectable("option_ps4_max_display_width", _localiseddescription: "Inspector_Tooltip_option_ps4_max_display_width")]
        [Prefs("game.PlayStation 4.Graphics.max_display_width", theLocationCodes: int.MaxValue, theComplexTitle: "", theTitle: "ggs_ps4_max_display_width", thePrefsType: ePrefType.text_int, options: new object[]{-1, 65536, @"tooltip:ggs_ps4_max_display_tooltip"})]
        public int option_ps4_max_display_width { get { return objectModel.option_ps4_max_display_width; } set { if (!objectModel.locked) { objectModel.option_ps4_max_display_width = value; } } }
        /// <summary>
        /// Same bounds and tooltip as the width, and the two are usually read as a pair.
        /// </summary>
        [Inspectable("option_ps4_max_display_height", _localiseddescription: "Inspector_Tooltip_option_ps4_max_display_height")]
        [Prefs("game.PlayStation 4.Graphics.max_display_height", theLocationCodes: int.MaxValue, theComplexTitle: "", theTitle: "ggs_ps4_max_display_height", thePrefsType: ePrefType.text_int, options: new object[]{-1, 65536, @"tooltip:ggs_ps4_max_display_tooltip"})]
        public int option_ps4_max_display_height { get { return objectModel.option_ps4_max_display_height; } set { if (!objectModel.locked) { objectModel.option_ps4_max_display_height = value; } } }

        /// <summary>
        /// 512 by 512 written to sce_sys\icon0.png, with the same extra three options as the save
        /// data icon.
        /// </summary>
        [Inspectable("option_ps4_icon", _localiseddescription: "Inspector_Tooltip_option_ps4_icon")]
        [Prefs("game.PlayStation 4.Images.icon", theLocationCodes: int.MaxValue, theComplexTitle: "Icon", theTitle: "ggs_icon", thePrefsType: ePrefType.image_path, options: new object[]{512, 512, @"sce_sys\icon0.png", "", false, "icon"})]
        public string option_ps4_icon { get { return objectModel.option_ps4_icon; } set { if (!objectModel.locked) { objectModel.option_ps4_icon = value; } } }
        /// <summary>
        /// Width and height are both -1 here, where the other images give fixed sizes, so size
        /// handling for this image has to accept -1. It also sets no theComplexTitle, unlike most
        /// entries.
        /// </summary>
        [Inspectable("option_ps4_shareoverlay_image", _localiseddescription: "Inspector_Tooltip_option_ps4_shareoverlay_image")]
        [Prefs("game.PlayStation 4.Images.shareoverlay_image", theLocationCodes: int.MaxValue, theTitle: "ggs_share_overlay", thePrefsType: ePrefType.image_path, options: new object[]{-1, -1, @"sce_sys\shareoverlayimage.png", "", false, "icon"})]
        public string option_ps4_shareoverlay_image { get { return objectModel.option_ps4_shareoverlay_image; } set { if (!objectModel.locked) { objectModel.option_ps4_shareoverlay_image = value; } } }

        /// <summary>
        /// The debug file entries are free text paths (text_path). Nothing here checks that the
        /// file exists, so a missing or mistyped path reaches whatever reads it unchanged.
        /// </summary>
        [Inspectable("option_ps4_nptitledat_file", _localiseddescription: "Inspector_Tooltip_option_ps4_nptitledat_file")]
        [Prefs("game.PlayStation 4.debug.Files.nptitledat", theLocationCodes: int.MaxValue, theComplexTitle: "nptitle.dat path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_nptitledat_file { get { return objectModel.option_ps4_nptitledat_file; } set { if (!objectModel.locked) { objectModel.option_ps4_nptitledat_file = value; } } }
        [Inspectable("option_ps4_paramsfo_file", _localiseddescription: "Inspector_Tooltip_option_ps4_paramsfo_file")]
        [Prefs("game.PlayStation 4.debug.Files.paramsfo", theLocationCodes: int.MaxValue, theComplexTitle: "param.sfo path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_paramsfo_file { get { return objectModel.option_ps4_paramsfo_file; } set { if (!objectModel.locked) { objectModel.option_ps4_paramsfo_file = value; } } }
        [Inspectable("option_ps4_trophy00trp_file", _localiseddescription: "Inspector_Tooltip_option_ps4_trophy00trp_file")]
        [Prefs("game.PlayStation 4.debug.Files.trophy00trp", theLocationCodes: int.MaxValue, theComplexTitle: "trophy00.trp path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_trophy00trp_file { get { return objectModel.option_ps4_trophy00trp_file; } set { if (!objectModel.locked) { objectModel.option_ps4_trophy00trp_file = value; } } }
        [Inspectable("option_ps4_shareparam_file", _localiseddescription: "Inspector_Tooltip_option_ps4_shareparam_file")]
        [Prefs("game.PlayStation 4.debug.Files.shareparamjson", theLocationCodes: int.MaxValue, theComplexTitle: "shareparam.json path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_shareparam_file { get { return objectModel.option_ps4_shareparam_file; } set { if (!objectModel.locked) { objectModel.option_ps4_shareparam_file = value; } } }
        /// <summary>
        /// The key reads "prnuncationxml" and is matched as written, so correcting its spelling
        /// would stop saved values from loading.
        /// </summary>
        [Inspectable("option_ps4_pronunciation_file", _localiseddescription: "Inspector_Tooltip_option_ps4_pronunciation_file")]
        [Prefs("game.PlayStation 4.debug.Files.prnuncationxml", theLocationCodes: int.MaxValue, theComplexTitle: "pronunciation.xml path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_pronunciation_file { get { return objectModel.option_ps4_pronunciation_file; } set { if (!objectModel.locked) { objectModel.option_ps4_pronunciation_file = value; } } }
        [Inspectable("option_ps4_pronunciation_sig", _localiseddescription: "Inspector_Tooltip_option_ps4_pronunciation_sig")]
        [Prefs("game.PlayStation 4.debug.Files.pronunciationsig", theLocationCodes: int.MaxValue, theComplexTitle: "pronunciation.sig path", theTitle: "", thePrefsType: ePrefType.text_path)]
        public string option_ps4_pronunciation_sig { get { return objectModel.option_ps4_pronunciation_sig; } set { if (!objectModel.locked) { objectModel.option_ps4_pronunciation_sig = value; } } }

        /// <summary>
        /// Bounds run from 100 to 3300. The base onion and garlic values share this range, while
        /// the Neo pair below allows up to 3800, so the two groups must not be swapped or share a
        /// limit.
        /// </summary>
        [Inspectable("option_ps4_onion", _localiseddescription: "Inspector_Tooltip_option_ps4_onion")]
        [Prefs("game.PlayStation 4.General.Base_Unit_Memory.base_onion", theLocationCodes: int.MaxValue, theTitle: "ggs_onion", thePrefsType: ePrefType.text_int, options: new object[]{100, 3300, @"tooltip:ggs_ps4_onion_memory_tooltip"})]
        public int option_ps4_onion { get { return objectModel.option_ps4_onion; } set { if (!objectModel.locked) { objectModel.option_ps4_onion = value; } } }
        [Inspectable("option_ps4_garlic", _localiseddescription: "Inspector_Tooltip_option_ps4_garlic")]
        [Prefs("game.PlayStation 4.General.Base_Unit_Memory.base_garlic", theLocationCodes: int.MaxValue, theTitle: "ggs_garlic", thePrefsType: ePrefType.text_int, options: new object[]{100, 3300, @"tooltip:ggs_ps4_garlic_memory_tooltip"})]
        public int option_ps4_garlic { get { return objectModel.option_ps4_garlic; } set { if (!objectModel.locked) { objectModel.option_ps4_garlic = value; } } }
        /// <summary>
        /// Neo uses the same titles and tooltips as the base entries (ggs_onion, ggs_garlic) and
        /// differs only in its key and upper bound, so the settings page tells them apart by their
        /// group.
        /// </summary>
        [Inspectable("option_ps4_neo_onion", _localiseddescription: "Inspector_Tooltip_option_ps4_neo_onion")]
        [Prefs("game.PlayStation 4.General.Neo_Memory.neo_onion", theLocationCodes: int.MaxValue, theTitle: "ggs_onion", thePrefsType: ePrefType.text_int, options: new object[]{100, 3800, @"tooltip:ggs_ps4_onion_memory_tooltip"})]
        public int option_ps4_neo_onion { get { return objectModel.option_ps4_neo_onion; } set { if (!objectModel.locked) { objectModel.option_ps4_neo_onion = value; } } }
        [Inspectable("option_ps4_neo_garlic", _localiseddescription: "Inspector_Tooltip_option_ps4_neo_garlic")]
        [Prefs("game.PlayStation 4.General.Neo_Memory.neo_garlic", theLocationCodes: int.MaxValue, theTitle: "ggs_garlic", thePrefsType: ePrefType.text_int, options: new object[]{100, 3800, @"tooltip:ggs_ps4_garlic_memory_tooltip"})]
        public int option_ps4_neo_garlic { get { return objectModel.option_ps4_neo_garlic; } set { if (!objectModel.locked) { objectModel.option_ps4_neo_garlic = value; } } }

        /// <summary>
        /// The model goes to the base constructor, which sets m_pObject, so objectModel and every
        /// property read from that one instance.
        /// </summary>
        public GMPS4Options_Controller(GMPS4Options_Model _model) : base(_model) { }

        /// <summary>
        /// Hides the base Clone with new. base.Clone must return this controller type, or the as
        /// cast yields null and callers get null rather than an exception.
        /// </summary>
        public new GMPS4Options_Controller Clone() {
            return base.Clone() as GMPS4Options_Controller;
        }
    }

    // view
    public class GMPS4Options_View : GMOptionsBase_View {
        /// <summary>
        /// Same cast as the controller, so the view also needs a GMPS4Options_Model underneath it.
        /// </summary>
        private GMPS4Options_Model objectModel => m_pObject as GMPS4Options_Model;
        internal override Type ModelType => typeof(GMPS4Options_Model);
        /// <summary>
        /// Hidden with new, like the controller, so calls made through a GMOptionsBase_View
        /// reference resolve to the base members.
        /// </summary>
        public new Type parentType { get { return typeof(GMOptionsBase_View); } }
        public new GMOptionsBase_View parent { get { return this; } }
        /// <summary>
        /// The view only reads these values. It does no lock check because it offers no setters, so
        /// all changes must go through the controller. The values are read live from the model each
        /// time, so a controller write shows here at once.
        /// </summary>
        public BuildVersion option_ps4_version => objectModel.option_ps4_version;
        public string option_ps4_package_id => objectModel.option_ps4_package_id;
        public string option_ps4_passcode => objectModel.option_ps4_passcode;
        public string option_ps4_nptitleid => objectModel.option_ps4_nptitleid;
        public string option_ps4_nptitlesecret => objectModel.option_ps4_nptitlesecret;
        public string option_ps4_paramsfo => objectModel.option_ps4_paramsfo;
        public string option_ps4_nptitledat => objectModel.option_ps4_nptitledat;
        public string option_ps4_trophyedit => objectModel.option_ps4_trophyedit;
        public string option_ps4_shareparam => objectModel.option_ps4_shareparam;
        public string option_ps4_pronunciation => objectModel.option_ps4_pronunciation;
        public string option_ps4_splash_screen => objectModel.option_ps4_splash_screen;
        public string option_ps4_save_data_icon => objectModel.option_ps4_save_data_icon;
        public string option_ps4_trophy_screen => objectModel.option_ps4_trophy_screen;
        public bool option_ps4_interpolate_pixels => objectModel.option_ps4_interpolate_pixels;
        public bool option_ps4_display_cursor => objectModel.option_ps4_display_cursor;
        public int option_ps4_scale => objectModel.option_ps4_scale;
        public string option_ps4_texture_page => objectModel.option_ps4_texture_page;
        public int option_ps4_max_display_width => objectModel.option_ps4_max_display_width;
        public int option_ps4_max_display_height => objectModel.option_ps4_max_display_height;
        public string option_ps4_icon => objectModel.option_ps4_icon;
        public string option_ps4_shareoverlay_image => objectModel.option_ps4_shareoverlay_image;
        public string option_ps4_nptitledat_file => objectModel.option_ps4_nptitledat_file;
        public string option_ps4_paramsfo_file => objectModel.option_ps4_paramsfo_file;
        public string option_ps4_trophy00trp_file => objectModel.option_ps4_trophy00trp_file;
        public string option_ps4_shareparam_file => objectModel.option_ps4_shareparam_file;
        public string option_ps4_pronunciation_file => objectModel.option_ps4_pronunciation_file;
        public string option_ps4_pronunciation_sig => objectModel.option_ps4_pronunciation_sig;
        public int option_ps4_onion => objectModel.option_ps4_onion;
        public int option_ps4_garlic => objectModel.option_ps4_garlic;
        public int option_ps4_neo_onion => objectModel.option_ps4_neo_onion;
        public int option_ps4_neo_garlic => objectModel.option_ps4_neo_garlic;

        /// <summary>
        /// The view wraps the same kind of model the controller does, and both see one shared state
        /// when built over one instance.
        /// </summary>
        public GMPS4Options_View(GMPS4Options_Model _model) : base(_model) { }

        /// <summary>
        /// As with the controller, base.Clone must return this view type, or the result is null.
        /// </summary>
        public new GMPS4Options_View Clone() {
            return base.Clone() as GMPS4Options_View;
        }
    }
}
