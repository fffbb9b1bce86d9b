namespace SolbeTec.Plugins.CodeEditor2;

public enum LspDocumentSyncKind
{
    /// <summary>
    /// The numbers follow the LSP TextDocumentSyncKind values, so they must not change.
    /// </summary>
    None = 0, // No Sync
    Full = 1, // Full Sync (send all text per change)
    Incremental = 2 // Incremental Sync (send ranges of text per change (we don't always publish full text))
}

/// <summary>
/// Numbered like the LSP severities; 0 is not an LSP value.
/// </summary>
public enum DocumentDiagnosticSeverity
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,

    /// <summary>
    /// Error
    /// </summary>
    Error = 1,

    /// <summary>
    /// non-critical warning
    /// </summary>
    Warn = 2,

    /// <summary>
    /// Information
    /// </summary>
    Suggestion = 3,
}
