// Stand-in for the Feather GML engine: the runtime hooks its host (the language server) plugs into,
// and its settings.
namespace DalroMex.Feather
{
    public interface IFeatherSettings
    {
        bool CompactTooltips { get; }
        int MaxStructFieldCount { get; }
    }

    public interface IFeatherRuntime
    {
        FeatherProject Project { get; }
        IFeatherSettings Settings { get; }
        bool IsEnabled { get; }
        bool IsLspEnvironment { get; }
        void ParseContext(ResourceContext context);
    }

    public static class FeatherRuntime
    {
        private static IFeatherRuntime runtime;

        public static void Initialize(IFeatherRuntime host) => runtime = host;

        public static FeatherProject Project => runtime?.Project;

        /// <summary>Asks the host to re-parse a context (after its text changed).</summary>
        public static void ParseContext(ResourceContext context) => runtime?.ParseContext(context);

        public static IFeatherSettings Settings => runtime?.Settings ?? Config.FeatherSettings.Default;
    }
}

namespace DalroMex.Feather.Config
{
    /// <summary>The client's "Feather" settings block (defaults as the IDE's own, 021 FeatherSettings).</summary>
    public sealed class FeatherSettings : IFeatherSettings
    {
        public static readonly FeatherSettings Default = new();

        public object LintRule { get; set; }
        public object NamingRule { get; set; }
        public int MaxStackDepth { get; set; } = 100;
        public bool UseStrictTypes { get; set; }
        public bool IgnoreRoomInstances { get; set; }
        public bool CompactTooltips { get; set; }
        /// <summary>How many fields a struct's hover lists; negative for all.</summary>
        public int MaxStructFieldCount { get; set; } = 5;
    }
}
