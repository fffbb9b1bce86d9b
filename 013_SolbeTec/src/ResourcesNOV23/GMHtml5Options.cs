/*
 * Holds a project's HTML5 export settings as serializable properties, each backed by a private
 * field that starts with a default value. Every getter passes its field and its own name, as a
 * string key, to GetConfigValue, or to GetConfigOptionPath for the two file-path options. Every
 * setter passes the new value, a reference to the field and the same key to
 * SetConfigValueAndThrowChange or SetConfigOptionPath. GetAllFilePaths reports the options file
 * path plus the icon and splash image when those files exist, and the constructor sets the name to
 * HTML5.
 */
namespace SolbeTec.ResourcesNOV23 {
    /// <summary>
    /// Only members marked DataMember are serialized under a DataContract, so the public properties
    /// are written out and the private m_ fields are not.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GMHtml5Options : GMOptionsBase {

        /// <summary>
        /// These initializers are the starting values that each getter hands to GetConfigValue
        /// together with the option's key.
        /// </summary>
        private string m_option_html5_browser_title = "Created with GameMaker";
        private string m_option_html5_version = "1.0.0.0";
        private string m_option_html5_foldername = "html5game";
        private string m_option_html5_outputname = "index.html";
        /// <summary>
        /// The ${base_options_dir} token is stored as literal text with backslash separators.
        /// GetAllFilePaths swaps it for ${options_dir} before it checks whether the file exists.
        /// </summary>
        private string m_option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
        /// <summary>
        /// No initializer, so this starts as false. The same holds for centregame, use_facebook,
        /// flurry_enable and google_analytics_enable.
        /// </summary>
        private bool m_option_html5_usesplash;
        private bool m_option_html5_outputdebugtoconsole = true;
        private bool m_option_html5_display_cursor = true;
        private bool m_option_html5_localrunalert = true;
        /// <summary>
        /// The empty strings here and on the following fields are defaults for text options with no
        /// preset value.
        /// </summary>
        private string m_option_html5_index = "";
        private string m_option_html5_loadingbar = "";
        private string m_option_html5_jsprepend = "";
        private string m_option_html5_icon = "${base_options_dir}\\html5\\fav.ico";
        private bool m_option_html5_allow_fullscreen = true;
        private bool m_option_html5_interpolate_pixels = true;
        private bool m_option_html5_centregame;
        private bool m_option_html5_usebuiltinparticles = true;
        private bool m_option_html5_usebuiltinfont = true;
        /// <summary>
        /// An int option whose default is 2. Its other accepted values are not checked anywhere in
        /// this class.
        /// </summary>
        private int m_option_html5_webgl = 2;
        /// <summary>
        /// Starts at 0 because it has no initializer.
        /// </summary>
        private int m_option_html5_scale;
        /// <summary>
        /// The texture page size is kept as a width-x-height string rather than as two numbers.
        /// </summary>
        private string m_option_html5_texture_page = "2048x2048";
        private bool m_option_html5_use_facebook;
        private string m_option_html5_facebook_id = "";
        private string m_option_html5_facebook_app_display_name = "";
        private bool m_option_html5_flurry_enable;
        private string m_option_html5_flurry_id = "";
        private bool m_option_html5_google_analytics_enable;
        private string m_option_html5_google_tracking_id = "";

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_browser_title {
            // The key string must match the property name exactly. A typo would make reads and
            // writes use a different key from the one the serialized name suggests. Every setter
            // in this class passes false as the third argument to SetConfigValueAndThrowChange.
            get { return GetConfigValue<string>(m_option_html5_browser_title, "option_html5_browser_title"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_browser_title, false, "option_html5_browser_title"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_version {
            get { return GetConfigValue<string>(m_option_html5_version, "option_html5_version"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_version, false, "option_html5_version"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_foldername {
            get { return GetConfigValue<string>(m_option_html5_foldername, "option_html5_foldername"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_foldername, false, "option_html5_foldername"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_outputname {
            get { return GetConfigValue<string>(m_option_html5_outputname, "option_html5_outputname"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_outputname, false, "option_html5_outputname"); }
        }

        /// <summary>
        /// Only the splash image and use-splash options carry an Inspectable attribute, and both
        /// are placed in the splash category.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        [global::SolbeTec.Inspector23.Inspectable(Category="Inspector_Category_Splash")]
        public string option_html5_splash_png {
            // Unlike the plain options, the two file paths (this one and the icon) go through
            // GetConfigOptionPath and SetConfigOptionPath. Those calls take no boolean flag.
            get { return GetConfigOptionPath(m_option_html5_splash_png, "option_html5_splash_png"); }
            set { SetConfigOptionPath (value, ref m_option_html5_splash_png, "option_html5_splash_png"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        [global::SolbeTec.Inspector23.Inspectable(Category="Inspector_Category_Splash")]
        public bool option_html5_usesplash {
            get { return GetConfigValue<bool>(m_option_html5_usesplash, "option_html5_usesplash"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_usesplash, false, "option_html5_usesplash"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_outputdebugtoconsole {
            get { return GetConfigValue<bool>(m_option_html5_outputdebugtoconsole, "option_html5_outputdebugtoconsole"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_outputdebugtoconsole, false, "option_html5_outputdebugtoconsole"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_display_cursor {
            get { return GetConfigValue<bool>(m_option_html5_display_cursor, "option_html5_display_cursor"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_display_cursor, false, "option_html5_display_cursor"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_localrunalert {
            get { return GetConfigValue<bool>(m_option_html5_localrunalert, "option_html5_localrunalert"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_localrunalert, false, "option_html5_localrunalert"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_index {
            get { return GetConfigValue<string>(m_option_html5_index, "option_html5_index"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_index, false, "option_html5_index"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_loadingbar {
            get { return GetConfigValue<string>(m_option_html5_loadingbar, "option_html5_loadingbar"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_loadingbar, false, "option_html5_loadingbar"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_jsprepend {
            get { return GetConfigValue<string>(m_option_html5_jsprepend, "option_html5_jsprepend"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_jsprepend, false, "option_html5_jsprepend"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_icon {
            // GetAllFilePaths reads this getter, so it works with whatever value
            // GetConfigOptionPath returns, not with the raw field.
            get { return GetConfigOptionPath(m_option_html5_icon, "option_html5_icon"); }
            set { SetConfigOptionPath (value, ref m_option_html5_icon, "option_html5_icon"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_allow_fullscreen {
            get { return GetConfigValue<bool>(m_option_html5_allow_fullscreen, "option_html5_allow_fullscreen"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_allow_fullscreen, false, "option_html5_allow_fullscreen"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_interpolate_pixels {
            get { return GetConfigValue<bool>(m_option_html5_interpolate_pixels, "option_html5_interpolate_pixels"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_interpolate_pixels, false, "option_html5_interpolate_pixels"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_centregame {
            get { return GetConfigValue<bool>(m_option_html5_centregame, "option_html5_centregame"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_centregame, false, "option_html5_centregame"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_usebuiltinparticles {
            get { return GetConfigValue<bool>(m_option_html5_usebuiltinparticles, "option_html5_usebuiltinparticles"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_usebuiltinparticles, false, "option_html5_usebuiltinparticles"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_usebuiltinfont {
            get { return GetConfigValue<bool>(m_option_html5_usebuiltinfont, "option_html5_usebuiltinfont"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_usebuiltinfont, false, "option_html5_usebuiltinfont"); }
        }

        /// <summary>
        /// Stored and exchanged as a plain int; any value fits, with no range check here.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        public int option_html5_webgl {
            get { return GetConfigValue<int>(m_option_html5_webgl, "option_html5_webgl"); }
            set { SetConfigValueAndThrowChange<int> (value, ref m_option_html5_webgl, false, "option_html5_webgl"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public int option_html5_scale {
            get { return GetConfigValue<int>(m_option_html5_scale, "option_html5_scale"); }
            set { SetConfigValueAndThrowChange<int> (value, ref m_option_html5_scale, false, "option_html5_scale"); }
        }

        /// <summary>
        /// Read and written as an opaque string, so a malformed size is not rejected at this point.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_texture_page {
            get { return GetConfigValue<string>(m_option_html5_texture_page, "option_html5_texture_page"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_texture_page, false, "option_html5_texture_page"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_use_facebook {
            get { return GetConfigValue<bool>(m_option_html5_use_facebook, "option_html5_use_facebook"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_use_facebook, false, "option_html5_use_facebook"); }
        }

        /// <summary>
        /// The Facebook, Flurry and Google fields are stored apart from their enable flags. Setting
        /// an ID does not turn the matching flag on.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_facebook_id {
            get { return GetConfigValue<string>(m_option_html5_facebook_id, "option_html5_facebook_id"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_facebook_id, false, "option_html5_facebook_id"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_facebook_app_display_name {
            get { return GetConfigValue<string>(m_option_html5_facebook_app_display_name, "option_html5_facebook_app_display_name"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_facebook_app_display_name, false, "option_html5_facebook_app_display_name"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_flurry_enable {
            get { return GetConfigValue<bool>(m_option_html5_flurry_enable, "option_html5_flurry_enable"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_flurry_enable, false, "option_html5_flurry_enable"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_flurry_id {
            get { return GetConfigValue<string>(m_option_html5_flurry_id, "option_html5_flurry_id"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_flurry_id, false, "option_html5_flurry_id"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public bool option_html5_google_analytics_enable {
            get { return GetConfigValue<bool>(m_option_html5_google_analytics_enable, "option_html5_google_analytics_enable"); }
            set { SetConfigValueAndThrowChange<bool> (value, ref m_option_html5_google_analytics_enable, false, "option_html5_google_analytics_enable"); }
        }

        [global::System.Runtime.Serialization.DataMember]
        public string option_html5_google_tracking_id {
            get { return GetConfigValue<string>(m_option_html5_google_tracking_id, "option_html5_google_tracking_id"); }
            set { SetConfigValueAndThrowChange<string> (value, ref m_option_html5_google_tracking_id, false, "option_html5_google_tracking_id"); }
        }

        /// <summary>
        /// Builds the list of files this options object accounts for. The list always starts with
        /// the inherited path, followed by the icon and then the splash image, each added only if
        /// its file exists. A missing file is simply left out.
        /// </summary>
        public override global::System.Collections.Generic.List<string> GetAllFilePaths() {
            // Seeding the list with path keeps the options file itself first, even when neither
            // image exists.
            var paths = new global::System.Collections.Generic.List<string>() { path };

            // HTML5
			if (FileIO.CheckFileExists(option_html5_icon.Replace("${base_options_dir}", "${options_dir}"))) {
                // The existence check uses the token-swapped full path, but the entry added is
                // GetDirectory(null) joined with the bare file name. For the default icon, the
                // check looks at ${options_dir}\html5\fav.ico, and if that file exists the added
                // entry is that directory plus fav.ico.
                paths.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_icon)));
            }
			// Same two steps as for the icon: swap the token for the existence check, then add the
			// directory joined with the file name.
			if (FileIO.CheckFileExists(option_html5_splash_png.Replace("${base_options_dir}", "${options_dir}"))) {
                // Keeps only the file name, so any subfolder in the stored path, such as html5,
                // does not appear in the added entry.
                paths.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_splash_png)));
            }

            // Holds between one and three entries, depending on which image files are present.
            return paths;
        }

        public GMHtml5Options() {
            // Sets the inherited mName field, so this options set is identified as HTML5.
            mName = "HTML5";
        }

    }
}
