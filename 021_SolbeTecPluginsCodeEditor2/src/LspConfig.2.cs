/*
 * Holds one language-server configuration as init-only properties, grouped under a JSON properties
 * heading, covering naming, version, scopes, launch settings, files to copy and asset template
 * settings. ToString formats a one-line summary of the main values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace SolbeTec.Plugins.CodeEditor2
{
    public sealed class LspConfig
    {
        // ===========================================================================
        // JSON Properties
        // ===========================================================================

        public string Name { get; init; }
        public Version Version { get; init; }
        public List<string> Scopes { get; init; }

        public LspConfigLaunchType Type { get; init; }
        public string Path { get; init; }
        public string[] Paths { get; init; }
        public string Args { get; init; }
        public bool WorkspaceRelativeUris { get; init; }
        public LogLevel LogLevel { get; init; }

        public string[] CopyToProjectRoot { get; init; }

        public string AssetsResourceTemplatesDir { get; init; }
        public string AssetsResourceTemplateFilename { get; init; }
        public string[] AssetsResourceTypeWhitelist { get; init; }

        public override string ToString()
        {
            var version = Version?.ToString() ?? "0.0.0";
            var name = !string.IsNullOrEmpty(Name) ? Name : Path;
            // A missing Version prints as v0.0.0, an empty Name falls back to Path, and null
            // Scopes prints as empty parentheses.
            return $"LspConfig - \"{name}\" : v{version} - {Type} - \"{Path}\" \"{Args}\" ({string.Join(", ", Scopes ?? new List<string>())})";
        }
    }
}
