using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Writes room tile arrays as one line of text per grid row, instead of one value per line.
    /// </summary>
    public class RoomResourceWriter : ResourceWriter
    {
        /// <summary>
        /// Stores the number of columns in a tile serialize data array.
        /// </summary>
        private int mTileSerialiseDataWidth;
        /// <summary>
        /// Stores the current column index for the tile serialise array elements, or -1 when not in use
        /// and should therefore not check for line breaking columns.
        /// </summary>
        private int mTileSerialiseDataIndex = -1;    

        public RoomResourceWriter(ResourceBase _resource, TextWriter _textWriter)
            : base(_resource, _textWriter)
        {
        }

        public override void WriteStartArray()
        {
            base.WriteStartArray();
            if (this.Path.Contains("TileSerialiseData") || this.Path.Contains("TileCompressedData"))
            {
                // Find the parent layer
                List<string> pathLayers = this.Path.Split('.').ToList();
                GMRLayer parentLayer = null;
                GMRoom room = this.resource as GMRoom;
                while (pathLayers.Count > 0 && pathLayers[0].StartsWith("layers"))
                {
                    int startIndex = pathLayers[0].IndexOf('[') + 1, length = pathLayers[0].IndexOf(']') - startIndex;
                    if (length > 0)
                    {
                        string sIndex = pathLayers[0].Substring(startIndex, length);
                        int iIndex = -1;
                        if (int.TryParse(sIndex, out iIndex))
                        {
                            if (parentLayer != null)
                            {
                                if (iIndex < parentLayer.layers.Count)
                                    parentLayer = parentLayer.layers[iIndex];
                            }
                            else
                            {
                                // This assumes the resource is a GMRoom. Any other resource yields
                                // null here.
                                if (iIndex < room.layers.Count)
                                    parentLayer = room.layers[iIndex];
                            }
                        }
                    }
                    pathLayers.RemoveAt(0);
                }
                GMRTileLayer tileLayer = parentLayer as GMRTileLayer;
                // Found the layer, and it contains tile arrays.
                if (tileLayer != null)
                {
                    // Squirrel how long we want the array lines to be
                    mTileSerialiseDataIndex = 0;
                    // The row length equals the tile grid width. For example, a width of 4 puts
                    // four values on each line.
                    mTileSerialiseDataWidth = tileLayer.tiles.Width;
                    // Temporarily turn off formatting as we only want some new lines to exist
                    this.Formatting = Formatting.None;
                    // New lines at the start aren't a problem with the parser.
                    this.WriteRaw(Environment.NewLine);
                }
            }
        }

        protected override void WriteValueDelimiter()
        {
            // We store the index instead of doing the whole calculation each time
            base.WriteValueDelimiter();
            // The column counter is only active inside a tile array. It wraps to 0 and starts a
            // new line after every Width values.
            if (-1 != mTileSerialiseDataIndex)
            {// check to see if we need a new line
                mTileSerialiseDataIndex++;
                if (mTileSerialiseDataIndex == mTileSerialiseDataWidth)
                {
                    this.WriteRaw(Environment.NewLine);
                    mTileSerialiseDataIndex = 0;
                }
            }
        }

        public override void WriteEndArray()
        {
            // Once this array has been written, the column counter is turned off again so that
            // later delimiters do not insert line breaks.
            base.WriteEndArray();
            // No longer in array, as we should have finished it
            mTileSerialiseDataIndex = -1;
        }
    }
}
