/*
 * Finds caret stops and word bounds within one line of text for editor navigation. Characters fall
 * into three categories: word characters (letters, digits, '_'), whitespace, and everything else.
 * NextTokenIndex and PreviousTokenIndex step over runs of these categories, using a macOS rule on
 * Mac and a Windows rule on all other systems. GetTokenAtPosition instead walks StringInfo text
 * elements, so combining sequences stay whole, and it returns the run around a position together
 * with its bounds. Every method is static and no state is shared between calls.
 */
using System.Globalization;
using Core.CoreOS;
using Core.CoreOS.System;

namespace SolbeTec.Plugins.CodeEditor2.Utility;

/// <summary>
/// Provides utility methods for analyzing and manipulating text tokens based on character categories.
/// </summary>
/// <remarks>The TextUtility class offers static methods to determine token boundaries within a string,
/// supporting platform-specific tokenization rules for letters, digits, whitespace, and other character types. These
/// methods are useful for text editors, tokenizers, or any scenario requiring precise token navigation based on
/// character classification.</remarks>
public class TextUtility
{
    /// <summary>
    /// Counts leading whitespace: "   x" gives 3, an empty string gives 0, and an all-whitespace
    /// string gives its length.
    /// </summary>
    public static int FirstNonWhiteSpaceIndex(string _text)
    {
        var result = 0;

        foreach (var c in _text)
        {
            if (!char.IsWhiteSpace(c))
            {
                break;
            }

            result++;
        }

        return result;
    }

    /// <summary>
    /// Returns the index where the caret lands after moving one token right from _pos.
    /// </summary>
    public static int NextTokenIndex(string _text, int _pos)
    {
        // A position on or past the last character goes to the end, so "ab" with _pos 1 gives 2.
        if (_pos >= _text.Length - 1)
        {
            return _text.Length;
        }

        switch (Platform.OSType)
        {
            case OSType.Windows:
                return WindowsImpl();
            case OSType.Mac:
                return MacOSImpl();
            case OSType.Unknown:
            default:
                return WindowsImpl();
        }

        // Skips runs in falling category order from the start character's category down to word.
        // Starting on whitespace skips the whitespace, then symbols, then a word. For "  .foo bar"
        // at 0 this gives 6.
        int MacOSImpl()
        {
            var currentTokenCategory = GetCharacterCategory(_text[_pos]);

            var i = _pos;
            for (; currentTokenCategory >= 0; currentTokenCategory--)
            {
                SkipCategory(currentTokenCategory);
            }

            return i;

            void SkipCategory(int category)
            {
                while (i < _text.Length)
                {
                    if (GetCharacterCategory(_text[i]) != category)
                    {
                        break;
                    }

                    i++;
                }
            }
        }

        // Skips the run of the starting category plus any whitespace after it. For "foo  bar" at
        // 0, "foo" and both spaces are passed, giving 5.
        int WindowsImpl()
        {
            if (_pos >= _text.Length - 1)
            {
                return _text.Length;
            }

            var startCategory = GetCharacterCategory(_text[_pos]);
            var i = _pos;
            while (i < _text.Length)
            {
                var ch = GetCharacterCategory(_text[i]);
                if (ch == startCategory)
                {
                    i++;
                }
                else if (ch == 2)
                {
                    // -1 matches no category, so after reaching whitespace the loop keeps going
                    // only through whitespace and stops at the next token.
                    startCategory = -1;
                    i++;
                }
                else
                {
                    break;
                }
            }

            return i;
        }
    }

