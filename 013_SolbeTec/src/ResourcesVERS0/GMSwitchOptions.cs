/*
 * Holds another console target's per-project settings and works out which files in its options
 * folder belong to the project. GetAllFilePaths lists the settings file, then the splash image and
 * the .nmeta file when each exists. It then appends whatever GetNMetaSaveFiles finds by parsing
 * that .nmeta XML for icon, legal, manual, URL-list and filter document references. The two
 * isInterestedIn overrides react only when the hosted file itself appears in the base class's
 * modifiedFiles. PostDeserialise runs after loading, pins the .nmeta path to its fixed default,
 * and marks the object dirty whenever it has to change it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMSwitchOptions : GMOptionsBase
    {
        // Private data members
        private string m_option_switch_project_nmeta = "${options_dir}/switch/application.nmeta";
        private bool m_option_switch_enable_nex_libraries = false;
        private bool m_option_switch_enable_npln_libraries = false;
        private bool m_option_switch_interpolate_pixels = true;
        private int m_option_switch_scale = 0;
        private string m_option_switch_texture_page = "2048x2048";
        private bool m_option_switch_check_nsp_publish_errors = true;
        private bool m_option_switch_enable_fileaccess_checking = true;
        /// <summary>
        /// The splash default uses ${base_options_dir} and backslashes, unlike the nmeta default
        /// above.
        /// </summary>
        private string m_option_switch_splash_screen = @"${base_options_dir}\switch\splash.png";
        private bool m_option_switch_use_splash = false;
        private bool m_option_switch_allow_debug_output = false;

        // Serialised properties
        [DataMember] public string option_switch_project_nmeta { get { return GetConfigOptionPath(m_option_switch_project_nmeta); } set { SetConfigOptionPath(value, ref m_option_switch_project_nmeta); } }
        [DataMember] public bool option_switch_enable_nex_libraries { get { return GetConfigValue<bool>(m_option_switch_enable_nex_libraries); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_enable_nex_libraries); } }
        [DataMember] public bool option_switch_enable_npln_libraries { get { return GetConfigValue<bool>(m_option_switch_enable_npln_libraries); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_enable_npln_libraries); } }
        [DataMember] public bool option_switch_interpolate_pixels { get { return GetConfigValue<bool>(m_option_switch_interpolate_pixels); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_interpolate_pixels); } }
        [DataMember] public int option_switch_scale { get { return GetConfigValue<int>(m_option_switch_scale); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_scale); } }
        [DataMember] public string option_switch_texture_page { get { return GetConfigValue<string>(m_option_switch_texture_page); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_texture_page); } }
        [DataMember] public bool option_switch_check_nsp_publish_errors { get { return GetConfigValue<bool>(m_option_switch_check_nsp_publish_errors); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_check_nsp_publish_errors); } }
        [DataMember] public bool option_switch_enable_fileaccess_checking { get { return GetConfigValue<bool>(m_option_switch_enable_fileaccess_checking); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_enable_fileaccess_checking); } }
        [DataMember] public string option_switch_splash_screen { get { return GetConfigOptionPath(m_option_switch_splash_screen); } set { SetConfigOptionPath(value, ref m_option_switch_splash_screen); } }
        [DataMember] public bool option_switch_use_splash { get { return GetConfigValue<bool>(m_option_switch_use_splash); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_use_splash); } }
        [DataMember] public bool option_switch_allow_debug_output { get { return GetConfigValue<bool>(m_option_switch_allow_debug_output); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_allow_debug_output); } }
        /// <summary>
        /// These two fields are declared among the properties rather than with the other fields.
        /// Declaration order does not set DataContract member order, which is alphabetical unless
        /// an Order is given.
        /// </summary>
        private bool m_option_switch_enable_touchscreen = false;
        private int m_option_switch_gfx_mem_mb = 0;
        [DataMember] public bool option_switch_enable_touchscreen { get { return GetConfigValue<bool>(m_option_switch_enable_touchscreen); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_enable_touchscreen); } }
        [DataMember] public int option_switch_gfx_mem_mb { get { return GetConfigValue<int>(m_option_switch_gfx_mem_mb); } set { SetConfigValueAndThrowChange(value, ref m_option_switch_gfx_mem_mb); } }

        // Constructor
        public GMSwitchOptions()
            : base()
        {
            // The inherited mName field is given this target's display name after the base
            // constructor has run.
            mName = "Switch";
        }

        // Get all files
        override public List<string> GetAllFilePaths()
        {
            var listOfFiles = new List<string>();
            // The settings file's own path is always the first entry.
            listOfFiles.Add(path);

            // Both checks swap ${base_options_dir} for ${options_dir} before testing. A file that
            // passes is listed directly under GetDirectory() by file name only, with no subfolder.
            if (FileIO.CheckFileExists(option_switch_splash_screen.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_switch_splash_screen)));

            if (FileIO.CheckFileExists(option_switch_project_nmeta.Replace("${base_options_dir}", "${options_dir}")))
                listOfFiles.Add(FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_switch_project_nmeta)));
            // Appended unconditionally. GetNMetaSaveFiles does its own existence check on the
            // nmeta copy in this directory and returns an empty list when it is missing, so that
            // case adds nothing.
            listOfFiles.AddRange(GetNMetaSaveFiles());
            return listOfFiles;
        }

        // Returns a list of files getting saved from nMeta
        public List<string> GetNMetaSaveFiles(string _nmetaPath = null)
        {
            List<string> result = new List<string>();

            // A caller may pass an explicit nmeta path. Null, empty or whitespace falls back to
            // the copy in this options directory, named after the configured nmeta option's file
            // name.
            if (string.IsNullOrWhiteSpace(_nmetaPath))
                _nmetaPath = FileIO.PathCombine(GetDirectory(), FileIO.GetFileName(option_switch_project_nmeta));

            // A missing nmeta file yields an empty list rather than an error.
            if (!FileIO.CheckFileExists(_nmetaPath))
                return result;


            // Filter out DOCTYPE and DTD lines
            StringBuilder filteredXmlContent = new StringBuilder();
            // A line is dropped only when it contains both DOCTYPE and DTD, as a one-line document
            // type declaration does. The kept lines are appended with no separator, so the XML is
            // rebuilt as one line and text split across a line break is joined without whitespace.
            foreach (var line in File.ReadAllLines(_nmetaPath))
            {
                // Skip lines containing both a DOCTYPE and a DTD declaration
                if (!line.Contains("DOCTYPE") || !line.Contains("DTD"))
                {
                    filteredXmlContent.Append(line);
                }
            }

            // Get the filtered XML content
            string xmlContent = filteredXmlContent.ToString();

            // Because DTD processing is set to Ignore, any DOCTYPE left after the filter is
            // skipped instead of raising an error. Comments are left out of the loaded tree.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreComments = true, // Skip comments
                DtdProcessing = DtdProcessing.Ignore, // Disable DTD processing for safety
            };


            // The filtered text is re-encoded as UTF-8 and read from memory, and both the stream
            // and the reader are disposed when parsing ends. Malformed XML makes Load throw, and
            // the exception propagates out of this method.
            using (MemoryStream xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlContent)))
            using (XmlReader reader = XmlReader.Create(xmlStream, settings))
            {
                XmlDocument doc = new XmlDocument();

                doc.XmlResolver = null; // Disable XML resolver to prevent external file access

                // Load the document safely
                doc.Load(reader);


                // changeLogPath is built from GetDirectory() alone and is the base for every entry
                // added below, whatever folder the nmeta itself names.
                string changeLogPath = FileIO.PathCombine(GetDirectory());
                string legalPath = "";
                string manualPath = "";
                string accessUrlsPath = "";
                string filterDescriptionPath = "";

                // Extract the document file paths
                XmlNode nodeLegalPath = doc.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
                // All four lookups use absolute paths under the document's root and its
                // Application element. A document with a different root name matches nothing and
                // leaves these strings empty.
                if (nodeLegalPath != null)
                    legalPath = nodeLegalPath.InnerText;

                XmlNode nodeManualPath = doc.SelectSingleNode("/NintendoSdkMeta/Application/HtmlDocumentPath");
                if (nodeManualPath != null)
                    manualPath = nodeManualPath.InnerText;


                XmlNode nodeUrlsPath = doc.SelectSingleNode("/NintendoSdkMeta/Application/AccessibleUrlsFilePath");
                if (nodeUrlsPath != null)
                    accessUrlsPath = nodeUrlsPath.InnerText;

                XmlNode nodeFilterDescriptionPath = doc.SelectSingleNode("/NintendoSdkMeta/Application/FilterDescriptionFilePath");
                if (nodeFilterDescriptionPath != null)
                    filterDescriptionPath = nodeFilterDescriptionPath.InnerText;

                // Extract all icon paths
                XmlNodeList iconNodes = doc.SelectNodes("/NintendoSdkMeta/Application/Icon");

                // Each Icon's Language text becomes a .bmp file name, so a Language of X gives
                // changeLogPath joined with X.bmp. Both child nodes are dereferenced without a
                // null check, so an Icon lacking either one throws NullReferenceException. Two
                // icons with the same language produce duplicate entries.
                foreach (XmlNode node in iconNodes)
                {
                    var nodeIconPath = node.SelectSingleNode("IconPath");
                    var nodeIconLanguage = node.SelectSingleNode("Language");

                    string iconPath = nodeIconPath.InnerText;
                    string language = nodeIconLanguage.InnerText + ".bmp";
                    // Here path is a local variable that hides the inherited path member used by
                    // GetAllFilePaths.
                    string path = FileIO.PathCombine(changeLogPath, language);

                    result.Add(path);
                }


                // The document entries come after the icons, in the fixed order legal, manual, URL
                // list, filter. An element that is absent or has empty text adds nothing.
                if (!string.IsNullOrEmpty(legalPath))
                {
                    string legalFilename = FileIO.GetFileName(legalPath);
                    string path = FileIO.PathCombine(changeLogPath, legalFilename);
                    result.Add(path);
                }

                if (!string.IsNullOrEmpty(manualPath))
                {
                    string manualFilename = FileIO.GetFileName(manualPath);
                    string path = FileIO.PathCombine(changeLogPath, manualFilename);
                    result.Add(path);
                }

                if (!string.IsNullOrEmpty(accessUrlsPath))
                {
                    string accessFilename = FileIO.GetFileName(accessUrlsPath);
                    string path = FileIO.PathCombine(changeLogPath, accessFilename);
                    result.Add(path);
                }

                if (!string.IsNullOrEmpty(filterDescriptionPath))
                {
                    string filterFilename = FileIO.GetFileName(filterDescriptionPath);
                    string path = FileIO.PathCombine(changeLogPath, filterFilename);
                    result.Add(path);
                }

            }
            return result;
        }




        // Determine if we care about extra modifications
        protected override bool isInterestedInModifications()
        {
            // modifiedFiles is the base class's collection, and the match against
            // GetHostedFilePath() ignores case. Both overrides apply this same test, so
            // modifications and deletions are picked up under the same condition.
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        // Determine if we care about deletions
        protected override bool isInterestedInDeletions()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        public override void PostDeserialise(GMProject _project)
        {
            // Any loaded value other than the exact default is overwritten, even one that differs
            // only in slash direction, such as ${options_dir}\switch\application.nmeta. The field
            // is written directly, so the property setter is bypassed and SetDirty is what flags
            // the change.
            if (m_option_switch_project_nmeta != "${options_dir}/switch/application.nmeta")
            {
                m_option_switch_project_nmeta = "${options_dir}/switch/application.nmeta";
                SetDirty();
            }
            // The reset happens before base.PostDeserialise, so the base code sees the default
            // nmeta path.
            base.PostDeserialise(_project);
        }
    }
}
