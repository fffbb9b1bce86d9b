/*
 * Run-length codec for uint data stored as int arrays. GenericRunLengthEncoder splits any
 * indexable sequence into runs of repeats and stretches of mixed items, using only an index
 * comparer, and reports each part through callbacks. UintArrayRunLengthEncoder walks that split
 * twice, first to size the output exactly and then to fill it, writing a repeat as [-count, value]
 * and a mixed stretch as [count, values...]. UintArrayRunLengthDecoder reads that format back,
 * also with a sizing pass before a filling pass, and 2D arrays are flattened with x varying
 * fastest on both sides.
 */
using System;

namespace SolbeTec.ResourcesJUN23.Compression.RLE
{
    public static class GenericRunLengthEncoder
    {
        /// <summary>
        /// Compares the items at two indices of the caller's sequence, so the splitter never
        /// touches the data itself.
        /// </summary>
        public delegate bool ItemComparer(int index1, int index2);
        /// <summary>
        /// A variant of the RLE run-length-encoded file format
        /// 
        /// The format encodes the structure of its output in-stride with its data <br />
        /// The goal is to identify the most likely simple case, then repeatedly look <br />
        /// for arisng edge cases, favoring 'cheap' built-in memset memcpy memmove style
        /// </summary>
        public static void ForEachRunLengthPart(int length, ItemComparer itemsAreSame, OnRunFoundHandler onRepeats, OnRunFoundHandler onJumbled)
        {
            // Each part starts where the previous one ended and is at least one item long, so the
            // callbacks get contiguous, non-overlapping ranges covering 0 to length - 1 exactly
            // once; a length of 0 gives no callbacks.
            int srcSlot = 0;
            while (srcSlot < length)
            {
                var item = ParseNextRunItem(srcSlot, length, itemsAreSame);
                if (item.Type == RunItemType.AllDone)
                    return;

                if (item.Type == RunItemType.RepeatedItems)
                    onRepeats(srcSlot, item.RunLength);

                else if (item.Type == RunItemType.JumbleOfItems)
                    onJumbled(srcSlot, item.RunLength);

                srcSlot += item.RunLength;
            }
        }
        /// <summary>
        /// Counts parts by running the same split with callbacks that only increment; for 5, 5, 5,
        /// 7, 8 it returns 2.
        /// </summary>
        public static int CountRunLengthParts(int length, ItemComparer itemsAreSame)
        {
            int partCount = 0;
            ForEachRunLengthPart(length, itemsAreSame, (index, count) => { partCount++; }, (index, count) => { partCount++; });
            return partCount;
        }




        private enum RunItemType
        {
            RepeatedItems,
            JumbleOfItems,
            AllDone
        }

        private struct RunItem
        {
            public RunItemType Type;
            public int RunLength;
        }

        /// <summary>
        /// Run lengths of 2 stop being plausible chances for a repeated-item, <br />
        /// then become plausible chances for jumbled items <b />
        /// </summary>
        private static int ParseRun(int startIndex, int length, ItemComparer itemsAreSame)
        {
            // Returns the index just past the run of items equal to the one at startIndex. A
            // result of startIndex means nothing is left, and startIndex + 1 means a single item
            // that matches nothing after it.
            if (startIndex >= length)
                return startIndex;
            int nextIndex = startIndex + 1;
            while (nextIndex < length && itemsAreSame(startIndex, nextIndex))
                nextIndex++;
            return nextIndex;
        }

        public delegate void OnRunFoundHandler(int startIndex, int count);

        private static RunItem Repeats(int runLength) => new() { Type = RunItemType.RepeatedItems, RunLength = runLength };
        private static RunItem Jumble(int runLength) => new() { Type = RunItemType.JumbleOfItems, RunLength = runLength };
        private static RunItem Finished() => new() { Type = RunItemType.AllDone };

