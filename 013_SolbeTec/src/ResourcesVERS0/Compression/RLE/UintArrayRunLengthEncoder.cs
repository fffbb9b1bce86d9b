/*
 * Turns one- or two-dimensional uint arrays into the int format read by UintArrayRunLengthDecoder.
 * Both shapes are reduced to an index-to-value function, which GenericRunLengthEncoder splits into
 * parts. One pass counts the output slots, and a second pass fills an array of exactly that size.
 */
namespace SolbeTec.Resources.Compression.RLE
{
    public static class UintArrayRunLengthEncoder
    {
        delegate uint Indexer(int index);


        public static int[] Encode(uint[] source)
        {
            return EncodeAbstractSource(
                (sourceIndex) => source[sourceIndex], source.Length
            );
        }

        public static int GetEncodedLength(uint[] source)
        {
            return GetEncodedLengthOfAbstractSource(
                (sourceIndex) => source[sourceIndex], source.Length
            );
        }

        public static int[] Encode(uint[,] source2d)
        {
            return EncodeAbstractSource(
                OneDimensionalViewOf(source2d), source2d.Length
            );
        }

        public static int GetEncodedLength(uint[,] source2d)
        {
            return GetEncodedLengthOfAbstractSource(
                OneDimensionalViewOf(source2d), source2d.Length
            );
        }



        /// <summary>
        /// A repeat part writes its negated count and then the value, while a jumble writes its
        /// count and then each value; so 1 2 2 2 encodes as [1, 1, -3, 2].
        /// </summary>
        static int[] EncodeAbstractSource(Indexer getAt, int sourceLength)
        {
            int resultLength = GetEncodedLengthOfAbstractSource(getAt, sourceLength);
            int[] resultArray = new int[resultLength];

            int destIndex = 0;
            GenericRunLengthEncoder.ForEachRunLengthPart(sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (sourceIndex, count) =>
                {
                    resultArray[destIndex++] = -count;
                    // The cast keeps the bits in the default unchecked context, so values above
                    // int.MaxValue become negative ints that the decoder casts back.
                    resultArray[destIndex++] = (int)getAt(sourceIndex);
                },
                (sourceIndex, count) =>
                {
                    resultArray[destIndex++] = count;
                    for(; count > 0; --count)
                    {
                        resultArray[destIndex++] = (int)getAt(sourceIndex++);
                    }
                }
            );
            return resultArray;
        }

        /// <summary>
        /// Must split exactly as EncodeAbstractSource does, because that pass fills the array sized
        /// here: 2 slots per repeat and 1 + count per jumble.
        /// </summary>
        static int GetEncodedLengthOfAbstractSource(Indexer getAt, int sourceLength)
        {
            int slotsNeeded = 0;
            GenericRunLengthEncoder.ForEachRunLengthPart(sourceLength,
                (index1, index2) => getAt(index1) == getAt(index2),
                (index, count) => slotsNeeded += 2,
                (index, count) => slotsNeeded += 1 + count);
            return slotsNeeded;
        }


        /// <summary>
        /// Maps a flat index to [x, y] with x varying fastest; for width 3, index 4 gives x 1 and y
        /// 1, and source2d.Length, the product of both dimensions, bounds the indices.
        /// </summary>
        static Indexer OneDimensionalViewOf(uint[,] source2d)
        {
            var sourceWidth = source2d.GetLength(0);
            var sourceHeight = source2d.GetLength(1);
            return (int logicalIndex) =>
            {
                int x = logicalIndex % sourceWidth;
                int y = logicalIndex / sourceWidth;
                return source2d[x, y];
            };
        }
    }
}
