/*
 * Run-length encodes uint sequences and 2D grids into int arrays and decodes them back.
 * GenericRunLengthEncoder splits indexes 0..length-1 into runs of equal items and stretches of
 * differing items, and reports each through a callback. UintArrayRunLengthEncoder drives it twice:
 * once to count slots, then to fill an array of exactly that size. The stream is a series of
 * parts, each either a negative count followed by one value repeated that many times, or a
 * positive count followed by that many literal values. UintArrayRunLengthDecoder walks the same
 * stream and also sizes its output with a counting pass.
 */
using System;

namespace SolbeTec.ResourcesNOV23.Compression.RLE
{
    public static class GenericRunLengthEncoder
    {
        /// <summary>
        /// Receives the first index of a part and how many items the part covers.
        /// </summary>
        public delegate void OnRunFoundHandler(int startIndex, int count);

        /// <summary>
        /// Must return true when the items at the two indexes are equal; a run grows by comparing
        /// each later index with the run's first index.
        /// </summary>
        public delegate bool ItemComparer(int index1, int index2);

        private enum RunItemType
        {
            RepeatedItems = 0,
            JumbleOfItems = 1,
            AllDone = 2,
        }

        // An encoded item is either -runlength, valueZ, or runlength, valueA, valueB ... valueN-1
        // where the abs(runlength) MUST be >= 1 and the value of the run is equal for all in the run.

        /// <summary>
        /// Encodes the sequential index values into sub ranges where
        /// the comparison callback delegate indicates inequality with another
        /// index
        /// </summary>
        /// <param name="length">Total number of sequential indexes from 0 to length-1</param>
        /// <param name="itemsAreSame">Indicates if two indexes can be joined together</param>
        /// <param name="onRepeats">Called with each run of equal items</param>
        /// <param name="onJumbled">Called with each run of differing items</param>
        public static void ForEachRunLengthPart(
            int length,
            ItemComparer itemsAreSame, 
            OnRunFoundHandler onRepeats,
            OnRunFoundHandler onJumbled)
        {
            // Each part moves index on by its own length, so parts arrive in order with no gaps or
            // overlap and cover 0..length-1; a length of 0 or less reports nothing.
            var index = 0;
            while (index < length)
            {
                var runItem = ParseNextRunItem(index, length, itemsAreSame);
                switch (runItem.Type)
                {
                    case RunItemType.JumbleOfItems:
                        onJumbled(index, runItem.RunLength);
                        break;
                    case RunItemType.RepeatedItems:
                        onRepeats(index, runItem.RunLength);
                        break;
                    default:
                        // bad seq or bad logic!
                        return;
                }
                index += runItem.RunLength;
            }
        }

        /// <summary>
        /// Counts the total number of subrange objects that the encoder
        /// wants to output.
        /// </summary>
        /// <param name="length">Total number of indexes, from 0 to length-1</param>
        /// <param name="itemsAreSame">Criteria callback for the sequence</param>
        /// <returns>Total number of subrange objects</returns>
        public static int CountRunLengthParts(
            int length,
            ItemComparer itemsAreSame)
        {
            // Each callback counts one part; for example 5,7,7,8,9,9,9 gives 2 parts, a jumble of
            // 4 followed by a run of 3.
            var partCount = 0;
            ForEachRunLengthPart(
                length,
                itemsAreSame,
                (index, count) => ++partCount,
                (index, count) => ++partCount);

            return partCount;
        }

        /// <summary>
        /// Returns the index just past the run of items equal to the one at startIndex, or
        /// startIndex itself when nothing is left; for 5,7,7 starting at 1 it returns 3.
        /// </summary>
        private static int ParseRun(int startIndex, int length, ItemComparer itemsAreSame)
        {
            if(startIndex < length)
            {
                var next = startIndex +1;
                for( ; next < length && itemsAreSame(startIndex, next); ++next)
                { }

                return next;
            }
            return startIndex;
        }

        // describes a continuous range from [start .. start+RunLength]
        // where Type is the quality of the items within it
        private struct RunItem
        {
            public RunItemType Type;
            public int RunLength;
        }

