namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>The Feather settings' highlighting block (kept under "cloud.Feather Settings.Highlighting").</summary>
public sealed class HighlightingSettings
{
}
