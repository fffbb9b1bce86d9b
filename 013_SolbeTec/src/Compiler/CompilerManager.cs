using System.Collections.Generic;

namespace SolbeTec.Compiler
{
    /// <summary>The languages (grammar scopes) the compiler takes each code asset type's code in.</summary>
    public static class CompilerManager
    {
        public static IReadOnlyDictionary<string, string[]> ValidAssetScopes { get; } = new Dictionary<string, string[]>
        {
            ["GMScript"] = new[] { "source.gml", "source.js" },
            ["GMObject"] = new[] { "source.gml", "source.js" },
            ["GMEvent"] = new[] { "source.gml", "source.js" },
            ["GMRoom"] = new[] { "source.gml", "source.js" },
            ["GMRInstance"] = new[] { "source.gml", "source.js" },
            ["GMShader"] = new[] { "source.glsl", "source.hlsl" },
        };

        private static readonly Dictionary<string, CompilerInfo> ms_compilers = new Dictionary<string, CompilerInfo>();

        /// <summary>The native compilers (toolchains) the IDE knows for this OS, by id: this IDE ships none (its games build through the build tool and the runtime).</summary>
        public static Dictionary<string, CompilerInfo> GetCompilersForCurrentOS() => new Dictionary<string, CompilerInfo>(ms_compilers);
    }

    public class CompilerInfo
    {
        public CompilerConfig Config { get; set; }
    }

    public class CompilerConfig
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}