        private static RunItem Repeats (int runLength)
        {
            return new RunItem() { Type = RunItemType.RepeatedItems, RunLength = runLength };
        }

        private static RunItem Jumble (int runLength)
        {
            return new RunItem() { Type = RunItemType.JumbleOfItems, RunLength = runLength };
        }

        private static RunItem Finished ()
        {
            return new RunItem() { Type = RunItemType.AllDone, RunLength = 0 };
        }

        // notes: always moves forward.
        private static RunItem ParseNextRunItem(int startIndex, int length, ItemComparer itemsAreSame)
        {
            // Single items and pairs of equal items are merged into one jumble, and three or more
            // equal items end it. For 5,7,7,8,9,9,9 the run at 0 has length 1, the pair 7,7 and
            // the single 8 are absorbed, then 9,9,9 is too long, so the jumble holds 4 items and
            // the next call returns a repeat of 3.
            var runEnd = ParseRun(startIndex, length, itemsAreSame);
            if (runEnd == startIndex)
            {
                return Finished(); // no items left, therefore finished.
            }
            if (runEnd == (startIndex + 1)) // current item isn't the same as the next; doesn't repeat:  a jumble of items begins
            {
                var nextRunEnd = ParseRun(runEnd, length, itemsAreSame);
                // keep extending the jumble while the next run is only one or two items long
                while (nextRunEnd > runEnd && nextRunEnd <= runEnd + 2)
                {
                    runEnd = nextRunEnd;
                    nextRunEnd = ParseRun(runEnd, length, itemsAreSame);
                }

                return Jumble(runEnd - startIndex);
            }
            // Reached when the first item already repeats, so a leading pair such as 7,7,8 becomes
            // a repeat of 2 and not part of a jumble.
            return Repeats(runEnd - startIndex);
        }
    }

    public static class UintArrayRunLengthDecoder
    {
        /// <summary>
        /// Receives a span over the literal values inside the source array itself, so no copy is
        /// made.
        /// </summary>
        public delegate void OnJumbleHandler(ReadOnlySpan<int> data);
        public delegate void OnRepeatsHandler(int repeatedValue, int repeatCount);
        public delegate void OnAppend(uint value);

        /// <summary>
        /// Two passes: GetDecodedLength checks the data and sizes the array, throwing on malformed
        /// input, and then the values are written in order.
        /// </summary>
        public static uint[] DecodeToUintArray(int[] source)
        {
            var totalLength = GetDecodedLength(source);
            var destArray = new uint[totalLength];
            var finger = 0;
            ParseEncodingAndAppend(
                source,
                v => destArray[finger++] = v
                );

            return destArray;
        }

        /// <summary>
        /// Dimensions are checked before decoding: a negative size, a size above the given
        /// maximums, or a product different from the decoded count throws.
        /// </summary>
        public static uint[,] DecodeToUintArray2D(int[] source, int width, int height, int maxWidth, int maxHeight)
        {
            if(width < 0 || height < 0)
                throw new Exception("Failed to parse run-length encoded data to 2D array because dimensions are invalid.");
            if(width > maxWidth || height > maxHeight)
                throw new Exception("Failed to parse run-length encoded data to 2D array because dimensions are invalid.");

            var totalLength = GetDecodedLength(source);
            if(width*height != totalLength )
                throw new Exception("Failed to parse run-length encoded data to 2D array because of dimensions mismatch the data length.");

            var destArray2D = new uint[width, height];
            int fingerY = 0;
            int fingerX = 0;
            ParseEncodingAndAppend(
                source,
                v => {
                    // Fills x first and moves to the next y when x reaches width, the same order
                    // as OneDimensionalViewOf; with width 3 the value at flat index 4 lands at [1,
                    // 1].
                    destArray2D[fingerX++, fingerY] = v;
                    if (fingerX == width) { fingerY++; fingerX = 0; }
                }
                );

            return destArray2D;
        }

        /// <summary>
        /// Adds up repeat counts and jumble lengths; -3,9,2,4,5 decodes to 5 values.
        /// </summary>
        public static int GetDecodedLength(int[] source)
        {
            var count = 0;
            if (!ParseEncodingAndDo(
                source,
                (repeatedValue, repeatCount) => count += repeatCount,
                data => count += data.Length))
            {
                throw new Exception("Failed to parse run-length encoded data.");
            }

            return count;
        }

