/*
 * Decodes int arrays in the format described below back into uint values. ParseEncodingAndDo is
 * the single parser, and GetDecodedLength uses it to count values. The decode methods first call
 * GetDecodedLength to size and validate the output. They then parse again through
 * ParseEncodingAndAppend to fill a one- or two-dimensional buffer.
 */
using System;
using System.Text;

namespace SolbeTec.Resources.Compression.RLE
{
    // Un RLE Encoding is stored in int[] of this format:
    // [Mark][0 or more args] [Mark][0 or more args] ...
    // Where Mark is positive if the next args are observed directly, or negative if  it's a run of one value, which the next arg says.
    // no 0s

    public static class UintArrayRunLengthDecoder
    {
        public delegate void OnRepeatsHandler(int repeatedValue, int repeatCount);
        public delegate void OnJumbleHandler(ReadOnlySpan<int> data);
        public delegate void OnAppend(uint value);

        /// <summary>
        /// For [-3, 7, 2, 1, 5] the length pass gives 5 and the fill pass writes 7, 7, 7, 1, 5; the
        /// fill pass's result is ignored because the length pass already threw on a malformed
        /// encoding.
        /// </summary>
        public static uint[] DecodeToUintArray(int[] source)
        {
            int resultLength = GetDecodedLength(source);
            var buffer = new uint[resultLength];
            int i = 0;
            ParseEncodingAndAppend(source, (v) => { buffer[i++] = v; });
            return buffer;
        }

        public static uint[,] DecodeToUintArray2D(int[] source, int width, int height, int maxWidth, int maxHeight)
        {
            if (width < 0 || height < 0 || width > maxWidth || height > maxHeight)
            {
                throw new Exception("Failed to parse run-length encoded data to 2D array because dimensions are invalid.");
            }

            int resultLength = GetDecodedLength(source);
            // Requiring width * height to equal the decoded count means the fill below writes
            // every cell exactly once.
            if (width * height != resultLength)
            {
                throw new Exception("Failed to parse run-length encoded data to 2D array because of dimensions mismatch the data length.");
            }

            var buffer = new uint[width, height];
            int y = 0;
            int x = 0;
            // x is the first index and moves fastest, matching the encoder's 2D view; with width
            // 2, values go to [0,0], [1,0], [0,1], [1,1].
            ParseEncodingAndAppend(source, (v) => {
                buffer[x++, y] = v;
                if (x == width)
                {
                    ++y;
                    x = 0;
                }
            });
            return buffer;
        }


        /// <summary>
        /// Throws on any encoding that ParseEncodingAndDo rejects, so callers get either a complete
        /// count or an exception.
        /// </summary>
        public static int GetDecodedLength(int[] source)
        {
            int count = 0;
            if (ParseEncodingAndDo(source,
                (value, count_) => count += count_,
                (span) => count += span.Length ) == false)
            {
                throw new Exception("Failed to parse run-length encoded data.");
            }
            return count;
        }

        public static bool ParseEncodingAndAppend(int[] source, OnAppend append)
        {
            return ParseEncodingAndDo(source,
                (value, count) =>
                {
                    // The cast reinterprets the bits in the default unchecked context, so negative
                    // ints come back as the uint values the encoder stored.
                    var uintValue = (uint)value;
                    while (count > 0)
                    {
                        append(uintValue);
                        --count;
                    }
                },
                (span) =>
                {
                    for (int i = 0; i < span.Length; i++)
                    {
                        append((uint)span[i]);
                    }
                }
            );
        }


        /// <summary>
        /// Reads a mark, then either one value to repeat n times for a mark of -n, or the next n
        /// values as a span for a mark of n. A zero mark, or a group that runs past the array,
        /// returns false. Callbacks for earlier groups have already run by then, so a partial
        /// result may already exist.
        /// </summary>
        public static bool ParseEncodingAndDo(int[] source, OnRepeatsHandler onRepeats, OnJumbleHandler onJumbled)
        {
            int i = 0;
            bool canRead(int n) => i + n <= source.Length;
            while (canRead(1))
            {
                var opId = source[i++];
                if (opId < 0)
                {
                    var length = -opId;
                    if (!canRead(1))
                    {
                        return false;
                    }
                    var next = source[i++];
                    onRepeats(next, length);
                }
                else if (opId > 0)
                {
                    var length = opId;
                    if (!canRead(length))
                    {
                        return false;
                    }
                    onJumbled(source.AsSpan(i, length));
                    i += length;
                }
                else if (opId == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
