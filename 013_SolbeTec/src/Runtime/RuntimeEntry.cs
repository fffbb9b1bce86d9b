using SolbeTec.Core.Utils;

namespace SolbeTec.Runtime
{
    /// <summary>The game runtime the IDE builds with: its folder (the runtime_location macro) and version.</summary>
    public class RuntimeEntry
    {
        public string InstallFolder { get; init; }
        public string Version { get; init; }

        public static RuntimeEntry Active => new RuntimeEntry
        {
            InstallFolder = MacroExpansion.Expand("${runtime_location}"),
            Version = MacroExpansion.Expand("${runtime_version}"),
        };
    }
}
