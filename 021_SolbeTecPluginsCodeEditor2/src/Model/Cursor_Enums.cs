namespace SolbeTec.Plugins.CodeEditor2.Model;

/// <summary>
/// Box selects a rectangular column selection rather than line-based selection.
/// </summary>
public enum eCursorMode
{
    None,
    Line,
    Box,
    /// <summary>Whole tokens (words) at a time, as a Ctrl-click selects.</summary>
    Token,
}

/// <summary>
/// Sets how the view scrolls when the cursor moves.
/// </summary>
public enum eCursorMoveType
{
    Default,
    MaintainViewOffset,
    CentreInView,
    ViewTop,
}
