using System.Collections.Generic;

namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// The severity the user gave each lint message (by its code), kept under "cloud.Feather Settings.Message
/// Severity" and sent to the language server with the Feather settings.
/// </summary>
public sealed class LintDatabase : Dictionary<string, LintType>
{
}
