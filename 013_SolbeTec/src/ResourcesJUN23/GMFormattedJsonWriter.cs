using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    //stops nested objects and arrays from being written onto seperate lines
    //great for writing files that take up as few lines as possible
    public class GMFormattedJsonTextWriter : JsonTextWriter
    {
        private Stack<Newtonsoft.Json.Formatting> formatStack = new Stack<Newtonsoft.Json.Formatting>();
        private Stack<string> arrayPathStack = new Stack<string>();
        private bool emptyObject = true;

        public GMFormattedJsonTextWriter(TextWriter _textWriter) : base(_textWriter)
        {
        }

        /// <summary>
        /// Every start pushes the previous formatting so that the matching end restores it. Starts
        /// and ends must therefore stay balanced, or Pop will throw.
        /// </summary>
        public override void WriteStartArray()
        {
            base.WriteStartArray();
            arrayPathStack.Push(Path);
            formatStack.Push(base.Formatting);
            base.Formatting = Newtonsoft.Json.Formatting.Indented;
        }

        /// <summary>
        /// Objects nested below the top two levels are written on a single line.
        /// </summary>
        public override void WriteStartObject()
        {
            base.WriteStartObject();
            formatStack.Push(base.Formatting);
            if (base.Top > 2) // base.Top > 2 means we're nested
                base.Formatting = Newtonsoft.Json.Formatting.None;
            this.emptyObject = true;
        }

        /// <summary>
        /// If the path ends in an index other than the one recorded at the start, at least one element
        /// has been written, so the delimiter is written explicitly before the array closes.
        /// </summary>
        public override void WriteEndArray()
        {
            // need to do this manually as the writer is expecting comma separated items at the end of the array
            string startPath = arrayPathStack.Pop();
            if (Path.EndsWith("]") && Path != startPath)
            {
                WriteValueDelimiter();
            }
            base.WriteEndArray();
            base.Formatting = this.formatStack.Pop();
        }

        /// <summary>
        /// The emptyObject flag is shared by every nesting level. A nested object that has
        /// properties sets it to false for its parent as well, and a new start resets it to true.
        /// </summary>
        public override void WriteEndObject()
        {
            // need to do this manually as the writer is expecting comma separated items at the end of the array
            if(!emptyObject)
            {
                WriteValueDelimiter();
            }
            base.WriteEndObject();
            base.Formatting = this.formatStack.Pop();
        }

        public override void WritePropertyName(string name)
        {
            base.WritePropertyName(name);
            this.emptyObject = false;
        }

        public override void WritePropertyName(string name, bool escape)
        {
            base.WritePropertyName(name, escape);
            this.emptyObject = false;
        }
    }

    public class ResourceWriter : GMFormattedJsonTextWriter
    {
        public ResourceBase resource;

        public ResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base(_textWriter)
        {
            resource = _resource;
        }
    }

    //goes through rooms and writes the Tile layer tile arrays into a more compact 2d form
    public class RoomResourceWriter : ResourceWriter
    {
        private int mTileSerialiseDataWidth;
        private int mTileSerialiseDataIndex = -1;

        public RoomResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base(_resource, _textWriter)
        { }

        public override void WriteStartArray()
        {
            base.WriteStartArray();
            if (Path.Contains("TileSerialiseData") || Path.Contains("TileCompressedData"))
            {
                List<string> keys = Path.Split('.').ToList();

                GMRLayer matchingLayer = null;
                // If the resource is not a GMRoom, this is null, and a top-level layers path will
                // throw.
                GMRoom room = resource as GMRoom;

                //find the path to the layer in question - it may be nested inside more layers.
                while (keys.Count > 0 && keys[0].StartsWith("layers"))
                {
                    int nStart = keys[0].IndexOf('[') + 1;
                    int nLength = keys[0].IndexOf(']') - nStart;

                    if (nLength > 0)
                    {
                        string pathSuffix = keys[0].Substring(nStart, nLength);
                        int nIndex = -1;
                        if(int.TryParse(pathSuffix, out nIndex))
                        {
                            if(matchingLayer != null)
                            {
                                if (nIndex < matchingLayer.layers.Count)
                                {
                                    matchingLayer = matchingLayer.layers[nIndex];
                                }
                            }
                            else
                            {
                                if (nIndex < room.layers.Count)
                                {
                                    matchingLayer = room.layers[nIndex];
                                }
                            }
                        }
                    }
                    keys.RemoveAt(0);
                }

                // Only tile layers switch into row mode. Every other array keeps its normal
                // layout.
                if (matchingLayer is GMRTileLayer tileLayer)
                {
                    mTileSerialiseDataIndex = 0;
                    mTileSerialiseDataWidth = tileLayer.tiles.Width;

                    //we don't want the outer array to be:
                    //formatted.. we also want to ensure there's a new line after the array start
                    Formatting = Newtonsoft.Json.Formatting.None;
                    WriteRaw(System.Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Counts values in row mode and breaks the line after every Width values. For example,
        /// with Width 3, a newline follows every third delimiter. A Width of 0 never matches, so no
        /// line breaks are written.
        /// </summary>
        protected override void WriteValueDelimiter()
        {
            base.WriteValueDelimiter();
            if(-1 != mTileSerialiseDataIndex)
            {
                ++mTileSerialiseDataIndex;
                if (mTileSerialiseDataIndex == mTileSerialiseDataWidth)
                {
                    WriteRaw(System.Environment.NewLine);
                    mTileSerialiseDataIndex = 0;
                }
            }

        }

        /// <summary>
        /// Any array end leaves row mode, including the end of a nested array inside the tile data.
        /// </summary>
        public override void WriteEndArray()
        {
            base.WriteEndArray();
            mTileSerialiseDataIndex = -1;
        }
    }
}
