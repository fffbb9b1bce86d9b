namespace SolbeTec.Plugins.IncludedFilesEditor.Hotkeys {
    /// <summary>Collection of hotkey names that are specific to Studio.</summary>
    public static class HotkeyNames
    {
        // Using nameof() causes a build warning about (publicly) referencing an internal field, so we'll just store the strings as constants instead.
        // Note: If these values are changed, be sure to update 'default-hotkeys.json' in the plugin's 'macinit' directory to refer to the new names!

        /// <summary>Hotkey name for opening the selected include file.</summary>
        public const string OpenIncludedFiles = "Open Included Files";

        /// <summary>Hotkey name for opening current include file in explorer/finder.</summary>
        public const string OpenInExplorer = "IncludedFiles.OpenInExplorer";
    }
}
