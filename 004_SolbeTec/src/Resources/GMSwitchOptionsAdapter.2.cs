/*
 * Exposes the Switch export settings of a GMSwitchOptions resource to the inspector and
 * preferences system, and rewrites the project's nmeta XML so the files it lists sit beside it.
 * Each property casts the inherited Resource to GMSwitchOptions and reads or writes the matching
 * field directly; the attributes supply the inspector name, tooltip key and a number, plus the
 * preference key, label, type and any choices. ReviseNMetaFiles expands the nmeta path held in
 * option_switch_project_nmeta and loads the XML with its DOCTYPE lines removed. It then copies
 * icons and the legal, HTML document, accessible-URL and filter-description files into the nmeta's
 * own directory, and saves the XML only if one of those path nodes was rewritten.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Core.CoreOS.FileAPI;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Every accessor uses an as cast, so the wrapped resource must be a GMSwitchOptions; for any
    /// other type the cast yields null and the member access throws NullReferenceException.
    /// </summary>
    public class GMSwitchOptionsAdapter : GMOptionsAdapter
    {
        #region Accessors

        /// <summary>
        /// The stored value may contain macros; ReviseNMetaFiles passes it through
        /// MacroExpansion.Expand before using it as a file path.
        /// </summary>
        [Inspectable("option_switch_project_nmeta", "Inspector_Tooltip_option_switch_project_nmeta", 17, IsLocalised = false)]
        [Prefs("game.Switch.General.nmeta", int.MaxValue, "", "ggs_authoring", ePrefType.text_filename)]
        public string option_switch_project_nmeta
        {
            // The getter and setter hold no state of their own, so inspector and preference edits
            // land directly in the resource field.
            get { return (Resource as GMSwitchOptions).option_switch_project_nmeta; }
            set { (Resource as GMSwitchOptions).option_switch_project_nmeta = value; }
        }

        [Inspectable("option_switch_enable_nex_libraries", "Inspector_Tooltip_option_switch_enable_nex_libraries", 28, IsLocalised = false)]
        [Prefs("game.Switch.General.Requirements.requires_nex", int.MaxValue, "Enable NEX libraries", "ggs_requires_nex", ePrefType.boolean)]
        public bool option_switch_enable_nex_libraries
		{
            get { return (Resource as GMSwitchOptions).option_switch_enable_nex_libraries; }
            set { (Resource as GMSwitchOptions).option_switch_enable_nex_libraries = value; }
        }

        [Inspectable("option_switch_enable_npln_libraries", "Inspector_Tooltip_option_switch_enable_npln_libraries", 39, IsLocalised = false)]
        [Prefs("game.Switch.General.Requirements.requires_npln", int.MaxValue, "Enable NPLN libraries", "ggs_requires_npln", ePrefType.boolean)]
        public bool option_switch_enable_npln_libraries
        {
            get { return (Resource as GMSwitchOptions).option_switch_enable_npln_libraries; }
            set { (Resource as GMSwitchOptions).option_switch_enable_npln_libraries = value; }
        }

        [Inspectable("option_switch_interpolate_pixels", "Inspector_Tooltip_option_switch_interpolate_pixels", 50, IsLocalised = false)]
        [Prefs("game.Switch.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean)]
        public bool option_switch_interpolate_pixels
        {
            get { return (Resource as GMSwitchOptions).option_switch_interpolate_pixels; }
            set { (Resource as GMSwitchOptions).option_switch_interpolate_pixels = value; }
        }

        [Inspectable("option_switch_scale", "Inspector_Tooltip_option_switch_scale", 61, IsLocalised = false)]
        [Prefs("game.Switch.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.Enum, "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale")]
        public int option_switch_scale
        {
            get { return (Resource as GMSwitchOptions).option_switch_scale; }
            set { (Resource as GMSwitchOptions).option_switch_scale = value; }
        }

        [Inspectable("option_switch_texture_page", "Inspector_Tooltip_option_switch_texture_page", 72, IsLocalised = false)]
        [Prefs("game.Switch.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.text_string, "switch", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384")]
        public string option_switch_texture_page
        {
            get { return (Resource as GMSwitchOptions).option_switch_texture_page; }
            set { (Resource as GMSwitchOptions).option_switch_texture_page = value; }
        }

        [Inspectable("option_switch_gfx_mem_mb", "Inspector_Tooltip_option_switch_gfx_mem_mb", 81, IsLocalised = false)]
        [Prefs("game.Switch.Graphics.Options.gfx_mem_mb", int.MaxValue, "GFX Mem MB", "ggs_gfx_mem_mb", ePrefType.text_int, "32", "4095")]  // Min, Max
        public int option_switch_gfx_mem_mb
        {
            get { return (Resource as GMSwitchOptions).option_switch_gfx_mem_mb; }
            set { (Resource as GMSwitchOptions).option_switch_gfx_mem_mb = value; }
        }

        [Inspectable("option_switch_check_nsp_publish_errors", "Inspector_Tooltip_option_switch_check_nsp_publish_errors", 92, IsLocalised = false)]
        [Prefs("game.Switch.Packaging.check_nsp_publish_errors", int.MaxValue, "Check for NSP Publishing Errors", "ggs_check_publishing_errors", ePrefType.boolean)]
        public bool option_switch_check_nsp_publish_errors
        {
            get { return (Resource as GMSwitchOptions).option_switch_check_nsp_publish_errors; }
            set { (Resource as GMSwitchOptions).option_switch_check_nsp_publish_errors = value; }
        }

        [Inspectable("option_switch_enable_fileaccess_checking", "Inspector_Tooltip_option_switch_enable_fileaccess_checking", 103, IsLocalised = false)]
        [Prefs("game.Switch.Packaging.enable_fileaccess_checking", int.MaxValue, "Enable File Access Checking", "ggs_enable_file_access_checking", ePrefType.boolean)]
        public bool option_switch_enable_fileaccess_checking
        {
            get { return (Resource as GMSwitchOptions).option_switch_enable_fileaccess_checking; }
            set { (Resource as GMSwitchOptions).option_switch_enable_fileaccess_checking = value; }
        }

        [Inspectable("option_switch_splash_screen", "Inspector_Tooltip_option_switch_splash_screen", 114, IsLocalised = false)]
        [Prefs("game.Switch.Images.splash_screen", int.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, -1, -1, "splash.png")]
        public string option_switch_splash_screen
        {
            get { return (Resource as GMSwitchOptions).option_switch_splash_screen; }
            set { (Resource as GMSwitchOptions).option_switch_splash_screen = value; }
        }

        [Inspectable("option_switch_use_splash", "Inspector_Tooltip_option_switch_use_splash", 125, IsLocalised = false)]
        [Prefs("game.Switch.Images.display_splash", int.MaxValue, "Display Splash Screen", "ggs_use_splash_screen", ePrefType.boolean)]
        public bool option_switch_use_splash
        {
            get { return (Resource as GMSwitchOptions).option_switch_use_splash; }
            set { (Resource as GMSwitchOptions).option_switch_use_splash = value; }
        }

        [Inspectable("option_switch_allow_debug_output", "Inspector_Tooltip_option_switch_allow_debug_output", 136, IsLocalised = false)]
        [Prefs("game.Switch.Packaging.allow_debug_output", int.MaxValue, "Enable Debug Output in package", "ggs_enable_package_debug_output", ePrefType.boolean)]
        public bool option_switch_allow_debug_output
        {
            get { return (Resource as GMSwitchOptions).option_switch_allow_debug_output; }
            set { (Resource as GMSwitchOptions).option_switch_allow_debug_output = value; }
        }

        #endregion //Accessors

        /// <summary>
        /// Hands the resource to GMOptionsAdapter, which supplies the Resource property that every
        /// accessor here casts.
        /// </summary>
        public GMSwitchOptionsAdapter(ResourceBase _res) : base(_res)
        {
        }

        /// <summary>
        /// Makes an existing nmeta file self-contained by copying the files it references into its
        /// own directory and repointing the XML at the copies. It does nothing when the expanded
        /// path does not name an existing file, because any FileExists result other than
        /// FileError.OK returns early.
        /// </summary>
        public void ReviseNMetaFiles()
        {
            // Never changes, so each later updated_nmeta |= revise_nmeta_files sets updated_nmeta
            // to true; it is the single switch that decides whether path changes get saved.
            bool revise_nmeta_files = true;
            // The preference may hold macros, so the path is expanded once here and the expanded
            // form is used for reading, for the base directory and for saving.
            string nmeta_path = MacroExpansion.Expand((Resource as GMSwitchOptions).option_switch_project_nmeta);

            // Only revise WHEN there exists nmeta file.
            if (FileSystem.FileExists(nmeta_path).wait()!=FileError.OK) return;

            // Read NMeta file text.
            StringBuilder contents = new StringBuilder();
            // Reads the whole file up front so that lines can be filtered before any XML parsing
            // starts.
            string[] lines = File.ReadAllLines(nmeta_path);
            foreach (string line in lines)
            {
                // Drops only lines containing both DOCTYPE and DTD, so a declaration split over
                // lines loses just the line that holds both words. Lines are appended with no
                // separator, so the parser sees the kept lines as one run of text.
                if (!((line.Contains("DOCTYPE")) && (line.Contains("DTD")))) { contents.Append(line); }
            }

            string text = contents.ToString();
            // Comments are skipped and any DTD that survived the line filter is ignored rather
            // than processed, so loading does not depend on the declaration.
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.IgnoreComments = true;
            xrs.DtdProcessing = DtdProcessing.Ignore;
            // The filtered text is parsed from UTF-8 bytes in memory rather than from the file on
            // disk.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            using (XmlReader reader = XmlReader.Create(stream, xrs))
            {
                // Load document.
                XmlDocument nmeta = new XmlDocument();
                // With no resolver, loading does not fetch any external resources the document
                // refers to.
                nmeta.XmlResolver = null;
                nmeta.Load(reader);

                // Every relative path in the nmeta, as well as every copy destination, is resolved
                // against this directory.
                string nmeta_base_path = FileAPIPath.GetDirectoryName(nmeta_path);

                // Setup some fields to grab.
                string license_file_path = string.Empty; // String storing relative path of license file.
                string document_file_path = string.Empty; // String storing relative path of document file.
                string related_urls_file_path = string.Empty; // String storing relative path of related URLs file.
                string filter_discription_path = string.Empty; // String storing relative path of filter discription file.

                // Get license path component of nmeta file.
                XmlNode licence_node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
                // A missing element leaves its path empty, and the matching copy step further down
                // is then skipped.
                if (licence_node != null)
                {
                    license_file_path = licence_node.InnerText;
                }

                // Get document path component of nmeta file.
                XmlNode document_node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/HtmlDocumentPath");
                if (document_node != null)
                {
                    document_file_path = document_node.InnerText;
                }

                // Get accessible URL file component of nmeta file.
                XmlNode access_url_node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/AccessibleUrlsFilePath");
                if (access_url_node != null)
                {
                    related_urls_file_path = access_url_node.InnerText;
                }

                // Get filter discription path component of nmeta file.
                XmlNode discription_node = nmeta.SelectSingleNode("/NintendoSdkMeta/Application/FilterDescriptionFilePath");
                if (discription_node != null)
                {
                    filter_discription_path = discription_node.InnerText;
                }

                // Get icon information.
                XmlNodeList icon_nodes = nmeta.SelectNodes("/NintendoSdkMeta/Application/Icon");

                bool updated_nmeta = false;
                // SelectNodes returns an empty list when no Icon element exists, so the loop
                // simply does not run.
                foreach (XmlNode icon in icon_nodes)
                {
                    XmlNode icon_node = icon.SelectSingleNode("IconPath");
                    XmlNode language_node = icon.SelectSingleNode("Language");

                    // Each Icon element must have IconPath and Language children, because their
                    // InnerText is read directly.
                    string icon_file_path = icon_node.InnerText;
                    string language_code = language_node.InnerText;

                    // Combine with one argument yields just the name, so for Language "Japanese"
                    // the icon's target is "Japanese.bmp" in the nmeta directory.
                    string relative_icon_path = FileAPIPath.Combine(language_code + ".bmp");
                    string abs_icon_path = FileAPIPath.Combine(nmeta_base_path, relative_icon_path);

                    // If the image file path doesn't reference an existing file, copy them from the defaults and alter the nmeta file to point to the new location.
                    if (FileSystem.FileExists(FileAPIPath.Combine(nmeta_base_path, icon_file_path)).wait()!=FileError.OK)
                    {
                        // There's no icon file where the meta file points to, copy the default and update
                        FileSystem.CopyFile(FileAPIPath.Combine("${base_options_dir}", "switch", "icon.bmp"), MacroExpansion.Expand(abs_icon_path)).wait();
                        // The missing icon has been replaced by the default icon.bmp from the
                        // switch subfolder of ${base_options_dir}, so the node now names the new
                        // copy relative to the nmeta directory.
                        icon_node.InnerText = relative_icon_path;
                        updated_nmeta |= revise_nmeta_files;
                    }
                    else if (relative_icon_path != FileAPIPath.GetDirectoryName(icon_file_path))
                    {
                        // The image file exists but the language directory switched, update it
                        FileSystem.CopyFile(FileAPIPath.Combine(nmeta_base_path, icon_file_path), MacroExpansion.Expand(abs_icon_path)).wait();
                        // The branch above runs when the icon exists and the directory part of
                        // IconPath differs from the language file name. For example, IconPath
                        // "icons/old.bmp" with Language "Japanese" gives "icons" !=
                        // "Japanese.bmp", so base/icons/old.bmp is copied to base/Japanese.bmp and
                        // the node becomes "Japanese.bmp".
                        icon_node.InnerText = relative_icon_path;
                        updated_nmeta |= revise_nmeta_files;
                    }
                }

                // The legal file is only moved when its path has a directory part; a bare file
                // name is already beside the nmeta and is left alone.
                if (!string.IsNullOrEmpty(license_file_path))
                {
                    string licence_file_name = FileAPIPath.GetFileName(license_file_path);
                    // The destination keeps only the file name, so files from different folders
                    // with the same name would land on the same destination.
                    string destination = FileAPIPath.Combine(nmeta_base_path, licence_file_name);

                    // Check if license file isn't in current directory, and copy it if so.
                    if ("" != FileAPIPath.GetDirectoryName(license_file_path))
                    {
                        // For example, "legal/license.zip" copies base/legal/license.zip to
                        // base/license.zip, and the node becomes "license.zip".
                        FileSystem.CopyFile(FileAPIPath.Combine(nmeta_base_path, license_file_path), MacroExpansion.Expand(destination)).wait();
                        licence_node.InnerText = licence_file_name;
                        updated_nmeta |= revise_nmeta_files;
                    }
                }

                if (!string.IsNullOrEmpty(document_file_path))
                {
                    string document_file_name = FileAPIPath.GetFileName(document_file_path);
                    string destination = FileAPIPath.Combine(nmeta_base_path, document_file_name);

                    // Check if documentation file isn't in current directory, and copy it if so.
                    if ("" != FileAPIPath.GetDirectoryName(document_file_path))
                    {
                        // HtmlDocumentPath is copied with CopyDirectory rather than CopyFile, so
                        // it is handled as a directory. For example, "docs/html" copies the whole
                        // html folder to base/html and the node becomes "html".
                        FileSystem.CopyDirectory(FileAPIPath.Combine(nmeta_base_path, document_file_path), MacroExpansion.Expand(destination)).wait();
                        document_node.InnerText = document_file_name;
                        updated_nmeta |= revise_nmeta_files;
                    }
                }

                if (!string.IsNullOrEmpty(related_urls_file_path))
                {
                    string related_urls_file_name = FileAPIPath.GetFileName(related_urls_file_path);
                    string destination = FileAPIPath.Combine(nmeta_base_path, related_urls_file_name);

                    // Check if accessible urls file isn't in current directory, and copy it if so.
                    if ("" != FileAPIPath.GetDirectoryName(related_urls_file_path))
                    {
                        // Same pattern as the legal file: "urls/list.xml" is copied to
                        // base/list.xml and the node is set to "list.xml".
                        FileSystem.CopyFile(FileAPIPath.Combine(nmeta_base_path, related_urls_file_path), MacroExpansion.Expand(destination)).wait();
                        access_url_node.InnerText = related_urls_file_name;
                        updated_nmeta |= revise_nmeta_files;
                    }
                }

                if (!string.IsNullOrEmpty(filter_discription_path))
                {
                    string filter_discription_file_name = FileAPIPath.GetFileName(filter_discription_path);
                    string destination = FileAPIPath.Combine(nmeta_base_path, filter_discription_file_name);

                    // Check if filter discription urls file isn't in current directory, and copy it if so.
                    if ("" != FileAPIPath.GetDirectoryName(filter_discription_path))
                    {
                        // Same pattern again for the filter description; paths without a directory
                        // part are left untouched.
                        FileSystem.CopyFile(FileAPIPath.Combine(nmeta_base_path, filter_discription_path), MacroExpansion.Expand(destination)).wait();
                        discription_node.InnerText = filter_discription_file_name;
                        updated_nmeta |= revise_nmeta_files;
                    }
                }


                // Save out document if it was changed
                if (updated_nmeta)
                {
                    // Overwrites the nmeta at the expanded path. Because comments were ignored and
                    // DOCTYPE lines were dropped before parsing, the saved file no longer contains
                    // them.
                    nmeta.Save(nmeta_path);
                }
            }
        }
    }
}