    /// <summary>
    /// Returns the start of the token before _pos, and 0 when _pos is 0 or 1 or the text is at most
    /// one character long.
    /// </summary>
    public static int PreviousTokenIndex(string _text, int _pos)
    {
        if (_pos <= 1 || _text.Length <= 1)
        {
            return 0;
        }

        // Clamping keeps _text[_pos - 1] inside the string.
        if (_pos > _text.Length)
        {
            _pos = _text.Length;
        }

        switch (Platform.OSType)
        {
            case OSType.Windows:
                return WindowsImpl();
            case OSType.Mac:
                return MacOSImpl();
            case OSType.Unknown:
            default:
                return WindowsImpl();
        }

        int MacOSImpl()
        {
            var i = _pos - 1;

            for (var currentTokenCategory = GetCharacterCategory(_text[i]);
                 currentTokenCategory >= 0;
                 currentTokenCategory--)
            {
                SkipCategory(currentTokenCategory);
            }

            // The loop stops one character before the run, so i + 1 is the run's first character.
            return i + 1;

            void SkipCategory(int category)
            {
                while (i >= 0)
                {
                    if (GetCharacterCategory(_text[i]) != category)
                    {
                        break;
                    }

                    i--;
                }
            }
        }

        // Walks left over the run before _pos. If that run is whitespace, it also takes in the
        // token before it. For "foo  bar" at 5, both spaces and "foo" are passed, giving 0.
        int WindowsImpl()
        {
            var startCategory = GetCharacterCategory(_text[_pos - 1]);

            var i = _pos - 1;
            while (i >= 0)
            {
                var ch = GetCharacterCategory(_text[i]);
                if (startCategory == ch)
                {
                    i--;
                }
                else if (startCategory == 2)
                {
                    startCategory = ch;
                    i--;
                }
                else
                {
                    // Steps forward again onto the first character of the run.
                    i++;
                    break;
                }
            }

            // A walk that passes the start of the string leaves i at -1.
            return Math.Max(i, 0);
        }
    }

    /// <summary>
    /// Uses 0 for word characters, 1 for other characters and 2 for whitespace. The macOS walks
    /// count down through these values, so the order matters.
    /// </summary>
    private static int GetCharacterCategory(char ch)
    {
        if (char.IsLetterOrDigit(ch) || ch == '_')
        {
            return 0;
        }
        else if (char.IsWhiteSpace(ch))
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Uses a different numbering from the char overload (1 for word, 2 for whitespace, 0 for
    /// other). Only equality matters to GetTokenAtPosition, its sole caller. The string and index
    /// forms of the char checks also classify surrogate pairs.
    /// </summary>
    private static int GetCharacterCategory(string _str, int _index)
    {
        CharUnicodeInfo.GetUnicodeCategory(_str, _index);

        // Letters or '_' are words
        if (char.IsLetterOrDigit(_str, _index) || _str[_index] == '_')
        {
            return 1;
        }
        else if (char.IsWhiteSpace(_str, _index))
        {
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Example: "ab cd" at index 1 has elements [0,1,2,3,4]. The run of word elements around 'b'
    /// covers 0 and 1, so it returns "ab" with _startPos 0 and _endPos 1. Null or empty input
    /// returns null and leaves both refs unchanged.
    /// </summary>
    public static string GetTokenAtPosition(string _str, int _charIndex, ref int _startPos, ref int _endPos)
    {
        if (_str == null || _str.Length == 0)
        {
            return null;
        }

        if (_charIndex >= _str.Length)
        {
            _charIndex = _str.Length - 1;
        }

        // Each entry is the start offset of one text element, so a base character and its
        // combining marks share one entry.
        var indices = StringInfo.ParseCombiningCharacters(_str);

        int currentToken;

        // Picks the first element starting at or after _charIndex, or the last element if none
        // does.
        for (currentToken = 0; currentToken < indices.Length - 1; currentToken++)
        {
            if (indices[currentToken] >= _charIndex)
            {
                break;
            }
        }

        var category = GetCharacterCategory(_str, indices[currentToken]);

        int firstToken;
        for (firstToken = currentToken; firstToken > 0; firstToken--)
        {
            if (GetCharacterCategory(_str, indices[firstToken - 1]) != category)
            {
                break;
            }
        }

        int lastToken;
        for (lastToken = currentToken; lastToken + 1 < indices.Length; lastToken++)
        {
            if (GetCharacterCategory(_str, indices[lastToken + 1]) != category)
            {
                break;
            }
        }

        if (lastToken >= firstToken)
        {
            var firstIndex = indices[firstToken];
            // _endPos is the start of the last element and is inclusive, which is why the
            // substring length adds 1.
            var lastIndex = lastToken < indices.Length ? indices[lastToken] : _str.Length;
            var text = _str.Substring(firstIndex, lastIndex - firstIndex + 1);
            _startPos = firstIndex;
            _endPos = lastIndex;
            return text;
        }

        return null;
    }
}
