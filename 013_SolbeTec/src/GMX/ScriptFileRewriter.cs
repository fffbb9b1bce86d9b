/*
 * Offsets maps each index of Original to its current position in File, or to -1 once that
 * character has been removed or replaced. Every edit updates the entries from the edited index
 * onward, so callers always address text by its original index. IsReplaceable checks that a range
 * is still intact, and SubString, GetCharAt and SetCharAt translate through the table, mapping
 * indexes past the end onto the last entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Text;
using static SolbeTec.GMLParserLibrary.GMLLexer;

namespace SolbeTec.GMX
{
    // A class that holds a string and allows it to be rewritten whilst
    // keeping a table of where the original characters ended up.
    class ScriptFileRewriter
    {
        internal StringBuilder File { get; private set; }
        internal List<int> Offsets { get; private set; }
        internal String Original { get; private set; }

        internal ScriptFileRewriter(string _origFile)
        {
            File = new StringBuilder(_origFile);
            Original = _origFile;

            Offsets = new List<int>();
            // The table starts as the identity, one entry per original character: for "abc",
            // Offsets is 0,1,2.
            for (int i = 0; i < _origFile.Length; ++i)
                Offsets.Add(i);
        }

        // Insert some text before this original character.
        internal void Insert(int _offsetOriginal, string _insert)
        {
            // The text lands at the character's current position, and that character and every
            // later live one shift right; inserting "xy" before index 1 of "abc" gives "axybc"
            // with Offsets 0,3,4.
            File.Insert(Offsets[_offsetOriginal], _insert);

            for (int i = _offsetOriginal; i < Original.Length; ++i)
            {
                if(Offsets[i] >= 0)
                    Offsets[i] += _insert.Length;
            }
        }

        // Remove some text starting from, and including this original character.
        internal void Remove(int _offsetOriginal, int _numberToRemove)
        {
            File.Remove(Offsets[_offsetOriginal], _numberToRemove);

            // Removed indexes become -1 and later live ones shift left; removing 2 at index 1 of
            // "abcd" gives "ad" with Offsets 0,-1,-1,1. The count is in current characters, so it
            // matches original indexes only if no earlier edit touched that span.
            for (int i = _offsetOriginal; i < Original.Length; ++i)
            {
                if (i >= _offsetOriginal && i < _offsetOriginal + _numberToRemove)
                    Offsets[i] = -1;
                else
                {
                    if (Offsets[i] >= 0)
                        Offsets[i] -= _numberToRemove;
                }
            }
        }

        /// <summary>
        /// Returns true only if every original index in the range still maps to a live position; a
        /// zero length returns true.
        /// </summary>
        internal bool IsReplaceable(int _offsetOriginal, int _length)
        {
            bool result = true;
            for (int i = _offsetOriginal, iEnd = _offsetOriginal + _length;
                result == true && i < iEnd; ++i)
            {
                result = (Offsets[i] >= 0);
            }

            return result;
        }


        internal void Replace(int _offsetOriginal, int _length, string _insert)
        {
            // Allow a replace at the end of the line.
            int startOffset = _offsetOriginal >= Offsets.Count ? File.Length : Offsets[_offsetOriginal];

            File.Remove(startOffset, _length);
            File.Insert(startOffset, _insert);

            // For example, replacing 2 characters with 5 gives a diff of +3, which is added to
            // every later live offset.
            var diff = _insert.Length - _length;

            for (int i = _offsetOriginal; i < Original.Length; ++i)
            {
                if (i >= _offsetOriginal && i < _offsetOriginal + _length)
                    Offsets[i] = -1;
                else
                {
                    if (Offsets[i] >= 0)
                        Offsets[i] += diff;
                }
            }
        }


        // Returns the part of the rewritten string covering this original token range.
        internal string SubString(RangeInfo _ri)
        {
            // Indexes past the table are clamped to the last entry. The end index is exclusive,
            // except in that clamped case, where one is added below to take in the final
            // character.
            int startOffset = _ri.start_index >= Offsets.Count ? Offsets[Offsets.Count - 1] : Offsets[_ri.start_index];
            int endOffset = _ri.end_index >= Offsets.Count ? Offsets[Offsets.Count - 1] : Offsets[_ri.end_index];

            int length = endOffset - startOffset;

            // If it was very tail end then include it.
            if (_ri.end_index >= Offsets.Count)
                ++length;

            // But if that was going too far, then need to limit.
            if(startOffset + length >= File.Length)
                length = File.Length - startOffset;
                
            char[] dest = new char[length];
            File.CopyTo(startOffset, dest, 0, length);

            return new string(dest);
        }

        // Change the character at this original point.
        internal void SetCharAt(int _originalOffset, char _c)
        {
            // Allow a replace at the end of the line.
            int offset = _originalOffset >= Offsets.Count ? Offsets[Offsets.Count - 1] : Offsets[_originalOffset];

            // A removed character (-1) is left untouched.
            if(offset != -1)
                File[offset] = _c;
        }

        // Retrieve the character at this original point
        internal char GetCharAt(int _originalOffset)
        {
            // Allow a read at the end of the line.
            int offset = _originalOffset >= Offsets.Count ? Offsets[Offsets.Count - 1] : Offsets[_originalOffset];

            if (offset != -1)
                return File[offset];
            // Removed characters read as '\0'.
            return '\0';
        }

        public override string ToString()
        {
            return File.ToString();
        }

    }
}
