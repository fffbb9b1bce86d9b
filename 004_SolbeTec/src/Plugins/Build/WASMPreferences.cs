/*
 * Serializable machine preference holding the WASM SDK folder path, shown as a folder-picker text
 * field, with a macro-expanded default set by the constructor.
 */
using System.Runtime.Serialization;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;


namespace SolbeTec.Plugins.Build
{
	[DataContract]
	class WASMPreferences
	{
		[DataMember]
		[Prefs("machine.Platform Settings.wasm.sdk_dir", "WASM SDK Directory", "Preferences_wasm_sdk_dir", ePrefType.text_path, "selectFolder")]
		public string sdk_dir { get; set; }

		public WASMPreferences()
		{
			sdk_dir = MacroExpansion.Expand("C:/source/emsdk");
		}
	}
}
