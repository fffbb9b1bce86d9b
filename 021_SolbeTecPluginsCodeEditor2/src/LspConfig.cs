/*
 * Holds one language server's launch and scope settings. All of its properties are init-only, so
 * they are fixed once the object is built, and ToString gives a one-line summary for logs.
 */
using Microsoft.Extensions.Logging;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed class LspConfig
{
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
		// A missing Version prints as "0.0.0".
		var version = Version != null ? Version.ToString() : "0.0.0";
		// The label falls back to Path when Name is null or empty. For example, Name "" with Path
		// "srv" shows "srv".
		var i = !string.IsNullOrEmpty(Name) ? Name : Path;
		return $"LspConfig - \"{i}\" : v{version} - {Type} - \"{Path}\" \"{Args}\" ({string.Join(", ", Scopes)})";
	}
}
