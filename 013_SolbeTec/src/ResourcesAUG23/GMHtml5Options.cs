/*
 * Holds the HTML5 export options as serializable properties. Each property is backed by a private
 * field that carries its default value. Plain values are read through GetConfigValue and written
 * through SetConfigValueAndThrowChange. The two file-path options, splash image and icon, go
 * through GetConfigOptionPath and SetConfigOptionPath instead. GetAllFilePaths builds the file
 * list for these options from the base path plus whichever of those two files is found.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.Json;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized. The m_ backing fields
    /// carry no such mark, so reads and writes during serialization pass through the property
    /// accessors and their helpers.
    /// </summary>
    [DataContract]
    public class GMHtml5Options : GMOptionsBase
    {
        // ReSharper disable InconsistentNaming

        private string m_option_html5_browser_title = "Created with GameMaker";
        [DataMember]
        public string option_html5_browser_title
        {
            // The getter hands the backing field to the base helper and returns the helper's
            // result, not the field itself. The setter passes the field by ref so the helper can
            // write the new value.
            get => GetConfigValue(m_option_html5_browser_title);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_browser_title);
        }

        private string m_option_html5_version = "1.0.0.0";
        [DataMember]
        public string option_html5_version
        {
            get => GetConfigValue(m_option_html5_version);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_version);
        }

        private string m_option_html5_foldername = "html5game";
        [DataMember]
        public string option_html5_foldername
        {
            get => GetConfigValue(m_option_html5_foldername);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_foldername);
        }

        private string m_option_html5_outputname = "index.html";
        [DataMember]
        public string option_html5_outputname
        {
            get => GetConfigValue(m_option_html5_outputname);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputname);
        }


        /// <summary>
        /// The default path begins with the ${base_options_dir} placeholder. GetAllFilePaths swaps
        /// that placeholder for ${options_dir} before it checks whether the file exists.
        /// </summary>
        private string m_option_html5_splash_png = "${base_options_dir}\\html5\\splash.png";
        [DataMember]
        [Inspectable(Category = "Inspector_Category_Splash")]
        public string option_html5_splash_png
        {
            // Path options use the path-specific helpers, unlike the plain GetConfigValue used by
            // the other properties.
            get => GetConfigOptionPath(m_option_html5_splash_png);
            set => SetConfigOptionPath(value, ref m_option_html5_splash_png);
        }

        /// <summary>
        /// There is no initializer, so this starts as false while the splash path above already has
        /// a default.
        /// </summary>
        private bool m_option_html5_usesplash;

        [DataMember]
        [Inspectable(Category = "Inspector_Category_Splash")]
        public bool option_html5_usesplash
        {
            get => GetConfigValue(m_option_html5_usesplash);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_usesplash);
        }

        private bool m_option_html5_outputdebugtoconsole = true;
        [DataMember]
        public bool option_html5_outputdebugtoconsole
        {
            get => GetConfigValue(m_option_html5_outputdebugtoconsole);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_outputdebugtoconsole);
        }

        private bool m_option_html5_display_cursor = true;
        [DataMember]
        public bool option_html5_display_cursor
        {
            get => GetConfigValue(m_option_html5_display_cursor);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_display_cursor);
        }

        private bool m_option_html5_localrunalert = true;
        [DataMember]
        public bool option_html5_localrunalert
        {
            get => GetConfigValue(m_option_html5_localrunalert);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_localrunalert);
        }


        // Advanced
        private string m_option_html5_index = "";
        [DataMember]
        public string option_html5_index
        {
            get => GetConfigValue(m_option_html5_index);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_index);
        }

        private string m_option_html5_loadingbar = "";
        [DataMember]
        public string option_html5_loadingbar
        {
            get => GetConfigValue(m_option_html5_loadingbar);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_loadingbar);
        }

        private string m_option_html5_jsprepend = "";
        [DataMember]
        public string option_html5_jsprepend
        {
            get => GetConfigValue(m_option_html5_jsprepend);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_jsprepend);
        }

        /// <summary>
        /// The icon default uses the same ${base_options_dir} placeholder as the splash image. Both
        /// are handled the same way in GetAllFilePaths.
        /// </summary>
        private string m_option_html5_icon = "${base_options_dir}\\html5\\fav.ico";
        [DataMember]
        public string option_html5_icon
        {
            get => GetConfigOptionPath(m_option_html5_icon);
            set => SetConfigOptionPath(value, ref m_option_html5_icon);
        }


        private bool m_option_html5_allow_fullscreen = true;
        [DataMember]
        public bool option_html5_allow_fullscreen
        {
            get => GetConfigValue(m_option_html5_allow_fullscreen);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_allow_fullscreen);
        }

        private bool m_option_html5_interpolate_pixels = true;
        [DataMember]
        public bool option_html5_interpolate_pixels
        {
            get => GetConfigValue(m_option_html5_interpolate_pixels);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_interpolate_pixels);
        }

        /// <summary>
        /// There is no initializer, so centring starts as false, unlike the neighbouring flags that
        /// default to true.
        /// </summary>
        private bool m_option_html5_centregame;

        [DataMember]
        public bool option_html5_centregame
        {
            get => GetConfigValue(m_option_html5_centregame);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_centregame);
        }

        private bool m_option_html5_usebuiltinparticles = true;
        [DataMember]
        public bool option_html5_usebuiltinparticles
        {
            get => GetConfigValue(m_option_html5_usebuiltinparticles);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinparticles);
        }

        private bool m_option_html5_usebuiltinfont = true;
        [DataMember]
        public bool option_html5_usebuiltinfont
        {
            get => GetConfigValue(m_option_html5_usebuiltinfont);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_usebuiltinfont);
        }

        /// <summary>
        /// This integer option starts at 2. The property stores whatever int it is given and
        /// applies no range check of its own.
        /// </summary>
        private int m_option_html5_webgl = 2;
        [DataMember]
        public int option_html5_webgl
        {
            get => GetConfigValue(m_option_html5_webgl);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_webgl);
        }

        /// <summary>
        /// There is no initializer, so scale starts at 0.
        /// </summary>
        private int m_option_html5_scale;

        [DataMember]
        public int option_html5_scale
        {
            get => GetConfigValue(m_option_html5_scale);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_scale);
        }

        /// <summary>
        /// The texture page size is kept as width-by-height text. Nothing in this class parses it
        /// into numbers.
        /// </summary>
        private string m_option_html5_texture_page = "2048x2048";
        [DataMember]
        public string option_html5_texture_page
        {
            get => GetConfigValue(m_option_html5_texture_page);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_texture_page);
        }

        
        // Updated options model

        private bool m_option_html5_use_facebook;

        [DataMember]
        public bool option_html5_use_facebook
        {
            get => GetConfigValue(m_option_html5_use_facebook);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_use_facebook);
        }

        private string m_option_html5_facebook_id = "";

        [DataMember]
        public string option_html5_facebook_id
        {
            get => GetConfigValue(m_option_html5_facebook_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_id);
        }

        private string m_option_html5_facebook_app_display_name = "";

        [DataMember]
        public string option_html5_facebook_app_display_name
        {
            get => GetConfigValue(m_option_html5_facebook_app_display_name);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_facebook_app_display_name);
        }

        /// <summary>
        /// The Flurry flag defaults to false, like the Facebook and Google Analytics flags.
        /// </summary>
        private bool m_option_html5_flurry_enable;

        [DataMember]
        public bool option_html5_flurry_enable
        {
            get => GetConfigValue(m_option_html5_flurry_enable);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_enable);
        }

        private string m_option_html5_flurry_id = "";

        [DataMember]
        public string option_html5_flurry_id
        {
            get => GetConfigValue(m_option_html5_flurry_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_flurry_id);
        }

        private bool m_option_html5_google_analytics_enable;

        [DataMember]
        public bool option_html5_google_analytics_enable
        {
            get => GetConfigValue(m_option_html5_google_analytics_enable);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_analytics_enable);
        }

        private string m_option_html5_google_tracking_id = "";

        [DataMember]
        public string option_html5_google_tracking_id
        {
            get => GetConfigValue(m_option_html5_google_tracking_id);
            set => SetConfigValueAndThrowChange(value, ref m_option_html5_google_tracking_id);
        }


        /// <summary>
        /// Returns the option file's own path, followed by up to two extra files. For example, with
        /// the default icon value, if the getter's result still contains the placeholder, the
        /// existence check looks at ${options_dir}\html5\fav.ico. If that file exists, the list
        /// gains GetDirectory(null) combined with fav.ico. The file that is checked and the path
        /// that is added are built differently: only the file name of the option value is kept.
        /// </summary>
        public override List<string> GetAllFilePaths() {
            // The list always starts with path, so the result holds at least one entry even when
            // neither extra file exists.
            var outList = new List<string>() { path };
            if (FileIO.CheckFileExists(option_html5_icon.Replace("${base_options_dir}",  "${options_dir}")))
                outList.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_icon)));
            // The splash file is included whenever it is found, whatever option_html5_usesplash is
            // set to.
            if (FileIO.CheckFileExists(option_html5_splash_png.Replace("${base_options_dir}",  "${options_dir}")))
                outList.Add(FileIO.PathCombine(GetDirectory(null), FileIO.GetFileName(option_html5_splash_png)));

            // The entries come back in the order path, icon, splash, with at most three in total.
            return outList;
        }

        /// <summary>
        /// Field initializers have already run when this body executes, so only the display name is
        /// set here.
        /// </summary>
        public GMHtml5Options()
        {
            // mName identifies this options set as HTML5.
            mName = "HTML5";
        }
    }
}
