/*
 * Exposes the Switch target's project options to the inspector and the preferences system, and
 * rewrites the project's nmeta XML so that the files it references sit beside it. Each property
 * carries Inspectable and Prefs attributes and only reads or writes the matching field of the
 * wrapped Resource, so the adapter keeps no state of its own. ReviseNMetaFiles takes the nmeta
 * path from option_switch_project_nmeta and expands its macros. It then loads the file with
 * DOCTYPE/DTD lines filtered out and copies icons and the legal, HTML, URL and filter files into
 * the nmeta's directory. Finally it points the XML nodes at those copies and saves the file only
 * if a node was rewritten.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;
using SolbeTec.Graphics;
using SolbeTec.Resources;
using SolbeTec.Core;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Adapter over the resource handed to the base constructor; every property below forwards
	/// straight to GMSwitchOptions with no validation, clamping or caching.
	/// </summary>
	public class GMSwitchOptionsAdapter : GMOptionsAdapter
	{
		#region PackageMeta
		//Switch Options
	    [Inspectable("option_switch_project_nmeta", "Inspector_Tooltip_option_switch_project_nmeta", 17, IsLocalised=false)]
	    [Prefs("game.Switch.General.nmeta", int.MaxValue, "", "ggs_authoring", ePrefType.text_filename, new object[] { })]
	    public string option_switch_project_nmeta {
			get {
				// The as-cast yields null when Resource is some other type, and the member access
				// then throws NullReferenceException; the same holds for every accessor in this
				// class.
				return (Resource as GMSwitchOptions).option_switch_project_nmeta;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_project_nmeta = value;
			}
		}

	    [Inspectable("option_switch_enable_nex_libraries", "Inspector_Tooltip_option_switch_enable_nex_libraries", 28, IsLocalised=false)]
	    [Prefs("game.Switch.General.Requirements.requires_nex", int.MaxValue, "Enable NEX libraries", "ggs_requires_nex", ePrefType.boolean, new object[] { })]
	    public bool option_switch_enable_nex_libraries {
			get {
				return (Resource as GMSwitchOptions).option_switch_enable_nex_libraries;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_enable_nex_libraries = value;
			}
		}

	    [Inspectable("option_switch_enable_npln_libraries", "Inspector_Tooltip_option_switch_enable_npln_libraries", 39, IsLocalised=false)]
	    [Prefs("game.Switch.General.Requirements.requires_npln", int.MaxValue, "Enable NPLN libraries", "ggs_requires_npln", ePrefType.boolean, new object[] { })]
	    public bool option_switch_enable_npln_libraries {
			get {
				return (Resource as GMSwitchOptions).option_switch_enable_npln_libraries;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_enable_npln_libraries = value;
			}
		}

	    [Inspectable("option_switch_enable_touchscreen", "Inspector_Tooltip_option_switch_enable_touchscreen", 50, IsLocalised=false)]
	    [Prefs("game.Switch.General.Requirements.enable_touchscreen", int.MaxValue, "Enable Touchscreen", "ggs_enable_touchscreen", ePrefType.boolean, new object[] { })]
	    public bool option_switch_enable_touchscreen {
			get {
				return (Resource as GMSwitchOptions).option_switch_enable_touchscreen;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_enable_touchscreen = value;
			}
		}

	    [Inspectable("option_switch_interpolate_pixels", "Inspector_Tooltip_option_switch_interpolate_pixels", 61, IsLocalised=false)]
	    [Prefs("game.Switch.Graphics.Options.interpolate_pixels", int.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean, new object[] { })]
	    public bool option_switch_interpolate_pixels {
			get {
				return (Resource as GMSwitchOptions).option_switch_interpolate_pixels;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_interpolate_pixels = value;
			}
		}

		/// <summary>
		/// The Prefs attribute lists two enum label keys, while the value itself is stored as an
		/// int.
		/// </summary>
		[Inspectable("option_switch_scale", "Inspector_Tooltip_option_switch_scale", 72, IsLocalised = false)]
		[Prefs("game.Switch.Graphics.Options.scale", int.MaxValue, "Scaling", "ggs_scaling", ePrefType.Enum, new object[]
		{
			"ggs_graphics_scale_keepaspectratio",
			"ggs_graphics_scale_fullscale"
			})]
		public int option_switch_scale
		{
			get
			{
				return (Resource as GMSwitchOptions).option_switch_scale;
			}
			set
			{
				(Resource as GMSwitchOptions).option_switch_scale = value;
			}
		}

		/// <summary>
		/// Unlike option_switch_scale, this enum is stored as a string, and its Prefs list holds
		/// literal values: switch, then sizes from 256x256 to 16384x16384.
		/// </summary>
		[Inspectable("option_switch_texture_page", "Inspector_Tooltip_option_switch_texture_page", 83, IsLocalised = false)]
		[Prefs("game.Switch.Graphics.Options.texture_page", int.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.Enum, new object[]
		{
			"switch",
			"256x256",
			"512x512",
			"1024x1024",
			"2048x2048",
			"4096x4096",
			"8192x8192",
			"16384x16384"
			})]
		public string option_switch_texture_page
		{
			get
			{
				return (Resource as GMSwitchOptions).option_switch_texture_page;
			}
			set
			{
				(Resource as GMSwitchOptions).option_switch_texture_page = value;
			}
		}

	    /// <summary>
	    /// The setter forwards any int unchanged; the two strings in the slider attribute are only
	    /// passed to the Prefs system.
	    /// </summary>
	    [Inspectable("option_switch_gfx_mem_mb", "Inspector_Tooltip_option_switch_gfx_mem_mb", 92, IsLocalised=false)]
	    [Prefs("game.Switch.Graphics.Options.gfx_mem_mb", int.MaxValue, "GFX Mem MB", "ggs_gfx_mem_mb", ePrefType.slider, new object[]
		{
			"32",
			"4095"
			})]
	    public int option_switch_gfx_mem_mb {
			get {
				return (Resource as GMSwitchOptions).option_switch_gfx_mem_mb;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_gfx_mem_mb = value;
			}
		}

	    [Inspectable("option_switch_check_nsp_publish_errors", "Inspector_Tooltip_option_switch_check_nsp_publish_errors", 103, IsLocalised=false)]
	    [Prefs("game.Switch.Packaging.check_nsp_publish_errors", int.MaxValue, "Check for NSP Publishing Errors", "ggs_check_publishing_errors", ePrefType.boolean, new object[] { })]
	    public bool option_switch_check_nsp_publish_errors {
			get {
				return (Resource as GMSwitchOptions).option_switch_check_nsp_publish_errors;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_check_nsp_publish_errors = value;
			}
		}

	    [Inspectable("option_switch_enable_fileaccess_checking", "Inspector_Tooltip_option_switch_enable_fileaccess_checking", 114, IsLocalised=false)]
	    [Prefs("game.Switch.Packaging.enable_fileaccess_checking", int.MaxValue, "Enable File Access Checking", "ggs_enable_file_access_checking", ePrefType.boolean, new object[] { })]
	    public bool option_switch_enable_fileaccess_checking {
			get {
				return (Resource as GMSwitchOptions).option_switch_enable_fileaccess_checking;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_enable_fileaccess_checking = value;
			}
		}

		/// <summary>
		/// Stores only a path string; the extra attribute arguments go to the Prefs system
		/// untouched.
		/// </summary>
		[Inspectable("option_switch_splash_screen", "Inspector_Tooltip_option_switch_splash_screen", 125, IsLocalised = false)]
		[Prefs("game.Switch.Images.splash_screen", int.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, new object[]
		{
			-1,
			-1,
			"splash.png"
			})]
		public string option_switch_splash_screen
		{
			get
			{
				return (Resource as GMSwitchOptions).option_switch_splash_screen;
			}
			set
			{
				(Resource as GMSwitchOptions).option_switch_splash_screen = value;
			}
		}

	    /// <summary>
	    /// Independent of option_switch_splash_screen: setting one never changes the other.
	    /// </summary>
	    [Inspectable("option_switch_use_splash", "Inspector_Tooltip_option_switch_use_splash", 136, IsLocalised=false)]
	    [Prefs("game.Switch.Images.display_splash", int.MaxValue, "Display Splash Screen", "ggs_use_splash_screen", ePrefType.boolean, new object[] { })]
	    public bool option_switch_use_splash {
			get {
				return (Resource as GMSwitchOptions).option_switch_use_splash;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_use_splash = value;
			}
		}

	    [Inspectable("option_switch_allow_debug_output", "Inspector_Tooltip_option_switch_allow_debug_output", 147, IsLocalised=false)]
	    [Prefs("game.Switch.Packaging.allow_debug_output", int.MaxValue, "Enable Debug Output in package", "ggs_enable_package_debug_output", ePrefType.boolean, new object[] { })]
	    public bool option_switch_allow_debug_output {
			get {
				return (Resource as GMSwitchOptions).option_switch_allow_debug_output;
			}
			set {
				(Resource as GMSwitchOptions).option_switch_allow_debug_output = value;
			}
		}

		#endregion PackageMeta
		/// <summary>
		/// Normalises the nmeta file in place. It returns early when the expanded path does not
		/// exist; otherwise it reads and patches the file, and may rewrite it. Each copy call is
		/// followed by wait() before its XML node is updated, and the save comes after all copies.
		/// </summary>
		public void ReviseNMetaFiles()
		{
			// Never reassigned, so every "|= changed" below simply sets its flag to true.
			bool changed = true;

			// Check if nmeta file exists. This is an optional parameter
			string nMetaFileName = MacroExpansion.Expand(option_switch_project_nmeta);
			// Any result other than FileError.OK, including a missing file, ends the method here;
			// no nmeta file is created.
			if (FileSystem.FileExists(nMetaFileName).wait() != FileError.OK)
				return;

			// Nintendo's XML parser get horribly confused if two lines contain the same string,
			// so filter out the DocType/DTD lines before parsing it.
			StringBuilder sb = new StringBuilder();
			// ReadAllLines drops the line breaks, and the kept lines are appended with no
			// separator, so the XML is parsed as one long line.
			string[] file_lines = File.ReadAllLines(nMetaFileName);
			foreach (string line in file_lines)
			{
				// A line is dropped only when it contains both DOCTYPE and DTD; a line holding
				// just one of the two is kept.
				if (!line.Contains("DOCTYPE") || !line.Contains("DTD"))
				{
					sb.Append(line);
				}
			}
			string cleanXML = sb.ToString();

			// Comments are not loaded into the document, so any comments in the file are lost if
			// it is saved below.
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
			{
				IgnoreComments = true,
				DtdProcessing = DtdProcessing.Ignore
			};
			// The joined text is re-encoded as UTF-8 and parsed from memory, so the reader never
			// holds the nmeta file open and the later Save can overwrite it.
			using (MemoryStream xmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(cleanXML)))
			using (XmlReader reader = XmlReader.Create(xmlStream, xmlReaderSettings))
			{
				XmlDocument nMetaXML = new XmlDocument();
				// With no resolver, external references are not fetched while loading.
				nMetaXML.XmlResolver = null;
				nMetaXML.Load(reader);

				// Relative paths from the nmeta are resolved against this directory, and every
				// copy below lands in it.
				string referenceDirectory = FileAPIPath.GetDirectoryName(nMetaFileName);
				// Stays empty when the node is absent or has no text; the fix-up blocks further
				// down skip empty values.
				string metaLocal_LegalInformationFilePath = string.Empty;
				string metaLocal_HtmlDocumentPath = string.Empty;
				string metaLocal_AccessibleUrlsFilePath = string.Empty;
				string metaLocal_FilterDescriptionFilePath = string.Empty;

				// local paths to copied data
				XmlNode ln_LegalInformationFilePath = nMetaXML.SelectSingleNode("/NintendoSdkMeta/Application/LegalInformationFilePath");
				if (ln_LegalInformationFilePath != null)
				{
					metaLocal_LegalInformationFilePath = ln_LegalInformationFilePath.InnerText;
				}
				XmlNode ln_HtmlDocumentPath = nMetaXML.SelectSingleNode("/NintendoSdkMeta/Application/HtmlDocumentPath");
				if (ln_HtmlDocumentPath != null)
				{
					metaLocal_HtmlDocumentPath = ln_HtmlDocumentPath.InnerText;
				}
				XmlNode ln_AccessibleUrlsFilePath = nMetaXML.SelectSingleNode("/NintendoSdkMeta/Application/AccessibleUrlsFilePath");
				if (ln_AccessibleUrlsFilePath != null)
				{
					metaLocal_AccessibleUrlsFilePath = ln_AccessibleUrlsFilePath.InnerText;
				}
				XmlNode ln_FilterDescriptionFilePath = nMetaXML.SelectSingleNode("/NintendoSdkMeta/Application/FilterDescriptionFilePath");
				if (ln_FilterDescriptionFilePath != null)
				{
					metaLocal_FilterDescriptionFilePath = ln_FilterDescriptionFilePath.InnerText;
				}

				// Fix up the Icon paths
				XmlNodeList iconNodeList = nMetaXML.SelectNodes("/NintendoSdkMeta/Application/Icon");

				// Lets iterate over each Icon node and absolutely ensure they are valid
				bool localisedIconsAllChanged = false;
				// Each Icon entry needs both IconPath and Language children, because their
				// InnerText is read without a null check.
				foreach (XmlNode iconNode in iconNodeList)
				{
					XmlNode iconPathNode = iconNode.SelectSingleNode("IconPath");
					XmlNode languageNode = iconNode.SelectSingleNode("Language");

					// in legacy projects, some of these need recopying ...
					string originalIconPath = iconPathNode.InnerText;
					string languageCode = languageNode.InnerText;

					// We alway export our icons as BMPs, so we lets fix those to local name ...
					string savedLocalIconPath = FileAPIPath.Combine(new string[] { languageCode + ".bmp" });
					// The target name depends only on the language. Language X gives the local
					// path X.bmp and the full path referenceDirectory/X.bmp, whatever the original
					// file was called.
					string savedFullPathIconPath = FileAPIPath.Combine(referenceDirectory, savedLocalIconPath);

					bool iconsChanged = false;
					// Missing icon case: the default icon.bmp from ${base_options_dir}/switch is
					// copied in under the language's name. If the icon exists and is already named
					// X.bmp, neither branch runs and the node is left alone.
					if (FileSystem.FileExists(FileAPIPath.Combine(referenceDirectory, originalIconPath)).wait() != FileError.OK)
					{
						// we don't have this icon!, copy the nzone icon into this directory
						FileSystem.CopyFile(FileAPIPath.Combine("${base_options_dir}", "switch", "icon.bmp"),
							MacroExpansion.Expand(savedFullPathIconPath)).wait();
						// Only the file name is written, so the path stays relative to the nmeta's
						// directory.
						iconPathNode.InnerText = savedLocalIconPath;
						iconsChanged |= changed;
					}
					else if (savedLocalIconPath != originalIconPath)
					{
						// we have the image somewhere, but not in the right place, copy it to the right place and rewrite the path ...
						FileSystem.CopyFile(FileAPIPath.Combine(referenceDirectory, originalIconPath),
							MacroExpansion.Expand(savedFullPathIconPath)).wait();
						// The original file is left where it was; only the XML now points at the
						// copy.
						iconPathNode.InnerText = savedLocalIconPath;
						iconsChanged |= changed;
					}

					// Once any icon is rewritten, the flag stays true for the rest of the method;
					// the file blocks below also set it.
					if (iconsChanged)
					{
						localisedIconsAllChanged = true;
					}
				}

				// Now we fix up the other path details ...
				if (!String.IsNullOrEmpty(metaLocal_LegalInformationFilePath))
				{
					string metaRemote_LegalInformationFileName = FileAPIPath.GetFileName(metaLocal_LegalInformationFilePath);
					string metaRemote_LegalInformationFilePath = FileAPIPath.Combine(referenceDirectory, metaRemote_LegalInformationFileName);
					// Worked case: for legal/info.zip the file name is info.zip and the directory
					// is legal. So referenceDirectory/legal/info.zip is copied to
					// referenceDirectory/info.zip, and the node becomes info.zip. A bare file name
					// has an empty directory and is left unchanged, which makes a second run a
					// no-op.
					string metaRemote_LegalInformationDirectory = FileAPIPath.GetDirectoryName(metaLocal_LegalInformationFilePath);
					// If a path is specified, copy the legal info into the correct location in the output
					if (metaRemote_LegalInformationDirectory != string.Empty)
					{
						FileSystem.CopyFile(FileAPIPath.Combine(referenceDirectory, metaLocal_LegalInformationFilePath),
							MacroExpansion.Expand(metaRemote_LegalInformationFilePath)).wait();
						// The node cannot be null here, because a non-empty local path can only
						// have come from it.
						ln_LegalInformationFilePath.InnerText = metaRemote_LegalInformationFileName;
						localisedIconsAllChanged |= changed;
					}
				}

				if (!String.IsNullOrEmpty(metaLocal_HtmlDocumentPath))
				{
					string metaRemote_HtmlDocumentName = FileAPIPath.GetFileName(metaLocal_HtmlDocumentPath);
					string metaRemote_HtmlDocumentFilePath = FileAPIPath.Combine(referenceDirectory, metaRemote_HtmlDocumentName);
					string metaRemote_HtmlDocumentDirectory = FileAPIPath.GetDirectoryName(metaLocal_HtmlDocumentPath);
					if (metaRemote_HtmlDocumentDirectory != string.Empty)
					{
						// This entry is handled as a directory, so CopyDirectory is used instead
						// of CopyFile. Its last path segment becomes the new node value.
						FileSystem.CopyDirectory(FileAPIPath.Combine(referenceDirectory, metaLocal_HtmlDocumentPath),
							MacroExpansion.Expand(metaRemote_HtmlDocumentFilePath)).wait();
						ln_HtmlDocumentPath.InnerText = metaRemote_HtmlDocumentName;
						localisedIconsAllChanged |= changed;
					}
				}

				if (!String.IsNullOrEmpty(metaLocal_AccessibleUrlsFilePath))
				{
					string metaRemote_AccessibleUrlsFileName = FileAPIPath.GetFileName(metaLocal_AccessibleUrlsFilePath);
					string metaRemote_AccessibleUrlsFilePath = FileAPIPath.Combine(referenceDirectory, metaRemote_AccessibleUrlsFileName);
					string metaRemote_AccessibleUrlsDirectory = FileAPIPath.GetDirectoryName(metaLocal_AccessibleUrlsFilePath);
					if (metaRemote_AccessibleUrlsDirectory != string.Empty)
					{
						// Same flattening as the legal information: the file is copied next to the
						// nmeta and the node is reduced to its file name.
						FileSystem.CopyFile(FileAPIPath.Combine(referenceDirectory, metaLocal_AccessibleUrlsFilePath),
							MacroExpansion.Expand(metaRemote_AccessibleUrlsFilePath)).wait();
						ln_AccessibleUrlsFilePath.InnerText = metaRemote_AccessibleUrlsFileName;
						localisedIconsAllChanged |= changed;
					}
				}

				if (!String.IsNullOrEmpty(metaLocal_FilterDescriptionFilePath))
				{
					string metaRemote_FilterDescriptionFileName = FileAPIPath.GetFileName(metaLocal_FilterDescriptionFilePath);
					string metaRemote_FilterDescriptionFilePath = FileAPIPath.Combine(referenceDirectory, metaRemote_FilterDescriptionFileName);
					string metaRemote_FilterDescriptionDirectory = FileAPIPath.GetDirectoryName(metaLocal_FilterDescriptionFilePath);
					if (metaRemote_FilterDescriptionDirectory != string.Empty)
					{
						// Same flattening again. A failed copy is not checked before the node is
						// rewritten, because wait()'s result is ignored.
						FileSystem.CopyFile(FileAPIPath.Combine(referenceDirectory, metaLocal_FilterDescriptionFilePath),
							MacroExpansion.Expand(metaRemote_FilterDescriptionFilePath)).wait();
						ln_FilterDescriptionFilePath.InnerText = metaRemote_FilterDescriptionFileName;
						localisedIconsAllChanged |= changed;
					}
				}
				// The file is written back only when at least one node was rewritten, so an
				// already-flat nmeta keeps its original bytes and comments.
				if (localisedIconsAllChanged)
				{
					// Overwrites the original nmeta path; the filtered DOCTYPE/DTD lines and the
					// line breaks from the source are not restored.
					nMetaXML.Save(nMetaFileName);
				}
			}
		}

		/// <summary>
		/// Every property casts Resource to GMSwitchOptions, so the resource passed here has to be
		/// of that type for them to work.
		/// </summary>
		public GMSwitchOptionsAdapter(ResourceBase _res) : base(_res)
		{ }
	}
}
