namespace SolbeTec.Plugins.CodeEditor2.Buffer;

/// <summary>
/// Describes a text change.
/// </summary>
public class TextChangeInfo
{
    /// <summary>
    /// The start of the change.
    /// </summary>
    public int LineFrom = -1;
    /// <summary>
    /// The end of the change.
    /// </summary>
    public int LineTo = -1;

    /// <summary>
    /// The line delta between <see cref="LineFrom"/> and <see cref="LineTo"/>.
    /// </summary>
    public int LineDelta = 0;

    /// <returns>Whether a change actually happened.</returns>
    public bool Changed() => LineFrom >= 0;
}
