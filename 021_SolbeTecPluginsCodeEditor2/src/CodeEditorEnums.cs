namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// Starts at 1, so default(0) is not a valid side.
/// </summary>
public enum eCodeEditorSnappableWidgetOrientation
{
    Top = 1,
    Right = 2,
    Bottom = 3,
    Left = 4
}

public enum eIndentMode
{
    None = 0,
    Keep = 1,
    Braces = 2,
    Full = 3,
    /// <summary>Indents with tabs only.</summary>
    AllTabs = 4,
    /// <summary>Indents with spaces, and tabs past them.</summary>
    SpacesIndentTabs = 5
}

/// <summary>
/// Bar is the plain scrollbar and the others select a minimap size.
/// </summary>
public enum eScrollBarMode
{
    Bar = 0,
    SmallMap = 1,
    MediumMap = 2,
    LargeMap = 3
}

public enum eTabType
{
    Space = 0,
    Tab = 1
}
