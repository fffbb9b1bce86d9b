/*
 * Holds a project's Windows build options as a model object. Each option is a data-member
 * property. Its getter asks GetConfigProperty for the value under the option's name and passes the
 * private backing field as a fallback. Its setter writes through SetConfigProperty and raises
 * Throw_OnChange unless the model is locked or deleted. Copy and OverwriteWithModel take every
 * backing field from another model of this type: Copy raises change events and OverwriteWithModel
 * collects ModelPropertyChange records for the caller. Finalise and FixDeprecatedValues write
 * default placeholder paths back through the setters, and the controller and view are built lazily
 * on first read.
 */
using Core.CoreOS.FileAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using System;
using SolbeTec.FileAPI;

namespace SolbeTec.MVCFormat
{   
    /// <summary>
    /// The DataMember marks sit on the public properties, not on the m_ fields, so a data-contract
    /// serializer reads and writes the options through the getters and setters, lock, deleted and
    /// change-event logic included. DataContractSerializer builds objects without running
    /// constructors or field initializers. So when it loads this model, any option missing from the
    /// stored data keeps its type's zero value (null, false or 0) rather than the default shown on
    /// its field. Finalise puts back the executable name and the four image path defaults.
    /// </summary>
    [DataContract]
    public class GMWindowsOptions_Model : GMOptionsBase_Model
    {
        /// <summary>
        /// Parsed from the literal on every read, so each access returns a new MVCVersion; the
        /// first two constructors store it in m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Built on first read: when m_controller is null, CreateController fills it. The as cast
        /// then gives null rather than an exception if the stored object is of some other type.
        /// </summary>
        public GMWindowsOptions_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMWindowsOptions_Controller; } }
        /// <summary>
        /// Same lazy pattern as the controller, filled by CreateView. The as cast returns null if
        /// m_view holds an object that is not a GMWindowsOptions_View.
        /// </summary>
        public GMWindowsOptions_View view { get { if (m_view == null) { CreateView(); } return m_view as GMWindowsOptions_View; } }

        //links to parent
        public System.Type parentType { get { return typeof(GMOptionsBase_Model); } }
        /// <summary>
        /// Returns this same object typed as the base class, paired with parentType, which names
        /// that base type.
        /// </summary>
        public GMOptionsBase_Model parent { get { return this; } }

        // MVC properties
        [DataMember]
        public string option_windows_display_name { get { return (string)GetConfigProperty("option_windows_display_name",m_option_windows_display_name); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_display_name) == false) { SetConfigProperty("option_windows_display_name", value, ref m_option_windows_display_name); Throw_OnChange("option_windows_display_name"); } } }
        /// <summary>
        /// Backing field of option_windows_display_name. The getter hands this field and the option
        /// name to GetConfigProperty and casts what comes back. The setter does nothing when
        /// m_locked or m_deleted is set, or when ComparePropertyValue finds the new value equal to
        /// the current getter result. Otherwise it stores through SetConfigProperty with a ref to
        /// this field and then raises Throw_OnChange with the same name. Every property below
        /// repeats this, each using its own property name as the key, the same string that Copy and
        /// OverwriteWithModel report.
        /// </summary>
        private string m_option_windows_display_name = "Created with GameMaker Studio 2";

        /// <summary>
        /// The default holds the ${projectName} placeholder as literal text, and nothing in this
        /// class expands it. Finalise restores the default only when the value is null, so an empty
        /// string is kept.
        /// </summary>
        [DataMember]
        public string option_windows_executable_name { get { return (string)GetConfigProperty("option_windows_executable_name",m_option_windows_executable_name); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_executable_name) == false) { SetConfigProperty("option_windows_executable_name", value, ref m_option_windows_executable_name); Throw_OnChange("option_windows_executable_name"); } } }
        /// <summary>
        /// The setter compares against the getter's result, not against this field. So a write
        /// equal to what GetConfigProperty currently returns is dropped even if this field holds
        /// something else.
        /// </summary>
        private string m_option_windows_executable_name = "${projectName}.exe";

        /// <summary>
        /// The getter casts whatever GetConfigProperty returns to BuildVersion, so the value held
        /// under this name has to be of that type for the cast to succeed.
        /// </summary>
        [DataMember]
        public BuildVersion option_windows_version { get { return (BuildVersion)GetConfigProperty("option_windows_version",m_option_windows_version); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_version) == false) { SetConfigProperty("option_windows_version", value, ref m_option_windows_version); Throw_OnChange("option_windows_version"); } } }
        /// <summary>
        /// Each new model starts with its own newly constructed BuildVersion; Copy and
        /// OverwriteWithModel later assign the source model's field to it directly.
        /// </summary>
        private BuildVersion m_option_windows_version = new BuildVersion();

        /// <summary>
        /// Plain text option with no checks in this class; neither Finalise nor FixDeprecatedValues
        /// touches it.
        /// </summary>
        [DataMember]
        public string option_windows_company_info { get { return (string)GetConfigProperty("option_windows_company_info",m_option_windows_company_info); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_company_info) == false) { SetConfigProperty("option_windows_company_info", value, ref m_option_windows_company_info); Throw_OnChange("option_windows_company_info"); } } }
        private string m_option_windows_company_info = "Contoso Interactive";

        [DataMember]
        public string option_windows_product_info { get { return (string)GetConfigProperty("option_windows_product_info",m_option_windows_product_info); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_product_info) == false) { SetConfigProperty("option_windows_product_info", value, ref m_option_windows_product_info); Throw_OnChange("option_windows_product_info"); } } }
        private string m_option_windows_product_info = "Created with GameMaker Studio 2";

        /// <summary>
        /// Of the string options that have an initializer, this is the only one that defaults to
        /// the empty string.
        /// </summary>
        [DataMember]
        public string option_windows_copyright_info { get { return (string)GetConfigProperty("option_windows_copyright_info",m_option_windows_copyright_info); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_copyright_info) == false) { SetConfigProperty("option_windows_copyright_info", value, ref m_option_windows_copyright_info); Throw_OnChange("option_windows_copyright_info"); } } }
        private string m_option_windows_copyright_info = "";

        [DataMember]
        public string option_windows_description_info { get { return (string)GetConfigProperty("option_windows_description_info",m_option_windows_description_info); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_description_info) == false) { SetConfigProperty("option_windows_description_info", value, ref m_option_windows_description_info); Throw_OnChange("option_windows_description_info"); } } }
        private string m_option_windows_description_info = "A GameMaker Studio 2 Game";

        /// <summary>
        /// One of only two bool options that start true; the other is
        /// option_windows_steam_use_alternative_launcher. Every other bool here starts false.
        /// </summary>
        [DataMember]
        public bool option_windows_display_cursor { get { return (bool)GetConfigProperty("option_windows_display_cursor",m_option_windows_display_cursor); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_display_cursor) == false) { SetConfigProperty("option_windows_display_cursor", value, ref m_option_windows_display_cursor); Throw_OnChange("option_windows_display_cursor"); } } }
        private bool m_option_windows_display_cursor = true;

        /// <summary>
        /// The icon default begins with the ${base_options_dir} placeholder and uses backslash
        /// separators. The same literal appears again in Finalise and FixDeprecatedValues, so all
        /// three copies need updating together to stay consistent.
        /// </summary>
        [DataMember]
        public string option_windows_icon { get { return (string)GetConfigProperty("option_windows_icon",m_option_windows_icon); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_icon) == false) { SetConfigProperty("option_windows_icon", value, ref m_option_windows_icon); Throw_OnChange("option_windows_icon"); } } }
        private string m_option_windows_icon = "${base_options_dir}\\windows\\icons\\icon.ico";

        /// <summary>
        /// An int with no initializer, so it starts at 0. If GetConfigProperty hands back a boxed
        /// value, the (int) cast unboxes it and needs it to be exactly an int, not a long or
        /// another numeric type.
        /// </summary>
        [DataMember]
        public int option_windows_save_location { get { return (int)GetConfigProperty("option_windows_save_location",m_option_windows_save_location); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_save_location) == false) { SetConfigProperty("option_windows_save_location", value, ref m_option_windows_save_location); Throw_OnChange("option_windows_save_location"); } } }
        private int m_option_windows_save_location;

        /// <summary>
        /// The splash path is reset to this default by Finalise when blank and by
        /// FixDeprecatedValues when the file is reported not found.
        /// </summary>
        [DataMember]
        public string option_windows_splash_screen { get { return (string)GetConfigProperty("option_windows_splash_screen",m_option_windows_splash_screen); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_splash_screen) == false) { SetConfigProperty("option_windows_splash_screen", value, ref m_option_windows_splash_screen); Throw_OnChange("option_windows_splash_screen"); } } }
        private string m_option_windows_splash_screen = "${base_options_dir}\\windows\\splash\\splash.png";

        /// <summary>
        /// This flag is independent of the splash path: it starts false while the path still has a
        /// default, and neither Finalise nor FixDeprecatedValues reads it.
        /// </summary>
        [DataMember]
        public bool option_windows_use_splash { get { return (bool)GetConfigProperty("option_windows_use_splash", m_option_windows_use_splash); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_use_splash) == false) { SetConfigProperty("option_windows_use_splash", value, ref m_option_windows_use_splash); Throw_OnChange("option_windows_use_splash"); } } }
        private bool m_option_windows_use_splash;

        /// <summary>
        /// The fullscreen, switching, interpolation, vsync, resize and borderless flags that follow
        /// are separate bools with no cross-checks in this class, so any combination can be stored.
        /// </summary>
        [DataMember]
        public bool option_windows_start_fullscreen { get { return (bool)GetConfigProperty("option_windows_start_fullscreen",m_option_windows_start_fullscreen); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_start_fullscreen) == false) { SetConfigProperty("option_windows_start_fullscreen", value, ref m_option_windows_start_fullscreen); Throw_OnChange("option_windows_start_fullscreen"); } } }
        private bool m_option_windows_start_fullscreen;

        [DataMember]
        public bool option_windows_allow_fullscreen_switching { get { return (bool)GetConfigProperty("option_windows_allow_fullscreen_switching", m_option_windows_allow_fullscreen_switching); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_allow_fullscreen_switching) == false) { SetConfigProperty("option_windows_allow_fullscreen_switching", value, ref m_option_windows_allow_fullscreen_switching); Throw_OnChange("option_windows_allow_fullscreen_switching"); } } }
        private bool m_option_windows_allow_fullscreen_switching;

        [DataMember]
        public bool option_windows_interpolate_pixels { get { return (bool)GetConfigProperty("option_windows_interpolate_pixels", m_option_windows_interpolate_pixels); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_interpolate_pixels) == false) { SetConfigProperty("option_windows_interpolate_pixels", value, ref m_option_windows_interpolate_pixels); Throw_OnChange("option_windows_interpolate_pixels"); } } }
        private bool m_option_windows_interpolate_pixels;

        [DataMember]
        public bool option_windows_vsync { get { return (bool)GetConfigProperty("option_windows_vsync",m_option_windows_vsync); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_vsync) == false) { SetConfigProperty("option_windows_vsync", value, ref m_option_windows_vsync); Throw_OnChange("option_windows_vsync"); } } }
        private bool m_option_windows_vsync;

        [DataMember]
        public bool option_windows_resize_window { get { return (bool)GetConfigProperty("option_windows_resize_window", m_option_windows_resize_window); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_resize_window) == false) { SetConfigProperty("option_windows_resize_window", value, ref m_option_windows_resize_window); Throw_OnChange("option_windows_resize_window"); } } }
        private bool m_option_windows_resize_window;

        [DataMember]
        public bool option_windows_borderless { get { return (bool)GetConfigProperty("option_windows_borderless", m_option_windows_borderless); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_borderless) == false) { SetConfigProperty("option_windows_borderless", value, ref m_option_windows_borderless); Throw_OnChange("option_windows_borderless"); } } }
        private bool m_option_windows_borderless;

        /// <summary>
        /// Starts at 0 like the save location. The setter enforces no range, so negative or zero
        /// values reach SetConfigProperty unchanged.
        /// </summary>
        [DataMember]
        public int option_windows_scale { get { return (int)GetConfigProperty("option_windows_scale", m_option_windows_scale); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_scale) == false) { SetConfigProperty("option_windows_scale", value, ref m_option_windows_scale); Throw_OnChange("option_windows_scale"); } } }
        private int m_option_windows_scale;

        [DataMember]
        public bool option_windows_copy_exe_to_dest { get { return (bool)GetConfigProperty("option_windows_copy_exe_to_dest",m_option_windows_copy_exe_to_dest); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_copy_exe_to_dest) == false) { SetConfigProperty("option_windows_copy_exe_to_dest", value, ref m_option_windows_copy_exe_to_dest); Throw_OnChange("option_windows_copy_exe_to_dest"); } } }
        private bool m_option_windows_copy_exe_to_dest;

        /// <summary>
        /// The only int option with a non-zero initializer; like the others, it gets no range check
        /// in the setter.
        /// </summary>
        [DataMember]
        public int option_windows_sleep_margin { get { return (int)GetConfigProperty("option_windows_sleep_margin",m_option_windows_sleep_margin); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_sleep_margin) == false) { SetConfigProperty("option_windows_sleep_margin", value, ref m_option_windows_sleep_margin); Throw_OnChange("option_windows_sleep_margin"); } } }
        private int m_option_windows_sleep_margin = 10;

        /// <summary>
        /// Kept as a string in the width-by-height form of its default; nothing in this class
        /// parses or validates it.
        /// </summary>
        [DataMember]
        public string option_windows_texture_page { get { return (string)GetConfigProperty("option_windows_texture_page",m_option_windows_texture_page); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_texture_page) == false) { SetConfigProperty("option_windows_texture_page", value, ref m_option_windows_texture_page); Throw_OnChange("option_windows_texture_page"); } } }
        private string m_option_windows_texture_page = "2048x2048";

        /// <summary>
        /// The two installer bitmap paths below are repaired by Finalise and FixDeprecatedValues in
        /// the same way as the icon and splash paths.
        /// </summary>
        [DataMember]
        public string option_windows_installer_finished { get { return (string)GetConfigProperty("option_windows_installer_finished",m_option_windows_installer_finished); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_installer_finished) == false) { SetConfigProperty("option_windows_installer_finished", value, ref m_option_windows_installer_finished); Throw_OnChange("option_windows_installer_finished"); } } }
        private string m_option_windows_installer_finished = "${base_options_dir}\\windows\\installer\\finished.bmp";

        [DataMember]
        public string option_windows_installer_header { get { return (string)GetConfigProperty("option_windows_installer_header",m_option_windows_installer_header); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_installer_header) == false) { SetConfigProperty("option_windows_installer_header", value, ref m_option_windows_installer_header); Throw_OnChange("option_windows_installer_header"); } } }
        private string m_option_windows_installer_header = "${base_options_dir}\\windows\\installer\\header.bmp";

        /// <summary>
        /// The license and installer script paths are not touched by Finalise or
        /// FixDeprecatedValues, so an empty or missing path stays as stored.
        /// </summary>
        [DataMember]
        public string option_windows_license { get { return (string)GetConfigProperty("option_windows_license",m_option_windows_license); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_license) == false) { SetConfigProperty("option_windows_license", value, ref m_option_windows_license); Throw_OnChange("option_windows_license"); } } }
        private string m_option_windows_license = "${base_options_dir}\\windows\\installer\\license.txt";

        [DataMember]
        public string option_windows_nsis_file { get { return (string)GetConfigProperty("option_windows_nsis_file",m_option_windows_nsis_file); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_nsis_file) == false) { SetConfigProperty("option_windows_nsis_file", value, ref m_option_windows_nsis_file); Throw_OnChange("option_windows_nsis_file"); } } }
        private string m_option_windows_nsis_file = "${base_options_dir}\\windows\\installer\\nsis_script.nsi";

        /// <summary>
        /// The last three bools are handled like the rest. Enabling and the alternative launcher
        /// are separate flags, and nothing here ties one to the other.
        /// </summary>
        [DataMember]
        public bool option_windows_enable_steam { get { return (bool)GetConfigProperty("option_windows_enable_steam", m_option_windows_enable_steam); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_enable_steam) == false) { SetConfigProperty("option_windows_enable_steam", value, ref m_option_windows_enable_steam); Throw_OnChange("option_windows_enable_steam"); } } }
        private bool m_option_windows_enable_steam;

        [DataMember]
        public bool option_windows_steam_use_alternative_launcher { get { return (bool)GetConfigProperty("option_windows_steam_use_alternative_launcher", m_option_windows_steam_use_alternative_launcher); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_steam_use_alternative_launcher) == false) { SetConfigProperty("option_windows_steam_use_alternative_launcher", value, ref m_option_windows_steam_use_alternative_launcher); Throw_OnChange("option_windows_steam_use_alternative_launcher"); } } }
        /// <summary>
        /// Defaults to true, unlike the enable flag above, which defaults to false.
        /// </summary>
        private bool m_option_windows_steam_use_alternative_launcher = true;

        [DataMember]
        public bool option_windows_disable_sandbox { get { return (bool)GetConfigProperty("option_windows_disable_sandbox", m_option_windows_disable_sandbox); } set { if (m_locked == false && m_deleted == false && ComparePropertyValue(value, option_windows_disable_sandbox) == false) { SetConfigProperty("option_windows_disable_sandbox", value, ref m_option_windows_disable_sandbox); Throw_OnChange("option_windows_disable_sandbox"); } } }
        /// <summary>
        /// A new option needs a backing field like these plus matching lines in Copy and
        /// OverwriteWithModel, because both copy fields one by one rather than by reflection.
        /// </summary>
        private bool m_option_windows_disable_sandbox;


        /// <summary>
        /// Sets this type's model name and stamps LatestMVCVersion after the base constructor has
        /// run.
        /// </summary>
        public GMWindowsOptions_Model() : base()
        {
            m_modelName = "GMWindowsOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Passes the id and owning ModelManager to the base constructor, then sets the same name
        /// and version as the parameterless constructor.
        /// </summary>
        public GMWindowsOptions_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMWindowsOptions";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Clone constructor: the source model goes to the base constructor together with the new
        /// id and manager, and only the model name is set in this body.
        /// </summary>
        public GMWindowsOptions_Model(Guid _id, ModelManager _pModelManager, GMWindowsOptions_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMWindowsOptions";
        }
            
        /// <summary>
        /// Copies the base state first, then each Windows option field from _copyModel that
        /// differs. Fields are read and written directly, which bypasses the setters' lock and
        /// deleted checks and any value GetConfigProperty would return. With _sendEvents true, one
        /// Throw_OnChange fires for each field that changed; unchanged fields raise nothing.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel,_sendEvents);
            // The as cast yields null when _copyModel is another model type; then only the base
            // part is copied and no Windows option changes.
            GMWindowsOptions_Model copyModel = _copyModel as GMWindowsOptions_Model;
            if (copyModel != null)
            {
                // String fields compare with != by value. For example, equal display names are
                // skipped; a differing source name is assigned, and the event fires only when
                // _sendEvents is true.
                if (m_option_windows_display_name != copyModel.m_option_windows_display_name) { m_option_windows_display_name = copyModel.m_option_windows_display_name; if (_sendEvents) { Throw_OnChange("option_windows_display_name"); } }
                if (m_option_windows_executable_name != copyModel.m_option_windows_executable_name) { m_option_windows_executable_name = copyModel.m_option_windows_executable_name; if (_sendEvents) { Throw_OnChange("option_windows_executable_name"); } }
                if (m_option_windows_version != copyModel.m_option_windows_version) { m_option_windows_version = copyModel.m_option_windows_version; if (_sendEvents) { Throw_OnChange("option_windows_version"); } }
                if (m_option_windows_company_info != copyModel.m_option_windows_company_info) { m_option_windows_company_info = copyModel.m_option_windows_company_info; if (_sendEvents) { Throw_OnChange("option_windows_company_info"); } }
                if (m_option_windows_product_info != copyModel.m_option_windows_product_info) { m_option_windows_product_info = copyModel.m_option_windows_product_info; if (_sendEvents) { Throw_OnChange("option_windows_product_info"); } }
                if (m_option_windows_copyright_info != copyModel.m_option_windows_copyright_info) { m_option_windows_copyright_info = copyModel.m_option_windows_copyright_info; if (_sendEvents) { Throw_OnChange("option_windows_copyright_info"); } }
                if (m_option_windows_description_info != copyModel.m_option_windows_description_info) { m_option_windows_description_info = copyModel.m_option_windows_description_info; if (_sendEvents) { Throw_OnChange("option_windows_description_info"); } }
                if (m_option_windows_display_cursor != copyModel.m_option_windows_display_cursor) { m_option_windows_display_cursor = copyModel.m_option_windows_display_cursor; if (_sendEvents) { Throw_OnChange("option_windows_display_cursor"); } }
                if (m_option_windows_icon != copyModel.m_option_windows_icon) { m_option_windows_icon = copyModel.m_option_windows_icon; if (_sendEvents) { Throw_OnChange("option_windows_icon"); } }
                if (m_option_windows_save_location != copyModel.m_option_windows_save_location) { m_option_windows_save_location = copyModel.m_option_windows_save_location; if (_sendEvents) { Throw_OnChange("option_windows_save_location"); } }
                if (m_option_windows_splash_screen != copyModel.m_option_windows_splash_screen) { m_option_windows_splash_screen = copyModel.m_option_windows_splash_screen; if (_sendEvents) { Throw_OnChange("option_windows_splash_screen"); } }
                if (m_option_windows_use_splash != copyModel.m_option_windows_use_splash) { m_option_windows_use_splash = copyModel.m_option_windows_use_splash; if (_sendEvents) { Throw_OnChange("option_windows_use_splash"); } }
                if (m_option_windows_start_fullscreen != copyModel.m_option_windows_start_fullscreen) { m_option_windows_start_fullscreen = copyModel.m_option_windows_start_fullscreen; if (_sendEvents) { Throw_OnChange("option_windows_start_fullscreen"); } }
                if (m_option_windows_allow_fullscreen_switching != copyModel.m_option_windows_allow_fullscreen_switching) { m_option_windows_allow_fullscreen_switching = copyModel.m_option_windows_allow_fullscreen_switching; if (_sendEvents) { Throw_OnChange("option_windows_allow_fullscreen_switching"); } }
                if (m_option_windows_interpolate_pixels != copyModel.m_option_windows_interpolate_pixels) { m_option_windows_interpolate_pixels = copyModel.m_option_windows_interpolate_pixels; if (_sendEvents) { Throw_OnChange("option_windows_interpolate_pixels"); } }
                if (m_option_windows_vsync != copyModel.m_option_windows_vsync) { m_option_windows_vsync = copyModel.m_option_windows_vsync; if (_sendEvents) { Throw_OnChange("option_windows_vsync"); } }
                if (m_option_windows_resize_window != copyModel.m_option_windows_resize_window) { m_option_windows_resize_window = copyModel.m_option_windows_resize_window; if (_sendEvents) { Throw_OnChange("option_windows_resize_window"); } }
                if (m_option_windows_borderless != copyModel.m_option_windows_borderless) { m_option_windows_borderless = copyModel.m_option_windows_borderless; if (_sendEvents) { Throw_OnChange("option_windows_borderless"); } }
                if (m_option_windows_scale != copyModel.m_option_windows_scale) { m_option_windows_scale = copyModel.m_option_windows_scale; if (_sendEvents) { Throw_OnChange("option_windows_scale"); } }
                if (m_option_windows_copy_exe_to_dest != copyModel.m_option_windows_copy_exe_to_dest) { m_option_windows_copy_exe_to_dest = copyModel.m_option_windows_copy_exe_to_dest; if (_sendEvents) { Throw_OnChange("option_windows_copy_exe_to_dest"); } }
                // Ints and bools also compare by value: a source sleep margin of 10 against a
                // local 10 is skipped, while 20 against 10 is copied and reported.
                if (m_option_windows_sleep_margin != copyModel.m_option_windows_sleep_margin) { m_option_windows_sleep_margin = copyModel.m_option_windows_sleep_margin; if (_sendEvents) { Throw_OnChange("option_windows_sleep_margin"); } }
                if (m_option_windows_texture_page != copyModel.m_option_windows_texture_page) { m_option_windows_texture_page = copyModel.m_option_windows_texture_page; if (_sendEvents) { Throw_OnChange("option_windows_texture_page"); } }
                if (m_option_windows_installer_finished != copyModel.m_option_windows_installer_finished) { m_option_windows_installer_finished = copyModel.m_option_windows_installer_finished; if (_sendEvents) { Throw_OnChange("option_windows_installer_finished"); } }
                if (m_option_windows_installer_header != copyModel.m_option_windows_installer_header) { m_option_windows_installer_header = copyModel.m_option_windows_installer_header; if (_sendEvents) { Throw_OnChange("option_windows_installer_header"); } }
                if (m_option_windows_license != copyModel.m_option_windows_license) { m_option_windows_license = copyModel.m_option_windows_license; if (_sendEvents) { Throw_OnChange("option_windows_license"); } }
                if (m_option_windows_nsis_file != copyModel.m_option_windows_nsis_file) { m_option_windows_nsis_file = copyModel.m_option_windows_nsis_file; if (_sendEvents) { Throw_OnChange("option_windows_nsis_file"); } }
                if (m_option_windows_enable_steam != copyModel.m_option_windows_enable_steam) { m_option_windows_enable_steam = copyModel.m_option_windows_enable_steam; if (_sendEvents) { Throw_OnChange("option_windows_enable_steam"); } }
                if (m_option_windows_steam_use_alternative_launcher != copyModel.m_option_windows_steam_use_alternative_launcher) { m_option_windows_steam_use_alternative_launcher = copyModel.m_option_windows_steam_use_alternative_launcher; if (_sendEvents) { Throw_OnChange("option_windows_steam_use_alternative_launcher"); } }
                // The fields are handled in declaration order, which is also the order in which
                // change events are raised.
                if (m_option_windows_disable_sandbox != copyModel.m_option_windows_disable_sandbox) { m_option_windows_disable_sandbox = copyModel.m_option_windows_disable_sandbox; if (_sendEvents) { Throw_OnChange("option_windows_disable_sandbox"); } }
            }
        }

        /// <summary>
        /// Does the same field-by-field overwrite as Copy. Instead of raising events, it appends a
        /// ModelPropertyChange naming each changed option to _changeList, after the base call,
        /// which also receives the list.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel,_changeList);
            // Null for another model type, in which case nothing happens beyond the base call.
            GMWindowsOptions_Model copyModel = _copyModel as GMWindowsOptions_Model;
            if (copyModel != null)
            {
                // _changeList must be non-null whenever a field differs, because Add is called on
                // it; when nothing differs, it is never touched here.
                if (m_option_windows_display_name != copyModel.m_option_windows_display_name) { m_option_windows_display_name = copyModel.m_option_windows_display_name; _changeList.Add(new ModelPropertyChange(this,"option_windows_display_name"));  }
                if (m_option_windows_executable_name != copyModel.m_option_windows_executable_name) { m_option_windows_executable_name = copyModel.m_option_windows_executable_name; _changeList.Add(new ModelPropertyChange(this,"option_windows_executable_name"));  }
                if (m_option_windows_version != copyModel.m_option_windows_version) { m_option_windows_version = copyModel.m_option_windows_version; _changeList.Add(new ModelPropertyChange(this,"option_windows_version"));  }
                if (m_option_windows_company_info != copyModel.m_option_windows_company_info) { m_option_windows_company_info = copyModel.m_option_windows_company_info; _changeList.Add(new ModelPropertyChange(this,"option_windows_company_info"));  }
                if (m_option_windows_product_info != copyModel.m_option_windows_product_info) { m_option_windows_product_info = copyModel.m_option_windows_product_info; _changeList.Add(new ModelPropertyChange(this,"option_windows_product_info"));  }
                if (m_option_windows_copyright_info != copyModel.m_option_windows_copyright_info) { m_option_windows_copyright_info = copyModel.m_option_windows_copyright_info; _changeList.Add(new ModelPropertyChange(this,"option_windows_copyright_info"));  }
                if (m_option_windows_description_info != copyModel.m_option_windows_description_info) { m_option_windows_description_info = copyModel.m_option_windows_description_info; _changeList.Add(new ModelPropertyChange(this,"option_windows_description_info"));  }
                if (m_option_windows_display_cursor != copyModel.m_option_windows_display_cursor) { m_option_windows_display_cursor = copyModel.m_option_windows_display_cursor; _changeList.Add(new ModelPropertyChange(this,"option_windows_display_cursor"));  }
                if (m_option_windows_icon != copyModel.m_option_windows_icon) { m_option_windows_icon = copyModel.m_option_windows_icon; _changeList.Add(new ModelPropertyChange(this,"option_windows_icon"));  }
                if (m_option_windows_save_location != copyModel.m_option_windows_save_location) { m_option_windows_save_location = copyModel.m_option_windows_save_location; _changeList.Add(new ModelPropertyChange(this,"option_windows_save_location"));  }
                if (m_option_windows_splash_screen != copyModel.m_option_windows_splash_screen) { m_option_windows_splash_screen = copyModel.m_option_windows_splash_screen; _changeList.Add(new ModelPropertyChange(this,"option_windows_splash_screen"));  }
                if (m_option_windows_use_splash != copyModel.m_option_windows_use_splash) { m_option_windows_use_splash = copyModel.m_option_windows_use_splash; _changeList.Add(new ModelPropertyChange(this,"option_windows_use_splash"));  }
                if (m_option_windows_start_fullscreen != copyModel.m_option_windows_start_fullscreen) { m_option_windows_start_fullscreen = copyModel.m_option_windows_start_fullscreen; _changeList.Add(new ModelPropertyChange(this,"option_windows_start_fullscreen"));  }
                if (m_option_windows_allow_fullscreen_switching != copyModel.m_option_windows_allow_fullscreen_switching) { m_option_windows_allow_fullscreen_switching = copyModel.m_option_windows_allow_fullscreen_switching; _changeList.Add(new ModelPropertyChange(this,"option_windows_allow_fullscreen_switching"));  }
                if (m_option_windows_interpolate_pixels != copyModel.m_option_windows_interpolate_pixels) { m_option_windows_interpolate_pixels = copyModel.m_option_windows_interpolate_pixels; _changeList.Add(new ModelPropertyChange(this,"option_windows_interpolate_pixels"));  }
                if (m_option_windows_vsync != copyModel.m_option_windows_vsync) { m_option_windows_vsync = copyModel.m_option_windows_vsync; _changeList.Add(new ModelPropertyChange(this,"option_windows_vsync"));  }
                if (m_option_windows_resize_window != copyModel.m_option_windows_resize_window) { m_option_windows_resize_window = copyModel.m_option_windows_resize_window; _changeList.Add(new ModelPropertyChange(this,"option_windows_resize_window"));  }
                if (m_option_windows_borderless != copyModel.m_option_windows_borderless) { m_option_windows_borderless = copyModel.m_option_windows_borderless; _changeList.Add(new ModelPropertyChange(this,"option_windows_borderless"));  }
                if (m_option_windows_scale != copyModel.m_option_windows_scale) { m_option_windows_scale = copyModel.m_option_windows_scale; _changeList.Add(new ModelPropertyChange(this,"option_windows_scale"));  }
                if (m_option_windows_copy_exe_to_dest != copyModel.m_option_windows_copy_exe_to_dest) { m_option_windows_copy_exe_to_dest = copyModel.m_option_windows_copy_exe_to_dest; _changeList.Add(new ModelPropertyChange(this,"option_windows_copy_exe_to_dest"));  }
                if (m_option_windows_sleep_margin != copyModel.m_option_windows_sleep_margin) { m_option_windows_sleep_margin = copyModel.m_option_windows_sleep_margin; _changeList.Add(new ModelPropertyChange(this,"option_windows_sleep_margin"));  }
                if (m_option_windows_texture_page != copyModel.m_option_windows_texture_page) { m_option_windows_texture_page = copyModel.m_option_windows_texture_page; _changeList.Add(new ModelPropertyChange(this,"option_windows_texture_page"));  }
                if (m_option_windows_installer_finished != copyModel.m_option_windows_installer_finished) { m_option_windows_installer_finished = copyModel.m_option_windows_installer_finished; _changeList.Add(new ModelPropertyChange(this,"option_windows_installer_finished"));  }
                if (m_option_windows_installer_header != copyModel.m_option_windows_installer_header) { m_option_windows_installer_header = copyModel.m_option_windows_installer_header; _changeList.Add(new ModelPropertyChange(this,"option_windows_installer_header"));  }
                if (m_option_windows_license != copyModel.m_option_windows_license) { m_option_windows_license = copyModel.m_option_windows_license; _changeList.Add(new ModelPropertyChange(this,"option_windows_license"));  }
                if (m_option_windows_nsis_file != copyModel.m_option_windows_nsis_file) { m_option_windows_nsis_file = copyModel.m_option_windows_nsis_file; _changeList.Add(new ModelPropertyChange(this,"option_windows_nsis_file"));  }
                if (m_option_windows_enable_steam != copyModel.m_option_windows_enable_steam) { m_option_windows_enable_steam = copyModel.m_option_windows_enable_steam; _changeList.Add(new ModelPropertyChange(this,"option_windows_enable_steam"));  }
                if (m_option_windows_steam_use_alternative_launcher != copyModel.m_option_windows_steam_use_alternative_launcher) { m_option_windows_steam_use_alternative_launcher = copyModel.m_option_windows_steam_use_alternative_launcher; _changeList.Add(new ModelPropertyChange(this,"option_windows_steam_use_alternative_launcher"));  }
                // Each entry records this model and the option name. The caller sees one entry per
                // changed field in declaration order, and none for fields that already matched.
                if (m_option_windows_disable_sandbox != copyModel.m_option_windows_disable_sandbox) { m_option_windows_disable_sandbox = copyModel.m_option_windows_disable_sandbox; _changeList.Add(new ModelPropertyChange(this,"option_windows_disable_sandbox"));  }
            }
        }

        /// <summary>
        /// This class adds no sub-models; the list is exactly what the base returns.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }
            
        /// <summary>
        /// Reached from the controller getter on first access. CreateAccess is given the controller
        /// type, and its result is stored in m_controller, which the getter then casts.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMWindowsOptions_Controller));
        }

        /// <summary>
        /// Reached from the view getter on first access; the result of CreateAccess is stored in
        /// m_view, which the getter then casts.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMWindowsOptions_View));
        }

        // DELETION, DESTROYING, DISPOSING

        internal override void DeleteMVCObjectReferences()
        {
            // Only forwards to the base; this class adds no deletion steps of its own.
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            // Only forwards to the base destroy step.
            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            // Only forwards to the base dispose step.
            base.DisposeMVCObjectReferences();
        }

        // PUSHING/POPPING/CLEARING/RESET ON CONFIG COLLECTIONS

        internal override void PushConfig_Collections(string _configName)
        {
            // This class declares no config collections, so pushing a config does only the base
            // work.
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            // Only the base pop runs; there is nothing specific to this class to restore.
            base.PopConfig_Collections();
        }

        /// <summary>
        /// The body is empty, so calls routed here for this model do nothing.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
        }

        /// <summary>
        /// The body is empty, so this model adds nothing to _configDeltas.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }

        // FIXING VALUES

        public override void Finalise()
        {
            // This is only a null check, so an empty executable name is kept. The four paths below
            // are reset when null, empty or whitespace: for example, an icon of "   " becomes the
            // default path, while an executable name of "" stays unchanged.
            if (option_windows_executable_name == null) { option_windows_executable_name = "${projectName}.exe"; }
            // These assignments go through the setters, so they do nothing while m_locked or
            // m_deleted is set, and each accepted reset raises a change event.
            if (String.IsNullOrWhiteSpace(option_windows_icon)) { option_windows_icon = "${base_options_dir}\\windows\\icons\\icon.ico"; }
            if (String.IsNullOrWhiteSpace(option_windows_splash_screen)) { option_windows_splash_screen = "${base_options_dir}\\windows\\splash\\splash.png"; }
            if (String.IsNullOrWhiteSpace(option_windows_installer_finished)) { option_windows_installer_finished = "${base_options_dir}\\windows\\installer\\finished.bmp"; }
            if (String.IsNullOrWhiteSpace(option_windows_installer_header)) { option_windows_installer_header = "${base_options_dir}\\windows\\installer\\header.bmp"; }

            // The base Finalise runs only after these defaults are in place.
            base.Finalise();
        }

        /// <summary>
        /// Checks the four image paths one at a time, blocking on each wait(). It resets only the
        /// paths for which FileExists reports FileNotFound; any other result leaves the path as it
        /// is.
        /// </summary>
        public override void FixDeprecatedValues()
        {
            //  image files missing - revert to defaults
            if (SolbeTec.FileAPI.FileSystem.FileExists(option_windows_icon, null, null).wait() == FileError.FileNotFound) { option_windows_icon = "${base_options_dir}\\windows\\icons\\icon.ico"; }
            // The stored path string is passed as is, and this class does not expand any ${...}
            // placeholder before the check.
            if (SolbeTec.FileAPI.FileSystem.FileExists(option_windows_splash_screen, null, null).wait() == FileError.FileNotFound) { option_windows_splash_screen = "${base_options_dir}\\windows\\splash\\splash.png"; }
            if (SolbeTec.FileAPI.FileSystem.FileExists(option_windows_installer_finished, null, null).wait() == FileError.FileNotFound) { option_windows_installer_finished = "${base_options_dir}\\windows\\installer\\finished.bmp"; }
            // The license and installer script paths are not checked here.
            if (SolbeTec.FileAPI.FileSystem.FileExists(option_windows_installer_header, null, null).wait() == FileError.FileNotFound) { option_windows_installer_header = "${base_options_dir}\\windows\\installer\\header.bmp"; }

            // The base repair runs last, after any resets here have gone through the setters and
            // raised their change events.
            base.FixDeprecatedValues();
        }
        
        /// <summary>
        /// Hides the base Clone with new, so it runs only when called through a
        /// GMWindowsOptions_Model reference; through a base-typed reference, the base Clone is
        /// used.
        /// </summary>
        public new GMWindowsOptions_Model Clone()
        {
            // The explicit cast throws InvalidCastException if base.Clone returns an object of
            // another type.
            return (GMWindowsOptions_Model)base.Clone();
        }
    }
}
