using System;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// <para>Options that can be used in the regular expression.</para>
/// </summary>
[Flags]
public enum OnigRegexOptions
{
    /// <summary>
    /// The default regular expression options.
    /// </summary>
    None = 0,

    /// <summary>
    /// Specifies case-insensitive mode.
    /// </summary>
    IgnoreCase = 1,

    /// <summary>
    /// Specifies free-spacing mode. In free-spacing mode, unescaped whitespace characters are removed from the pattern, and a '#' begins a comment.
    /// </summary>
    Extend = (1 << 1),

    /// <summary>
    /// Specifies multi-line mode.
    /// </summary>
    Multiline = (1 << 2),

    /// <summary>
    /// Specifies single-line mode.
    /// </summary>
    Singleline = (1 << 3),

    /// <summary>
    /// Finds the longest matching result for a matching pattern.
    /// </summary>
    FindLongest = (1 << 4),

    /// <summary>
    /// Does not match alternatives and repeat subexpression of choice of empty string alternatives and optional quantifier empty string.
    /// </summary>
    FindNotEmpty = (1 << 5),

    /// <summary>
    /// match '.' to all the unicode newlines.
    /// </summary>
    NegateSingleline = (1 << 6),

    /// <summary>
    /// don't capture groups when match.
    /// </summary>
    DontCaptureGroup = (1 << 7),

    /// <summary>
    /// callback each time a group is opened.
    /// </summary>
    CaptureGroup = (1 << 8),

    /// <summary>
    /// starting position is not begin of line.
    /// </summary>
    NotBOL = (1 << 9),

    /// <summary>
    /// end position is not end of line.
    /// </summary>
    NotEOL = (1 << 10),

    /// <summary>
    /// POSIX API capture option - returns region instead of captures.
    /// </summary>
    PosixRegion = (1 << 11),

    /// <summary>
    /// Validate a UTF-8 string.
    /// </summary>
    CheckValidity = (1 << 12),

    /// <summary>
    /// Ignores case folding Ascii only.
    /// </summary>
    IgnorecaseIsAscii = (1 << 13),

    /// <summary>
    /// Matches only ASCII codes to \w, \W.
    /// </summary>
    WordIsAscii = (1 << 14),

    /// <summary>
    /// Matches only ASCII codes to \d, \D.
    /// </summary>
    DigitIsAscii = (1 << 15),

    /// <summary>
    /// Matches only ASCII codes to \s, \S.
    /// </summary>
    SpaceIsAscii = (1 << 16),

    /// <summary>
    /// Matches only ASCII codes to POSIX [[:XXXXX:]].
    /// </summary>
    PosixIsAscii = (1 << 17),

    /// <summary>
    /// Extended Grapheme Cluster boundary as text segment.
    /// </summary>
    TextSegmentExtendedGraphemeCluster = (1 << 18),

    /// <summary>
    /// Word boundary as text segment.
    /// </summary>
    TextSegmentWord = (1 << 19),

    /// <summary>
    /// Begin string not matched with this flag.
    /// </summary>
    NotBeginString = (1 << 20),

    /// <summary>
    /// End string not matched with this flag.
    /// </summary>
    NotEndString = (1 << 21),

    /// <summary>
    /// Begin position not matched with this flag.
    /// </summary>
    NotBeginPosition = (1 << 22),
}