        /// <summary>
        /// Chooses the kind of the next part. For A B B C D D D, A is a single, so the following
        /// runs B B (2) and C (1) are absorbed, then D D D (3) stops the loop, giving Jumble(4);
        /// the next call sees D D D and returns Repeats(3). A part that starts with two or more
        /// equal items is always a repeat, so A A B gives Repeats(2) first.
        /// </summary>
        private static RunItem ParseNextRunItem(int startIndex, int length, ItemComparer itemsAreSame)
        {
            int runEnd = ParseRun(startIndex, length, itemsAreSame);

            // Already finished
            if (runEnd == startIndex)
                return Finished();

            // If we've made it this far, we're either now on a either a repeated-second-run, or a jumbled-second-run
            if (runEnd == startIndex + 1)
            {
                // Now we do run combining to see if there's any jumble left over
                // (but if the second run repeats more than 2, the result has been found, since we can't alterante between repeated and non-repeated)

                while (true)
                {
                    int nextRunEnd = ParseRun(runEnd, length, itemsAreSame);
                    // Stops at the end of the data, where ParseRun returns runEnd itself, or at a
                    // run longer than 2, which is left to become its own repeat part.
                    if (nextRunEnd <= runEnd || nextRunEnd > runEnd + 2)
                        break;
                    runEnd = nextRunEnd;
                }
                return Jumble(runEnd - startIndex);
            }

            // Last of 3 scenario: the run is complete AND a repeated case
            else return Repeats(runEnd - startIndex);
        }
    }


    /// <summary>
    /// Reads back the format written by UintArrayRunLengthEncoder; values are cast back to uint,
    /// which restores the bit pattern written by the encoder's int cast.
    /// </summary>
    public static class UintArrayRunLengthDecoder
    {
        public static uint[] DecodeToUintArray(int[] source)
        {
            // This sizing pass also validates the whole input and throws on malformed data, so the
            // fill pass below only runs on data that has already parsed.
            int decodedLength = GetDecodedLength(source);
            uint[] dest = new uint[decodedLength];
            int append = 0;
            ParseEncodingAndAppend(source, (uint v) => dest[append++] = v);
            return dest;
        }
        public static uint[,] DecodeToUintArray2D(int[] source, int width, int height, int maxWidth, int maxHeight)
        {
            // Dimensions are checked against the caller's limits before anything is allocated, and
            // then the decoded count must equal width * height exactly; for example, 3 x 2 needs 6
            // values.
            if (width < 0 || height < 0 || width > maxWidth || height > maxHeight)
                throw new Exception("Failed to parse run-length encoded data to 2D array because dimensions are invalid.");

            int decodedLength = GetDecodedLength(source);
            if (width * height != decodedLength)
                throw new Exception("Failed to parse run-length encoded data to 2D array because of dimensions mismatch the data length.");

            uint[,] dest = new uint[width, height];

            // Fills with x varying fastest and moves to the next y at width, matching
            // OneDimensionalViewOf in the encoder, so value 4 of a width-3 array lands at (1, 1).
            int y = 0;
            int x = 0;
            ParseEncodingAndAppend(source, (uint v) =>
            {
                dest[x++, y] = v;
                if (x == width)
                {
                    y++;
                    x = 0;
                }
            });
            return dest;
        }

        public static int GetDecodedLength(int[] source)
        {
            int count = 0;
            // Adds up repeat counts and span lengths without building any output; a false result
            // from the parser becomes an exception.
            if (!ParseEncodingAndDo(source, (repeatedValue, repeatCount) => // on repeats
            {
                count += repeatCount;
            }, (span) => // on jumble
            {
                count += span.Length;
            }))
            {
                throw new Exception("Failed to parse run-length encoded data.");
            }
            return count;
        }


        public delegate void OnAppend(uint value);
        public delegate void OnRepeatsHandler(int repeatedValue, int repeatCount);
        public delegate void OnJumbleHandler(ReadOnlySpan<int> data);

        /// <summary>
        /// Expands each token into single values through the append callback and passes the
        /// parser's success flag back.
        /// </summary>
        public static bool ParseEncodingAndAppend(int[] source, OnAppend append)
        {
            return ParseEncodingAndDo(source, (value, count) =>
            {
                uint _v = (uint)value;
                while (count > 0) { append(_v); count--; }
            }, (span) =>
            {
                for (int i = 0; i < span.Length; i++)
                    append((uint)span[i]);
            });
        }

