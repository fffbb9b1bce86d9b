/*
 * Defines the package manager's machine-level preferences, each a string property whose Prefs
 * attribute carries its preference id, label key and editor type. The constructor replaces an
 * empty install directory with a per-build default under the user profile. PackageSourceStrings
 * supplies the names shown in the default-source combobox, with "GM Tools" first when that source
 * exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using SolbeTec.Core;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager
{
	public class PackageManagerPrefs
	{
		/// <summary>
		/// Every id constant below begins with this prefix.
		/// </summary>
		public const string PMPredIdPrefix = "machine.PackageMan.";
		
		public const string PackagesInstallPathId = "machine.PackageMan.packagesInstallPath";
		
		public const string PackagesRemoteId = "machine.PackageMan.packagesRemote";

		public const string PackagesRemoteSearchPath = "machine.PackageMan.packagesRemoteSearchPath";

		public const string DefaultSourcePreference = "machine.PackageMan.DefaultSource";

		public const string RegistryConfigUrlId = "machine.PackageMan.RegistryConfigUrl";
		
		// SolbeTec.Plugins.PackageManager.PackageManagerPrefs
		[Core.Utils.Preferences.Prefs( PackagesInstallPathId, 3, "Packages Install Directory", "packageman_packageInstallDir", Core.Utils.Preferences.ePrefType.text_path, new object[] { "selectFolder" } )]
		public string packagesInstallDir { get; set; } = "";
		
		[Core.Utils.Preferences.Prefs( PackagesRemoteId, 5, "Registry", "packageman_defaultRemote", Core.Utils.Preferences.ePrefType.text_string, new object[] { } )]
		public string packageRemote { get; set; } = "http://registry.example/";

		[Core.Utils.Preferences.Prefs( PackagesRemoteSearchPath, 5, "Registry", "packageman_defaultRemoteSearchPath", Core.Utils.Preferences.ePrefType.text_string, new object[] { } )]
		public string packageRemoteSearchPath { get; set; } = "-/verdaccio/data/packages";

		/// <summary>
		/// The literal id equals DefaultSourcePreference, and the combobox reads its options from
		/// PackageSourceStrings.StringArray, passed here by type.
		/// </summary>
		[Core.Utils.Preferences.Prefs( "machine.PackageMan.DefaultSource", 12, "Default Package Source to open", "packageman_defaultPackageSource", Core.Utils.Preferences.ePrefType.combobox_string_array, new object[] { typeof(PackageSourceStrings) } )]
		public string defaultSource { get; set; } = "GM Tools";
		
		
		/// <summary>
		/// The literal id equals RegistryConfigUrlId; an empty value is the default.
		/// </summary>
		[Core.Utils.Preferences.Prefs("machine.PackageMan.RegistryConfigUrl", 6, "Registry Config", "packageman_registryConfigUrl", Core.Utils.Preferences.ePrefType.text_string, new object[] { })]
		public string registryConfigUrl { get; set; } = "";
		
		/// <summary>
		/// The property initializer has already set packagesInstallDir to "", so every new instance
		/// starts with the build-specific default directory.
		/// </summary>
		public PackageManagerPrefs()
		{
			if(string.IsNullOrEmpty(packagesInstallDir))
				packagesInstallDir = GetIDEVersionPackageInstallDirectory();
		}
		
		/// <summary>
		/// Example: a Beta build gives "&lt;user profile&gt;/gmpm-beta" and a Public build gives
		/// "&lt;user profile&gt;/gmpm"; Alpha and any unlisted build type both get the "-dev"
		/// suffix.
		/// </summary>
		private static string GetIDEVersionPackageInstallDirectory()
		{
			string userProfileDir = Environment.GetFolderPath( Environment.SpecialFolder.UserProfile );
			var buildType = IDE.GetIDEBuildType();

			string suffix = buildType switch
			{
				IDE.eBuildType.eBuildType_Public => "",
				IDE.eBuildType.eBuildType_LTS => "-lts",
				IDE.eBuildType.eBuildType_Beta => "-beta",
				IDE.eBuildType.eBuildType_Alpha => "-dev",
				_ => "-dev"
			};

			string dir = "gmpm" + suffix;
			return Path.Combine( userProfileDir, dir );
		}
	}

	public class PackageSourceStrings
	{
		public string[] StringArray => GetPackageSourceNames();

		/// <summary>
		/// Example: sources named [A, GM Tools, B] give [GM Tools, A, B]. With no "GM Tools" source
		/// the original order is kept, and if several share that name only the first one found is
		/// moved to the front.
		/// </summary>
		private string[] GetPackageSourceNames()
		{
			var orderedSourceNames = new List<string>();
			var gmToolsSource = PackageMan.PackageSources.FirstOrDefault( source => source.Name == "GM Tools" );
			if ( gmToolsSource != null )
				orderedSourceNames.Add( gmToolsSource.Name );
			
			foreach( var source in PackageMan.PackageSources )
			{
				// This compares references, so only the exact instance already added is skipped;
				// when gmToolsSource is null, no source is skipped.
				if( source == gmToolsSource ) continue;
				orderedSourceNames.Add( source.Name );
			}

			return orderedSourceNames.ToArray();
		}
	}
}
