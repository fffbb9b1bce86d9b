/*
 * Declares machine-level OperaGX platform preferences: the SDK folder, webserver port, web
 * address, allowed IPs and automatic packaging choice. They are serialised through the data
 * contract and exposed through Prefs attributes, and the constructor supplies the defaults used
 * before any stored value is applied.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    [DataContract]
    class OperaGXPreferences
    {
        /// <summary>
        /// The key constants feed the Prefs attributes below, so each key string is written once
        /// and can also be used by name elsewhere.
        /// </summary>
        public const string DefaultWebserverPort = "machine.Platform Settings.operagx.default_webserver_port";
        public const string DefaultWebAddress = "machine.Platform Settings.operagx.default_web_address";
        public const string DefaultAllowedIPs = "machine.Platform Settings.operagx.default_allowed_ips";
        public const string DefaultPackagingChoice = "machine.Platform Settings.operagx.default_package_choice";


        public OperaGXPreferences ()
        {
            //default values
            sdk_dir = MacroExpansion.Expand(@"C:/source/emsdk");
            default_webserver_port = 51264;
            default_allowed_ips = "0.0.0.0/24";
            default_web_address = "http://127.0.0.1";
            default_packaging_choice = Preferences.OperaGXPackageChoice.OperaGXPackage_Show;
        }

        [DataMember]
        [Prefs("machine.Platform Settings.operagx.sdk_dir", 10, "OperaGX SDK Directory", "Preferences_operagx_sdk_dir", "operagx-yyc", ePrefType.text_path, "selectFolder")]
        public string sdk_dir { get; set; }


        /// <summary>
        /// The port, address and allowed-IPs entries reuse html5 localisation keys and sort at
        /// orders 20, 30 and 40 after the SDK folder at 10.
        /// </summary>
        [DataMember]
        [Prefs(DefaultWebserverPort, 20, "Default Webserver Port", "html5_default_webserver_port", ePrefType.text_int, false, false)]
        public int default_webserver_port { get; set; }

        [DataMember]
        [Prefs(DefaultWebAddress, 30, "Default Webserver Address", "html5_default_web_address", ePrefType.text_string, false, false)]
        public string default_web_address { get; set; }

        [DataMember]
        [Prefs(DefaultAllowedIPs, 40, "Default Webserver Allowed IPs", "html5_default_allowed_ips", ePrefType.text_string, false, false)]
        public string default_allowed_ips { get; set; }

        /// <summary>
        /// Unlike the entries above, the packaging entry's Prefs attribute passes no order number.
        /// </summary>
        [DataMember]
        [Prefs(DefaultPackagingChoice, "Automatic Packaging Choice", "operagx_package_default_type", ePrefType.Enum, false, false)]
        public Preferences.OperaGXPackageChoice default_packaging_choice { get; set; }
    }
}
