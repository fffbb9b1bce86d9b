/*
 * Holds one console target's per-project settings as serializable properties, each backed by a
 * private field with a default value. The getters and setters do no work of their own. Plain
 * values go through the base class's GetConfigValue and SetConfigValueAndThrowChange pair, and
 * most asset paths go through GetConfigOptionPath and SetConfigOptionPath, so any change tracking
 * lives in GMOptionsBase. The constructor only sets a display name. GetAllFilePaths reports the
 * settings file itself, then each referenced asset file that passes an existence check, mapped
 * into an sce_sys folder under this object's directory.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Only members marked DataMember take part in serialization, and the attribute sits on the
    /// properties rather than the fields, so loading and saving pass through the base-class helpers
    /// in each getter and setter.
    /// </summary>
    [DataContract]
    public class GMPS5Options : GMOptionsBase
    {
        // Private data members
        private string m_option_ps5_version = "1.0.0.0";
        private string m_option_ps5_package_id = "IV0002-NPXS29129_00-APP0990000000022";
        private string m_option_ps5_passcode = "<PS5_PASSCODE_PLACEHOLDER>";
        /// <summary>
        /// These eight options start as empty strings, so a new project has no value for them until
        /// one is set.
        /// </summary>
        private string m_option_ps5_nptitleid = "";
        private string m_option_ps5_nptitlesecret = "";
        private string m_option_ps5_sharedbinarysubconfigs = "";
        private string m_option_ps5_paramsfo = "";
        private string m_option_ps5_nptitledat = "";
        private string m_option_ps5_trophyedit = "";
        private string m_option_ps5_shareparam = "";
        private string m_option_ps5_pronunciation = "";
        /// <summary>
        /// The image defaults point under ${base_options_dir}. GetAllFilePaths swaps that token for
        /// ${options_dir} before it tests whether the file exists.
        /// </summary>
        private string m_option_ps5_splash_screen = @"${base_options_dir}\ps5\sce_sys\pic1.png";
        private string m_option_ps5_foreground_screen = @"${base_options_dir}\ps5\sce_sys\pic2.png";
        private string m_option_ps5_save_data_icon = @"${base_options_dir}\ps5\sce_sys\save_data.png";
        private string m_option_ps5_trophy_screen = @"${base_options_dir}\ps5\sce_sys\pic0.png";
        private bool m_option_ps5_interpolate_pixels = true;
        private string m_option_ps5_texture_page = "2048x2048";
        private bool m_option_ps5_display_cursor = false;
        /// <summary>
        /// Scale defaults to 0 and both display limits to -1. The class stores these as plain ints
        /// and does no range checking of its own.
        /// </summary>
        private int m_option_ps5_scale = 0;
        private int m_option_ps5_max_display_width = -1;
        private int m_option_ps5_max_display_height = -1;
        private string m_option_ps5_icon = @"${base_options_dir}\ps5\sce_sys\icon0.png";
        private string m_option_ps5_shareoverlay_image = @"${base_options_dir}\ps5\sce_sys\shareoverlayimage.png";
        /// <summary>
        /// Unlike the images, these three data-file defaults already use ${options_dir}, so the
        /// token swap in GetAllFilePaths leaves them unchanged.
        /// </summary>
        private string m_option_ps5_nptitledat_file = @"${options_dir}\ps5\sce_sys\nptitle.dat";
        private string m_option_ps5_paramsfo_file = @"${options_dir}\ps5\sce_sys\param.sfo";
        private string m_option_ps5_trophy00trp_file = @"${options_dir}\ps5\sce_sys\trophy\trophy00.trp";

        // Serialised properties
        [DataMember] public string option_ps5_version { get { return GetConfigValue<string>(m_option_ps5_version); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_version); } }
        [DataMember] public string option_ps5_package_id { get { return GetConfigValue<string>(m_option_ps5_package_id); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_package_id); } }
        [DataMember] public string option_ps5_passcode { get { return GetConfigValue<string>(m_option_ps5_passcode); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_passcode); } }
        [DataMember] public string option_ps5_nptitleid { get { return GetConfigValue<string>(m_option_ps5_nptitleid); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_nptitleid); } }
        [DataMember] public string option_ps5_nptitlesecret { get { return GetConfigValue<string>(m_option_ps5_nptitlesecret); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_nptitlesecret); } }

        /// <summary>
        /// This option goes through the value helpers even though the options after it go through
        /// the path helpers.
        /// </summary>
        [DataMember] public string option_ps5_sharedbinarysubconfigs { get { return GetConfigValue<string>(m_option_ps5_sharedbinarysubconfigs); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_sharedbinarysubconfigs); } }

        /// <summary>
        /// From here the asset paths are read and written through GetConfigOptionPath and
        /// SetConfigOptionPath instead of the typed value helpers.
        /// </summary>
        [DataMember] public string option_ps5_paramsfo { get { return GetConfigOptionPath(m_option_ps5_paramsfo); } set { SetConfigOptionPath(value, ref m_option_ps5_paramsfo); } }
        [DataMember] public string option_ps5_nptitledat { get { return GetConfigOptionPath(m_option_ps5_nptitledat); } set { SetConfigOptionPath(value, ref m_option_ps5_nptitledat); } }
        [DataMember] public string option_ps5_trophyedit { get { return GetConfigOptionPath(m_option_ps5_trophyedit); } set { SetConfigOptionPath(value, ref m_option_ps5_trophyedit); } }
        [DataMember] public string option_ps5_shareparam { get { return GetConfigOptionPath(m_option_ps5_shareparam); } set { SetConfigOptionPath(value, ref m_option_ps5_shareparam); } }
        [DataMember] public string option_ps5_pronunciation { get { return GetConfigOptionPath(m_option_ps5_pronunciation); } set { SetConfigOptionPath(value, ref m_option_ps5_pronunciation); } }

        [DataMember] public string option_ps5_splash_screen { get { return GetConfigOptionPath(m_option_ps5_splash_screen); } set { SetConfigOptionPath(value, ref m_option_ps5_splash_screen); } }
        [DataMember] public string option_ps5_foreground_screen { get { return GetConfigOptionPath(m_option_ps5_foreground_screen); } set { SetConfigOptionPath(value, ref m_option_ps5_foreground_screen); } }
        [DataMember] public string option_ps5_save_data_icon { get { return GetConfigOptionPath(m_option_ps5_save_data_icon); } set { SetConfigOptionPath(value, ref m_option_ps5_save_data_icon); } }
        [DataMember] public string option_ps5_trophy_screen { get { return GetConfigOptionPath(m_option_ps5_trophy_screen); } set { SetConfigOptionPath(value, ref m_option_ps5_trophy_screen); } }

        /// <summary>
        /// Each typed option passes its own field type as the type argument to GetConfigValue, so
        /// bool, int and string values stay typed.
        /// </summary>
        [DataMember] public bool option_ps5_interpolate_pixels { get { return GetConfigValue<bool>(m_option_ps5_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_interpolate_pixels); } }
        [DataMember] public string option_ps5_texture_page { get { return GetConfigValue<string>(m_option_ps5_texture_page); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_texture_page); } }
        [DataMember] public bool option_ps5_display_cursor { get { return GetConfigValue<bool>(m_option_ps5_display_cursor); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_display_cursor); } }
        [DataMember] public int option_ps5_scale { get { return GetConfigValue<int>(m_option_ps5_scale); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_scale); } }
        [DataMember] public int option_ps5_max_display_width { get { return GetConfigValue<int>(m_option_ps5_max_display_width); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_max_display_width); } }
        [DataMember] public int option_ps5_max_display_height { get { return GetConfigValue<int>(m_option_ps5_max_display_height); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_max_display_height); } }


        [DataMember] public string option_ps5_icon { get { return GetConfigOptionPath(m_option_ps5_icon); } set { SetConfigOptionPath(value, ref m_option_ps5_icon); } }
        [DataMember] public string option_ps5_shareoverlay_image { get { return GetConfigOptionPath(m_option_ps5_shareoverlay_image); } set { SetConfigOptionPath(value, ref m_option_ps5_shareoverlay_image); } }
        /// <summary>
        /// These three hold file paths but use the value helpers, so unlike the images above they
        /// are not passed through GetConfigOptionPath.
        /// </summary>
        [DataMember] public string option_ps5_nptitledat_file { get { return GetConfigValue<string>(m_option_ps5_nptitledat_file); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_nptitledat_file); } }
        [DataMember] public string option_ps5_paramsfo_file { get { return GetConfigValue<string>(m_option_ps5_paramsfo_file); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_paramsfo_file); } }
        [DataMember] public string option_ps5_trophy00trp_file { get { return GetConfigValue<string>(m_option_ps5_trophy00trp_file); } set { SetConfigValueAndThrowChange(value, ref m_option_ps5_trophy00trp_file); } }

        /// <summary>
        /// The base constructor runs first, and then the inherited mName field is given this
        /// target's display name.
        /// </summary>
        public GMPS5Options()
            : base()
        {
            mName = "PlayStation 5";
        }

        override public List<string> GetAllFilePaths()
        {
            var listOfFiles = new List<string>();
            // The settings file's own path is always added first, so the list has at least that
            // entry.
            listOfFiles.Add(path);

            // Each check below tests the configured value with ${base_options_dir} swapped for
            // ${options_dir}. When the file exists, it lists GetDirectory() joined with sce_sys
            // and only the file name, so any other folders in the configured value are dropped.
            // The trophy file alone keeps an extra trophy subfolder.
            if (FileIO.CheckFileExists(option_ps5_trophy00trp_file.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", "trophy", FileIO.GetFileName(option_ps5_trophy00trp_file)));

            if (FileIO.CheckFileExists(option_ps5_paramsfo_file.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_paramsfo_file)));

            if (FileIO.CheckFileExists(option_ps5_nptitledat_file.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_nptitledat_file)));

            if (FileIO.CheckFileExists(option_ps5_shareoverlay_image.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_shareoverlay_image)));

            // For example, the icon default is checked as ${options_dir}\ps5\sce_sys\icon0.png. If
            // that file exists, GetDirectory()\sce_sys\icon0.png is added.
            if (FileIO.CheckFileExists(option_ps5_icon.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_icon)));

            if (FileIO.CheckFileExists(option_ps5_trophy_screen.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_trophy_screen)));

            if (FileIO.CheckFileExists(option_ps5_save_data_icon.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_save_data_icon)));

            if (FileIO.CheckFileExists(option_ps5_splash_screen.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_splash_screen)));

            if (FileIO.CheckFileExists(option_ps5_foreground_screen.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), "sce_sys", FileIO.GetFileName(option_ps5_foreground_screen)));

            // Only nine options are examined: the trophy, param.sfo and nptitle.dat files plus six
            // images. Other path options such as trophyedit, shareparam and pronunciation add no
            // entries, and a file that fails its check is skipped silently.
            return listOfFiles;
        }
    }
}
