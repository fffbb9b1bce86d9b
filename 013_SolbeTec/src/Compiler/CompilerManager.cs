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
    }
}
