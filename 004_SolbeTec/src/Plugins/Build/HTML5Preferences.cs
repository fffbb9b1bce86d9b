/*
 * Holds the HTML5 platform preferences. The string constants are preference keys. Each property
 * carries a DataMember attribute for serialization and a Prefs attribute that binds it to the same
 * key, with a label, an identifier and a value type. The constructor supplies the values used when
 * nothing else is set. The device editor reads the webserver port, address and allowed-IP defaults
 * through these constants, both when it fills new rows and through Preferences.html5_preferences.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
	class HTML5Preferences
	{
		/// <summary>
		/// Each constant repeats the literal key in its property's Prefs attribute, so a change
		/// must be made in both places or lookups by constant will miss the property.
		/// </summary>
		public const string Html5Obfuscate = "machine.Platform Settings.HTML5.obfuscate";
		public const string Html5PrettyPrint = "machine.Platform Settings.HTML5.pretty_print";
		public const string Html5RemoveUnusedFunctions = "machine.Platform Settings.HTML5.remove_unused_ff";
		public const string Html5ObfuscateDebugRename = "machine.Platform Settings.HTML5.debug_rename";
		public const string Html5ObfuscateConditionalCompilation = "machine.Platform Settings.HTML5.confitional_compilation";
		public const string Html5ObfuscateKeepJSDoc = "machine.Platform Settings.HTML5.keep_jsdoc";
		public const string Html5Verbose = "machine.Platform Settings.HTML5.verbose";
		public const string DefaultPackagingChoice = "machine.Platform Settings.HTML5.choice";
		public const string DefaultWebserverPort = "machine.Platform Settings.HTML5.default_webserver_port";
		public const string DefaultWebAddress = "machine.Platform Settings.HTML5.default_web_address";
		public const string DefaultAllowedIPs = "machine.Platform Settings.HTML5.default_allowed_ips";
		public const string Html5RunnerPath = "machine.Platform Settings.HTML5.runner_path";

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.obfuscate", 100, "Obfuscate", "html5_obfuscate", ePrefType.boolean, false, false)]
		public bool obfuscate { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.pretty_print", 110, "Pretty Print", "html5_pretty_print", ePrefType.boolean, false, false)]
		public bool pretty_print { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.remove_unused_ff", 120, "Remove Unused Functions", "html5_remove_unused_functions", ePrefType.boolean, false, false)]
		public bool remove_unused_ff { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.debug_rename", 130, "Enable Obfuscation Rename For Debug", "ggs_obfuscate_debug_rename", ePrefType.boolean)]
		public bool debug_rename { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.confitional_compilation", 140, "Enable Obfuscation Conditional Compilation", "ggs_obfuscate_conditional_compilation", ePrefType.boolean)]
		public bool conditional_compilation { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.keep_jsdoc", 150, "Enable Obfuscation Keeping JSDoc", "ggs_obfuscate_keep_jsdoc", ePrefType.boolean)]
		public bool keep_jsdoc { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.verbose", 160, "Verbose", "html5_verbose", ePrefType.boolean, false, false)]
		public bool verbose { get; set; }

		/// <summary>
		/// This and the following Prefs attributes take no numeric argument after the key, unlike
		/// the boolean entries above.
		/// </summary>
		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.choice", "Automatic Packaging Choice", "html5_package_default_type", ePrefType.Enum, false, false)]
		public Preferences.HTML5PackageChoice default_packaging_choice { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.default_webserver_port", "Default Webserver Port", "html5_default_webserver_port", ePrefType.text_int, false, false)]
		public int default_webserver_port { get; set; }

		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.default_web_address", "Default Webserver Address", "html5_default_web_address", ePrefType.text_string, false, false)]
		public string default_web_address { get; set; }


		[DataMember]
		[Prefs("machine.Platform Settings.HTML5.default_allowed_ips", "Default Webserver Allowed IPs", "html5_default_allowed_ips", ePrefType.text_multiline, false, false)]
		public string default_allowed_ips { get; set; }

		/// <summary>
		/// runner_path has no DataMember attribute, unlike every other property here.
		/// </summary>
		[Prefs("machine.Platform Settings.HTML5.runner_path", "Path to HTML5 Runner", null, ePrefType.text_filename, "HTML5 Runner", "folder:_GameMaker.js;*.zip")]
		public string runner_path { get; set; }

		// Defaults
		public HTML5Preferences()
		{
			// debug_rename, conditional_compilation and keep_jsdoc are not assigned here, so they
			// start as false, the C# default for bool.
			default_packaging_choice = Preferences.HTML5PackageChoice.HTML5Package_Show;
			// This port, along with the address and allowed IPs below, is what AddNewDevice fills
			// into a fresh device row when no other preference value applies.
			default_webserver_port = 51264;
			default_allowed_ips = "0.0.0.0/0";
			default_web_address = "http://127.0.0.1";
			runner_path = "${html5_runner_path}";
			obfuscate = true;
			pretty_print = false;
			remove_unused_ff = true;
			verbose = false;
		}
	}
}
