/*
 * Exposes the Switch 2 platform options to the inspector and preferences system, and tidies the
 * project's nmeta file. Each property forwards get and set straight to the wrapped
 * GMSwitch2Options resource. Its attributes supply the inspector name key, tooltip key and a
 * number, plus the preference path, display text, type and listed values. ReviseNMetaFiles reads
 * the nmeta file named by option_switch2_project_nmeta and copies the icons and documents it
 * references so they sit beside it under plain names. It then rewrites the matching XML nodes and
 * saves the file only when a node changed.
 */
using System;
using System.Xml;
using System.Text;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Inspector;
using SolbeTec.FileAPI;

namespace Build.Resources
{
	public class GMSwitch2OptionsAdapter : SolbeTec.Resources.GMOptionsAdapter
	{
		#region General
		/// <summary>
		/// Holds the nmeta path, which may contain macros; ReviseNMetaFiles expands it before
		/// touching the file.
		/// </summary>
		[Inspectable( "option_switch2_project_nmeta", "Inspector_Tooltip_option_switch2_project_nmeta", 18, IsLocalised = false ), Prefs( "game.Switch2.General.nmeta", Int32.MaxValue, "", "ggs_authoring", ePrefType.text_id, new object[] { } )]
		public string option_switch2_project_nmeta
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_project_nmeta; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_project_nmeta = value; }
		}
		[Inspectable( "option_switch2_enable_npln_libraries", "Inspector_Tooltip_option_switch2_enable_npln_libraries", 29, IsLocalised = false ), Prefs( "game.Switch2.General.Requirements.requires_npln", Int32.MaxValue, "Enable NPLN libraries", "ggs_requires_npln", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_enable_npln_libraries
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_enable_npln_libraries; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_enable_npln_libraries = value; }
		}
		#endregion
		#region Graphics
		[Inspectable( "option_switch2_interpolate_pixels", "Inspector_Tooltip_option_switch_interpolate_pixels", 40, IsLocalised = false ), Prefs( "game.Switch2.Graphics.Options.interpolate_pixels", Int32.MaxValue, "Interpolate colours between pixels", "ggs_interpolate_pixels", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_interpolate_pixels
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_interpolate_pixels; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_interpolate_pixels = value; }
		}
		[Inspectable( "option_switch2_scale", "Inspector_Tooltip_option_switch2_scale", 51, IsLocalised = false ), Prefs( "game.Switch2.Graphics.Options.scale", Int32.MaxValue, "Scaling", "ggs_scaling", ePrefType.Enum, new object[] { "ggs_graphics_scale_keepaspectratio", "ggs_graphics_scale_fullscale" } )]
		public int option_switch2_scale
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_scale; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_scale = value; }
		}
		/// <summary>
		/// The texture page value is kept as a string, and its Prefs list offers "switch" alongside
		/// explicit sizes from 256x256 up to 16384x16384.
		/// </summary>
		[Inspectable( "option_switch2_texture_page", "Inspector_Tooltip_option_switch2_texture_page", 62, IsLocalised = false ), Prefs( "game.Switch2.Graphics.Options.texture_page", Int32.MaxValue, "Texture Page Size", "ggs_texturepage_size", ePrefType.text_int, new object[] { "switch", "256x256", "512x512", "1024x1024", "2048x2048", "4096x4096", "8192x8192", "16384x16384" } )]
		public string option_switch2_texture_page
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_texture_page; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_texture_page = value; }
		}
		[Inspectable( "option_switch_gfx2_mem_mb", "Inspector_Tooltip_option_switch2_gfx_mem_mb", 71, IsLocalised = false ), Prefs( "game.Switch2.Graphics.Options.gfx_mem_mb", Int32.MaxValue, "GFX Mem MB", "ggs_gfx_mem_mb", ePrefType.text_int, new object[] { "32", "4095" } )]
		public int option_switch2_gfx_mem_mb
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_gfx_mem_mb; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_gfx_mem_mb = value; }
		}
		
		#endregion
		#region Packaging

		[Inspectable( "option_switch2_check_nsp_publish_errors", "Inspector_Tooltip_option_switch2_check_nsp_publish_errors", 82, IsLocalised = false ), Prefs( "game.Switch2.Packaging.check_nsp_publish_errors", Int32.MaxValue, "Check for NSP Publishing Errors", "ggs_check_publishing_errors", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_check_nsp_publish_errors
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_check_nsp_publish_errors; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_check_nsp_publish_errors = value; }
		}
		[Inspectable( "option_switch2_enable_fileaccess_checking", "Inspector_Tooltip_option_switch2_enable_fileaccess_checking", 93, IsLocalised = false ), Prefs( "game.Switch2.Packaging.enable_fileaccess_checking", Int32.MaxValue, "Enable File Access Checking", "ggs_enable_file_access_checking", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_enable_fileaccess_checking
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_enable_fileaccess_checking; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_enable_fileaccess_checking = value; }
		}
		#endregion
		#region Images
		[Inspectable( "option_switch2_splash_screen", "Inspector_Tooltip_option_switch2_splash_screen", 104, IsLocalised = false ), Prefs( "game.Switch2.Images.splash_screen", Int32.MaxValue, "Splash Screen", "ggs_splash_screen", ePrefType.image_path, new object[] { -1, -1, "splash.png" } )]
		public string option_switch2_splash_screen
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_splash_screen; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_splash_screen = value; }
		}
		[Inspectable( "option_switch2_use_splash", "Inspector_Tooltip_option_switch2_use_splash", 115, IsLocalised = false ), Prefs( "game.Switch2.Images.display_splash", Int32.MaxValue, "Display Splash Screen", "ggs_use_splash_screen", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_use_splash
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_use_splash; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_use_splash = value; }
		}
		#endregion
		#region Debugging
		/// <summary>
		/// This option's preference key lives under game.Switch2.Packaging, beside the packaging
		/// options, even though it sits in the Debugging region.
		/// </summary>
		[Inspectable( "option_switch2_allow_debug_output", "Inspector_Tooltip_option_switch2_allow_debug_output", 126, IsLocalised = false ), Prefs( "game.Switch2.Packaging.allow_debug_output", Int32.MaxValue, "Enable Debug Output in package", "ggs_enable_package_debug_output", ePrefType.boolean, new object[] { } )]
		public bool option_switch2_allow_debug_output
		{
			get { return ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_allow_debug_output; }
			set { ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_allow_debug_output = value; }
		}
		#endregion

		/// <summary>
		/// Checks nmeta files for mssing resources
		/// </summary>
		public void ReviseNMetaFiles()
		{
			// Set whenever an XML node is rewritten, and only then is the file saved at the end,
			// so an nmeta file that needs no change is left untouched on disk.
			bool m_Modified = false;

			string nmetaFile = MacroExpansion.Expand( ( Resource as SolbeTec.Resources.GMSwitch2Options ).option_switch2_project_nmeta );
			// The path is macro-expanded first so that it names a real file, and any result from
			// the existence check other than OK makes the method return without doing anything.
			if (SolbeTec.FileAPI.FileSystem.FileExists(nmetaFile).wait() != Core.CoreOS.FileAPI.FileError.OK)
			{
				// file doesn't exist
				return;
			}

			// Need to clean the XML file to remove any \r and \n's outside of text fields.

			// read the file.
			string[] lines = System.IO.File.ReadAllLines( nmetaFile );
			// Lines are appended with no separator, so the whole file becomes one string with its
			// line breaks removed.
			StringBuilder output = new StringBuilder();

			foreach( string str in lines )
			{
				// A line is dropped only when it contains both DOCTYPE and DTD; every other line
				// is kept.
				if( ( str.Contains( "DOCTYPE" ) == false ) || ( str.Contains( "DTD" ) == false ) )
				{
					output.Append( str );
				}
			}

			string cleanedString = output.ToString();

			// Comments are skipped and any DTD still in the text is ignored rather than processed,
			// so the parse does not depend on the declared DTD.
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.DtdProcessing = DtdProcessing.Ignore;

			using ( System.IO.MemoryStream stream = new System.IO.MemoryStream( Encoding.UTF8.GetBytes( cleanedString ) ) )
			{
				using ( XmlReader reader = XmlReader.Create( stream, settings ) )
				{
					// read in the elements

					XmlDocument xDoc = new XmlDocument();
					// With no resolver set, the document resolves no external resources while
					// loading.
					xDoc.XmlResolver = null;
					xDoc.Load( reader );


					// Relative paths in the nmeta file are resolved against this directory, and
					// every copy below lands in it.
					string nmetaFileDir = FileAPIPath.GetDirectoryName( nmetaFile );

					string LegalEntryAssetPath = string.Empty;
					string HTMLPath = string.Empty;
					string AccessiblePath = string.Empty;
					string FilterPath = string.Empty;

					// Each of the four Application paths is optional: a missing node leaves its
					// string empty, and the matching block further down is skipped.
					XmlNode legacyInfoFileNode = xDoc.SelectSingleNode( "/NintendoSdkMeta/Application/LegalInformationFilePath" );
					if( legacyInfoFileNode != null )
						LegalEntryAssetPath = legacyInfoFileNode.InnerText;

					XmlNode htmlPathNode = xDoc.SelectSingleNode( "/NintendoSdkMeta/Application/HtmlDocumentPath" );
					if( htmlPathNode != null )
						HTMLPath = htmlPathNode.InnerText;

					XmlNode accUrlFileNode = xDoc.SelectSingleNode( "/NintendoSdkMeta/Application/AccessibleUrlsFilePath" );
					if( accUrlFileNode != null )
						AccessiblePath = accUrlFileNode.InnerText;

					XmlNode filterDescFilePathNode = xDoc.SelectSingleNode( "/NintendoSdkMeta/Application/FilterDescriptionFilePath" );
					if( filterDescFilePathNode != null )
						FilterPath = filterDescFilePathNode.InnerText;

					// check the icon nodes
					XmlNodeList iconNodes = xDoc.SelectNodes( "/NintendoSdkMeta/Application/Icon" );
					// Every Icon entry is normalised to a file named after its Language value with
					// a .bmp extension, placed beside the nmeta file.
					foreach( XmlNode iconNode in iconNodes )
					{
						XmlNode iconPathNode = iconNode.SelectSingleNode( "IconPath" );
						XmlNode iconLanguage = iconNode.SelectSingleNode( "Language" );

						// These reads use the IconPath and Language children of the Icon element;
						// their text decides both the source and the new name below.
						string iconString = iconPathNode.InnerText;
						string iconLanguageString = iconLanguage.InnerText;

						string fileName = FileAPIPath.Combine( iconLanguageString + ".bmp" );
						string destPath = FileAPIPath.Combine( nmetaFileDir, fileName );
						// When the referenced icon is missing, the default icon from the switch2
						// folder under base_options_dir is copied in under the new name. Example:
						// Language AmericanEnglish with an absent icons/us.bmp copies the default
						// to AmericanEnglish.bmp and sets IconPath to AmericanEnglish.bmp.
						if( FileSystem.FileExists( FileAPIPath.Combine( nmetaFileDir, iconString ) ).wait() != Core.CoreOS.FileAPI.FileError.OK )
						{
							string optionsPath = FileAPIPath.Combine( "${base_options_dir}", "switch2", "icon.bmp" );

							// the file doesn't exist, so copy the default file and set the path in the nmeta file.
							FileSystem.CopyFile( optionsPath, MacroExpansion.Expand( destPath ), null, null ).wait();
							iconPathNode.InnerText = fileName;
							m_Modified |= true;
						}
						else if( fileName != iconString )
						{
							//name of the file is different, therefore copy the file with the new name...
							FileSystem.CopyFile( FileAPIPath.Combine( nmetaFileDir, iconString ), MacroExpansion.Expand( destPath ), null, null ).wait();
							// Points the node at the renamed copy. Example: an existing
							// icons/us.bmp with Language AmericanEnglish is copied to
							// AmericanEnglish.bmp beside the nmeta file, and an IconPath already
							// equal to that name needs no copy.
							iconPathNode.InnerText = fileName;
							m_Modified |= true;
						}
					}


					// check legacy info file
					if( !String.IsNullOrEmpty( LegalEntryAssetPath ) )
					{
						// get the file name...
						string legacyInfoFileName = FileAPIPath.GetFileName( LegalEntryAssetPath );
						string destPath = FileAPIPath.Combine( nmetaFileDir, legacyInfoFileName );
						// Only a path with a directory part is moved. legal/info.zip is copied to
						// info.zip beside the nmeta file and the node is rewritten to info.zip,
						// while a bare info.zip is left as it is.
						if( "" != FileAPIPath.GetDirectoryName( LegalEntryAssetPath ) )
						{
							//file is in a sub directory, therefore copy it next to the nmeta file...
							FileSystem.CopyFile( FileAPIPath.Combine( nmetaFileDir, LegalEntryAssetPath ), MacroExpansion.Expand( destPath ), null, null ).wait();
							legacyInfoFileNode.InnerText = legacyInfoFileName;
							m_Modified |= true;
						}
					}

					// check HTMLPath
					if( !String.IsNullOrEmpty( HTMLPath ) )
					{
						// get the file name...
						string modHTMLDocFileName = FileAPIPath.GetFileName( HTMLPath );
						string destPath = FileAPIPath.Combine( nmetaFileDir, modHTMLDocFileName );
						// Unlike the other paths, the HTML document path names a folder, so the
						// whole directory is copied beside the nmeta file under its last path
						// segment.
						if( "" != FileAPIPath.GetDirectoryName( HTMLPath ) )
						{
							//folder is in a sub directory, therefore copy it next to the nmeta file...
							FileSystem.CopyDirectory( FileAPIPath.Combine( nmetaFileDir, HTMLPath ), MacroExpansion.Expand( destPath ), null, null ).wait();
							htmlPathNode.InnerText = modHTMLDocFileName;
							m_Modified |= true;
						}
					}

					if( !String.IsNullOrEmpty( AccessiblePath ) )
					{
						// get the file name...
						string accessibleFile = FileAPIPath.GetFileName( AccessiblePath );
						string destPath = FileAPIPath.Combine( nmetaFileDir, accessibleFile );
						// Follows the same rule as the legal information path: a path with a
						// directory part is copied beside the nmeta file and the node is cut down
						// to the file name.
						if( "" != FileAPIPath.GetDirectoryName( AccessiblePath ) )
						{
							//file is in a sub directory, therefore copy it next to the nmeta file...
							FileSystem.CopyFile( FileAPIPath.Combine( nmetaFileDir, AccessiblePath ), MacroExpansion.Expand( destPath ), null, null ).wait();
							accUrlFileNode.InnerText = accessibleFile;
							m_Modified |= true;
						}
					}

					if( !String.IsNullOrEmpty( FilterPath ) )
					{
						// get the file name...
						string filterFile = FileAPIPath.GetFileName( FilterPath );
						string destPath = FileAPIPath.Combine( nmetaFileDir, filterFile );
						if( "" != FileAPIPath.GetDirectoryName( FilterPath ) )
						{
							//file is in a sub directory, therefore copy it next to the nmeta file...
							FileSystem.CopyFile( FileAPIPath.Combine( nmetaFileDir, FilterPath ), MacroExpansion.Expand( destPath ), null, null ).wait();
							filterDescFilePathNode.InnerText = filterFile;
							m_Modified |= true;
						}
					}

					// Saving writes the re-serialised document over the original path, so the
					// dropped DOCTYPE lines and any comments skipped on read are not written back.
					if( m_Modified )
					{
						// save out the new nmeta file...
						xDoc.Save( nmetaFile );
					}
				}
			}
		}

		/// <summary>
		/// Passes the resource to the base adapter; every property above casts that Resource to
		/// GMSwitch2Options on each access.
		/// </summary>
		public GMSwitch2OptionsAdapter( SolbeTec.Resources.ResourceBase _res )
			: base( _res )
		{
		}
	}
}
