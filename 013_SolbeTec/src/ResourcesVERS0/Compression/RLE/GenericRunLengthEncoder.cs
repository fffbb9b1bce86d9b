/*
 * Splits a sequence into consecutive parts, seeing it only through its length and an index-based
 * equality callback. Each part is either a run of one repeated item or a "jumble" of mixed items.
 * ForEachRunLengthPart walks from index 0, asks ParseNextRunItem for the next part, and hands that
 * part's start and length to one of two callbacks. Callers such as the uint encoder can therefore
 * size and then fill their output with the same split.
 */
using System;
using System.Linq;

namespace SolbeTec.Resources.Compression.RLE
{
    public static class GenericRunLengthEncoder
    {
        private struct RunItem
        {
            public RunItemType Type;
            public int RunLength;
        }

        private enum RunItemType
        {
            RepeatedItems = 0,
            JumbleOfItems = 1,
            AllDone = 2
        }


        public delegate bool ItemComparer(int index1, int index2);
        public delegate void OnRunFoundHandler(int startIndex, int count);

        /// <summary>
        /// Every part has a length of at least one, so the index always advances and the parts
        /// cover 0 to length without gaps or overlap; a length of zero or less makes no calls.
        /// </summary>
        public static void ForEachRunLengthPart(int length, ItemComparer itemsAreSame, OnRunFoundHandler onRepeats, OnRunFoundHandler onJumbled)
        {
            for (int i = 0; i < length;)
            {
                var nextRunItem = ParseNextRunItem(i, length, itemsAreSame);
                if (nextRunItem.Type == RunItemType.JumbleOfItems)
                {
                    onJumbled(i, nextRunItem.RunLength);
                }
                else if (nextRunItem.Type == RunItemType.RepeatedItems)
                {
                    onRepeats(i, nextRunItem.RunLength);
                }
                else
                {
                    break; // RunItemType.AllDone
                }

                i += nextRunItem.RunLength;
            }
        }

        /// <summary>
        /// Treats repeats and jumbles alike, so the result is the total number of parts.
        /// </summary>
        public static int CountRunLengthParts(int length, ItemComparer itemsAreSame)
        {
            var partCount = 0;
            ForEachRunLengthPart(length, itemsAreSame,
                (_, _) => ++partCount,
                (_, _) => ++partCount
            );
            return partCount;
        }

        /// <summary>
        /// Returns the index just past the run of items equal to the one at startIndex, comparing
        /// each later item with that first one; for A A B it returns 2 from index 0, and at or past
        /// the end it returns startIndex unchanged.
        /// </summary>
        static int ParseRun(int startIndex, int length, ItemComparer itemsAreSame)
        {
            if (startIndex >= length)
            {
                return startIndex;
            }
            int i = startIndex + 1;
            while(i < length && itemsAreSame(startIndex, i))
            {
                ++i;
            }
            return i;
        }

        static RunItem Repeats(int runLength)
        {
            return new RunItem
            {
                Type = RunItemType.RepeatedItems,
                RunLength = runLength
            };
        }
        static RunItem Jumble(int runLength)
        {
            return new RunItem
            {
                Type = RunItemType.JumbleOfItems,
                RunLength = runLength
            };
        }
        static RunItem Finished()
        {
            return new RunItem
            {
                Type = RunItemType.AllDone,
                RunLength = 0
            };
        }

        // ParseNextRunItem with options:
        //  - return a pattern with the next N items
        //  - return one jumbled item (next item which is different from following one)
        //  - return none of them (no increasing)
        static RunItem ParseNextRunItem(int startIndex, int length, ItemComparer itemsAreSame)
        {
            int end = ParseRun(startIndex, length, itemsAreSame);
            if (end == startIndex)
            {
                // Reached end of encoding
                return Finished();
            }
            if (end == startIndex + 1)
            {
                // Parsed one single run, item at startIndex is followed by a different item
                // Instead we should look for a pattern of unique items, and hope to find a repetition to encode.
                while(true)
                {
                    int newEnd = ParseRun(end, length, itemsAreSame);
                    // A following run of one or two items is absorbed into the jumble, while a run
                    // of three or more, or the end, stops it; for A B C C D D D the jumble covers
                    // A B C C (length 4), and the D run then becomes a repeat of 3.
                    if (newEnd <= end || newEnd > end + 2)
                    {
                        // No more repeats were found
                        break;
                    }
                    end = newEnd;
                }
                return Jumble(end - startIndex);
            }
            // Two or more equal items at the start of a part become a repeat, so A A B yields a
            // repeat of 2 before B.
            return Repeats(end - startIndex);
        }

    }
}
