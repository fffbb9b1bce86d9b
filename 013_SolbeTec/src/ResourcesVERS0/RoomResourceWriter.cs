/*
 * Writes a room's tile arrays as a grid, one row per line. When an array's path names tile data,
 * the leading layer indices in the path are followed through the room's layers to find the tile
 * layer; its width then decides after how many values WriteValueDelimiter breaks the line, and
 * WriteEndArray stops the counting.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SolbeTec.Resources
{
	public class RoomResourceWriter : ResourceWriter 
	{
		private int mTileSerialiseDataIndex   = -1;
		private int mTileSerialiseDataWidth;
		
		public RoomResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base(_resource, _textWriter)
		{

		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();
			if(Path.Contains("TileSerialiseData") || Path.Contains("TileCompressedData"))
			{
				List<string> splitPath = Path.Split('.').ToList();
				GMRLayer ancestor = null;
				GMRoom room = resource as GMRoom;
				// E.g. "layers[2].layers[0].tiles.TileSerialiseData" selects room.layers[2], then
				// its layers[0], stopping at "tiles"; an out-of-range index keeps the previous
				// layer.
				while (splitPath.Count > 0 && splitPath[0].StartsWith("layers"))
				{
					int StartIndex = splitPath[0].IndexOf('[') +1;
					int Length = splitPath[0].IndexOf(']') - StartIndex;
					if(Length  > 0)
					{
						string indexText = splitPath[0].Substring(StartIndex, Length);
						int index;
						if (int.TryParse(indexText, out index))
						{
							if (ancestor != null)
							{
								if (index < ancestor.layers.Count)
								{
									ancestor = ancestor.layers[index];
								}
							}
							else
							{
								if (index < room.layers.Count)
								{
									ancestor = room.layers[index];
								}
							}
						}
					}
					splitPath.RemoveAt(0);
				}
				
				GMRTileLayer tileLayer = ancestor as GMRTileLayer;
				if(tileLayer != null)
				{
					mTileSerialiseDataIndex = 0;
					mTileSerialiseDataWidth = tileLayer.tiles.Width;
					Formatting = Newtonsoft.Json.Formatting.None;
					WriteRaw(Environment.NewLine);
				}
			}
		}

		protected override void WriteValueDelimiter()
		{
			base.WriteValueDelimiter();
			if(mTileSerialiseDataIndex != -1)
			{
				mTileSerialiseDataIndex++;
				// With width 3, a line break follows every third value's comma.
				if(mTileSerialiseDataIndex == mTileSerialiseDataWidth)
				{
					WriteRaw(Environment.NewLine);
					mTileSerialiseDataIndex = 0;
				}
			}
		}

		public override void WriteEndArray()
		{
			base.WriteEndArray();
			mTileSerialiseDataIndex = -1;
		}
	}
}