        public static bool ParseEncodingAndAppend(int[] source, OnAppend append)
        {
            return ParseEncodingAndDo(
                source,
                (value, count) =>
                {
                    // The cast reinterprets the bits in the default unchecked context, so an
                    // encoded -1 decodes to uint.MaxValue and reverses the encoder's cast.
                    var v = (uint)value;
                    while( count-- > 0)
                    {
                        append(v);
                    }
                },
                data =>
                {
                    for( int index = 0; index < data.Length; append((uint)data[index++]) )
                    { }
                });
            }

        public static bool ParseEncodingAndDo(int[] source, OnRepeatsHandler onRepeats, OnJumbleHandler onJumbled)
        {
            var i = 0;
            bool canRead(int n) { return i + n <= source.Length; }
            while ( canRead(1) )
            {
                var encodedLength = source[i++];
                // A negative header needs one value after it and a positive header needs that many
                // values; a zero header or truncated data returns false, after earlier parts have
                // already reached the callbacks.
                if (encodedLength < 0)
                {
                    // Repeated
                    var runLength = -encodedLength;
                    if (!canRead(1)) { return false; }
                    onRepeats(source[i++], runLength);
                }
                else if (encodedLength > 0)
                {
                    // Jumbled
                    var runLength = encodedLength;
                    if (!canRead(runLength)) { return false; }
                    onJumbled(source.AsSpan(i, runLength));
                    i += runLength;
                }
                else
                {
                    // encoding error
                    return false;
                }
            }
            // Reached only when the headers and values end exactly at the end of the array.
            return true;
        }
    }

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

        private static int[] EncodeAbstractSource(Indexer getAt, int sourceLength)
        {
            // The first pass counts slots so the result array has an exact size; the second pass
            // must find the same parts, which holds as long as the source does not change between
            // the passes.
            int slotsRequiredForEncoding = GetEncodedLengthOfAbstractSource(getAt, sourceLength);

            int [] resultArray = new int [slotsRequiredForEncoding];
            int destIndex = 0;
            GenericRunLengthEncoder.ForEachRunLengthPart(
                sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (sourceIndex, count) =>
                {
                    // Repeat part: the negated count, then the single value; 9,9,9 becomes -3, 9.
                    resultArray[destIndex++] = (int)-count;
                    resultArray[destIndex++] = (int)getAt(sourceIndex);
                },
                (sourceIndex, count) =>
                {
                    // Jumble part: a positive count, then each value; uint values above
                    // int.MaxValue become negative ints in the default unchecked context and are
                    // cast back when decoded.
                    resultArray[destIndex++] = count;
                    while (count-- > 0)
                    {
                        resultArray[destIndex++] = (int)getAt(sourceIndex++);
                    }
                }
            );

            return resultArray;
        }

        private static int GetEncodedLengthOfAbstractSource(Indexer getAt, int sourceLength)
        {
            // Matches the writes in EncodeAbstractSource: 2 slots for each repeat and 1 plus the
            // item count for each jumble, so 5,7,7,8,9,9,9 needs 5 + 2 = 7.
            var slotsRequiredForEncoding = 0;
            GenericRunLengthEncoder.ForEachRunLengthPart(
                sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (index, count) => { slotsRequiredForEncoding += 2; },
                (index, count) => { slotsRequiredForEncoding += 1 + count; }
                );
            return slotsRequiredForEncoding;
        }

        /// <summary>
        /// Maps a flat index to [index % width, index / width], so the first dimension changes
        /// fastest, the same order that DecodeToUintArray2D fills.
        /// </summary>
        private static Indexer OneDimensionalViewOf(uint[,] source2d)
        {
            var sourceWidth = source2d.GetLength(0);
            var sourceHeight = source2d.GetLength(1);
            return (logicalIndex) =>
            {
                var sourceX = logicalIndex % sourceWidth;
                var sourceY = logicalIndex / sourceWidth;
                return source2d[sourceX, sourceY];
            };
        }
    }
}
