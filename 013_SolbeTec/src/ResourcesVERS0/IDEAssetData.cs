using System.Collections.Generic;

namespace SolbeTec.Resources
{
    /// <summary>What the IDE shows for an asset type: its icon (a file, or an icon-font glyph) and the command that edits it.</summary>
    public class ResourceAssetData
    {
        public string iconPath { get; init; }
        public string fontIcon { get; init; }
        public string defaultEditorCommand { get; init; }
    }

    /// <summary>The IDE's asset types by resource type name ("GMScript"): code assets open in the code editor.</summary>
    public static class IDEAssetData
    {
        private static readonly Dictionary<string, ResourceAssetData> ms_data = new Dictionary<string, ResourceAssetData>
        {
            ["GMScript"] = new ResourceAssetData { fontIcon = "[\"asset_type_icon_font\", \"AT_icon_scripts\"]", defaultEditorCommand = "open_script_editor" },
            ["GMObject"] = new ResourceAssetData { fontIcon = "[\"asset_type_icon_font\", \"AT_icon_objects\"]", defaultEditorCommand = "open_script_editor" },
            ["GMShader"] = new ResourceAssetData { fontIcon = "[\"asset_type_icon_font\", \"AT_icon_shaders\"]", defaultEditorCommand = "open_script_editor" },
            ["GMNotes"] = new ResourceAssetData { fontIcon = "[\"asset_type_icon_font\", \"AT_icon_notes\"]", defaultEditorCommand = "open_script_editor" },
            ["GMRoom"] = new ResourceAssetData { fontIcon = "[\"asset_type_icon_font\", \"AT_icon_rooms\"]" },
        };

        public static ResourceAssetData GetData(string _resourceType) => _resourceType != null && ms_data.TryGetValue(_resourceType, out var data) ? data : null;

        public static ResourceAssetData GetData<T>() where T : ResourceBase => GetData(typeof(T).Name);
    }
}