        /// <summary>
        /// Reads codes in order: 0 fails, a negative code -n is followed by one value repeated n
        /// times, and a positive code n is followed by n literal values, so [-3, 5, 2, 7, 8] yields
        /// 5, 5, 5, 7, 8. A token whose payload runs past the end returns false after earlier
        /// tokens' callbacks have already run; an empty source returns true.
        /// </summary>
        public static bool ParseEncodingAndDo(int[] source, OnRepeatsHandler onRepeats, OnJumbleHandler onJumbled)
        {
            // We're tokenizing the run-length encoding strategy

            int idx = 0;

            bool canRead(int n)
            {
                return idx + n <= source.Length;
            }

            while (canRead(1))
            {
                int code = source[idx++];

                // 0) Terminator - some unknown data, which probably means the input data was corrupted.
                if (code == 0)
                    return false;

                // 1) Repeats S, x count
                else if (code < 0)
                {
                    int count = -code;
                    if (!canRead(1))
                        return false;

                    onRepeats(source[idx], count);
                    idx++;
                }

                // 2) Jumbled data
                else
                {
                    int length = code;
                    if (!canRead(length))
                        return false;
                    var through = idx + length;
                    // The span views the source array in place instead of copying the literal run.
                    onJumbled(new ReadOnlySpan<int>(source, idx, length));
                    idx = through;
                }
            }

            return true;
        }
    }
    /// <summary>
    /// Encodes uint data into the signed format. Each value goes through an int cast, so values
    /// above int.MaxValue show up negative, but they are told apart from codes by their position
    /// after a code.
    /// </summary>
    public static class UintArrayRunLengthEncoder
    {
        public static int[] Encode(uint[] source)
        {
            return EncodeAbstractSource((sourceIndex) => source[sourceIndex], source.Length);
        }
        public static int GetEncodedLength(uint[] source)
        {
            return GetEncodedLengthOfAbstractSource((sourceIndex) => source[sourceIndex], source.Length);
        }
        public static int[] Encode(uint[,] source2d)
        {
            return EncodeAbstractSource(OneDimensionalViewOf(source2d), source2d.Length);
        }
        public static int GetEncodedLength(uint[,] source2d)
        {
            return GetEncodedLengthOfAbstractSource(OneDimensionalViewOf(source2d), source2d.Length);
        }


        private delegate uint Indexer(int index);


        /// <summary>
        /// Splits the data twice with the same comparer, first to size the result exactly and then
        /// to write into it, so destIndex finishes at resultLength. For 5, 5, 5, 7, 8 the output is
        /// [-3, 5, 2, 7, 8].
        /// </summary>
        private static int[] EncodeAbstractSource(Indexer getAt, int sourceLength)
        {
            int resultLength = GetEncodedLengthOfAbstractSource(getAt, sourceLength);
            var resultArray = new int[resultLength];
            int destIndex = 0;

            GenericRunLengthEncoder.ForEachRunLengthPart(
                sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (sourceIndex, count) => // OnRepeats
                {
                    // Every part has at least one item, so the negated count is never 0 and the
                    // encoder never writes the code the decoder rejects.
                    resultArray[destIndex++] = -count;
                    resultArray[destIndex++] = (int)getAt(sourceIndex);
                },
                (sourceIndex, count) => // OnJumbled
                {
                    resultArray[destIndex++] = count;
                    while (count-- > 0)
                        resultArray[destIndex++] = (int)getAt(sourceIndex++);
                });

            return resultArray;
        }

        /// <summary>
        /// A repeat costs 2 slots and a stretch of n mixed items costs n + 1, so 5, 5, 5, 7, 8
        /// needs 2 + 3 = 5. This must follow the same split as EncodeAbstractSource, or the write
        /// pass will not fit the array.
        /// </summary>
        private static int GetEncodedLengthOfAbstractSource(Indexer getAt, int sourceLength)
        {
            // Now the scary part - computing the output size exactly

            int slotsNeeded = 0;
            GenericRunLengthEncoder.ForEachRunLengthPart(
                sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (index, count) => { slotsNeeded += 2; }, // Add 2 slots for the repeats
                (index, count) => { slotsNeeded += 1 + count; }); // Add 1+count slots for the jumble

            return slotsNeeded;
        }
         
        /// <summary>
        /// Maps a flat index to (index % width, index / width), with GetLength(0) taken as the
        /// width, so for width 3 index 4 reads source2d[1, 1].
        /// </summary>
        private static Indexer OneDimensionalViewOf(uint[,] source2d)
        {
            int sourceWidth = source2d.GetLength(0);
            int sourceHeight = source2d.GetLength(1);
            return (logicalIndex) => {
                int x = logicalIndex % sourceWidth;
                int y = logicalIndex / sourceWidth;
                return source2d[x, y];
            };
        }
    }
}
