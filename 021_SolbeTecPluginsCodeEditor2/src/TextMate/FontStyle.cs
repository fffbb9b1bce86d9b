/*
 * Bit flags for text styles that can be combined; Unset is its own bit, separate from None.
 */
using System;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

[Flags]
public enum FontStyle
{
    None = 0,

    Bold = 1,
    Italic = 2,
    Underline = 4,
    Strikethrough = 8,

    Unset = 16
}
