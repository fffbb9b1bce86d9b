using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolbeTec.ResourcesNOV23
{
	public class RoomResourceWriter : ResourceWriter
	{
		/// <summary>
		/// A value of -1 means tile row mode is off. Otherwise it counts values written on the
		/// current row.
		/// </summary>
		private int mTileSerialiseDataIndex = -1;
		private int mTileSerialiseDataWidth = 0;

		public RoomResourceWriter(ResourceBase _resource, System.IO.TextWriter _textWriter) :
			base(_resource, _textWriter)
		{

		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();

			// is this token part of the tile serialise data array?
			if (
				Path.Contains("TileSerialiseData") ||
				Path.Contains("TileCompressedData")
			)
			{
				// Get the tile data width
				List<string> pathList = Path.Split('.').ToList();
				GMRLayer layer = null;
				GMRoom room = resource as GMRoom;

				// Walks each leading "layers[n]" path segment into nested layers. Example:
				// "layers[1].layers[0]" selects room.layers[1].layers[0]. An index that is out of
				// range or not a number leaves the previous layer in place.
				while (0 < pathList.Count && pathList[0].StartsWith(("layers")))
				{
					int startBraceIndex = pathList[0].IndexOf('[') + 1;
					int lengthIndex = pathList[0].IndexOf(']') - startBraceIndex;
					if (0 < lengthIndex)
					{
						String stringIndex = pathList[0].Substring(startBraceIndex, lengthIndex);
						int index = -1;

						if (int.TryParse(stringIndex, out index))
						{
							if (null != layer)
							{
								if (index < layer.layers.Count)
								{
									layer = layer.layers[index];
								}
							}
							else
							{
								if (index < room.layers.Count)
								{
									layer = room.layers[index];
								}
							}
						}
					}
					pathList.RemoveAt(0);
				}

				// Only tile layers get row layout: one line per Width values, and the array is
				// written unindented.
				if (layer is GMRTileLayer tiles)
				{
					mTileSerialiseDataIndex = 0;
					mTileSerialiseDataWidth = tiles.tiles.Width;
					Formatting = Formatting.None;
					WriteRaw(Environment.NewLine);
				}
			}

		}
		protected override void WriteValueDelimiter()
		{
			base.WriteValueDelimiter();


			// is Tile Serialise Data Encoding mode enabled?
			if (-1 != mTileSerialiseDataIndex)
			{
				// increment
				mTileSerialiseDataIndex = mTileSerialiseDataIndex + 1;

				// a new line is needed on the next iteration, should we have reached an interval of "data width"?
				if (mTileSerialiseDataIndex == mTileSerialiseDataWidth)
				{
					WriteRaw(Environment.NewLine);
					mTileSerialiseDataIndex = 0;
				}
			}
		}

		public override void WriteEndArray()
		{
			base.WriteEndArray();

			// reset tile serialise data encoding optimisation
			mTileSerialiseDataIndex = -1;
		}
	}
}
