using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Subclass of JsonTextWriter, which formats the Json output in the style used by GameMaker.
	/// </summary>
	public class GMFormattedJsonTextWriter : JsonTextWriter
	{
		private Stack<Formatting>	formatStack = new Stack<Formatting>();
		private Stack<string>		arrayPathStack = new Stack<string>();
		/// <summary>
		/// True until a property name is written in the current object; decides whether a closing
		/// delimiter is needed.
		/// </summary>
		private bool				emptyObject = true;
		
		public GMFormattedJsonTextWriter(TextWriter _textWriter) : base(_textWriter)
		{
		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();
			arrayPathStack.Push(Path);

			formatStack.Push(Formatting);
			// Arrays always print indented, whatever the enclosing object used; the previous
			// setting is restored on WriteEndArray.
			Formatting = Formatting.Indented;
		}

		public override void WriteStartObject()
		{
			base.WriteStartObject();

			formatStack.Push(Formatting);
			// Objects nested more than two levels deep are written on a single line to keep files
			// compact.
			if (base.Top > 2)
				Formatting = Formatting.None;
			emptyObject = true;
		}

		public override void WriteEndArray()
		{
			// A path ending in "]", other than the one recorded at the start, means the last value
			// was an array element, so a delimiter is written before the close.
			string startPath = arrayPathStack.Pop();
			if (base.Path.EndsWith("]") && base.Path != startPath)
				WriteValueDelimiter();
			
			base.WriteEndArray();
			// The push in WriteStartArray/WriteStartObject must pair with this pop; unbalanced
			// calls would throw on an empty stack.
			Formatting = formatStack.Pop();
		}

		public override void WriteEndObject()
		{
			if (!emptyObject)
				WriteValueDelimiter();

			base.WriteEndObject();
			Formatting = formatStack.Pop();
		}

		// We need to track whether objects are empty or not, so that they have the correct commas following them.
		// We hook into the PropertyName write functions to update our tracking value.
		// Note that we don't have such a handle for writing a ValueDelimiter outside of the array.
		// This means that we must write the delimiter ourselves if the object is not empty.
		// Likewise, we don't want to write any delimiters if the last element was an array, because it's assumed that the array
		// already wrote a delimiter itself when it ended.
		// If we do not write these delimiters correctly, KeyValue Pairs will not be separated by commas in the written data file. The data file will be invalid.
		
		public override void WritePropertyName(string name)
		{
			base.WritePropertyName(name);
			emptyObject = false;
		}

		public override void WritePropertyName(string name, bool escape)
		{
			base.WritePropertyName(name, escape);
			emptyObject = false;
		}
	}
	
	/// <summary>
	/// Subclass of GMFormattedJsonTextWriter which adds on support for understanding
	/// a ResourceBase and applying any special formatting it feels appropriate.
	/// </summary>
	public class ResourceWriter : GMFormattedJsonTextWriter
	{
		public ResourceBase resource;
		
		public ResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base (_textWriter)
		{
			resource = _resource;
		}
	}
	
	/// <summary>
	/// Subclass of ResourceWriter, which formats Rooms
	/// output in the style produced by GameMaker.
	/// </summary>
	public class RoomResourceWriter : ResourceWriter
	{
		private int mTileSerialiseDataWidth;
		/// <summary>
		/// -1 means no tile array is being written; otherwise it counts values on the current line.
		/// </summary>
		private int mTileSerialiseDataIndex = -1;

		public RoomResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base(_resource, _textWriter)
		{
		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();

			// Up until GM 2.3 this used to be on a single line, but it bloats the yyp file wildly if left on a single line,
			// so we are separating the array into groups, matching the widths of the rooms themselves.
			if (base.Path.Contains("TileSerialiseData") || base.Path.Contains("TileCompressedData"))
			{
				var pathElements = base.Path.Split('.').ToList();
				GMRLayer currentLayer = null;
				GMRoom room = resource as GMRoom;
				// Walks "layers[i]" path segments, descending into nested layers, to find the
				// layer that owns this tile array. Example:
				// "layers[2].layers[0].tiles.TileSerialiseData" selects room.layers[2].layers[0].
				while (pathElements.Count > 0 && pathElements[0].StartsWith("layers"))
				{
					var arrayStart = (pathElements[0].IndexOf('[') + 1);
					var arrayLength = pathElements[0].IndexOf(']') - arrayStart;
					if (arrayLength > 0)
					{
						var layerIndexString = pathElements[0].Substring(arrayStart, arrayLength);
						int layerIndex = -1;
						if (int.TryParse(layerIndexString, out layerIndex))
						{
							if (currentLayer != null)
							{
								// Out-of-range indices keep the previous layer rather than
								// throwing.
								if (layerIndex < currentLayer.layers.Count)
									currentLayer = currentLayer.layers[layerIndex];
							}
							else
							{
								if (layerIndex < room.layers.Count)
									currentLayer = room.layers[layerIndex];
							}
						}
					}
					pathElements.RemoveAt(0);
				}	
				
				var tileLayer = currentLayer as GMRTileLayer;
				if (tileLayer != null)
				{
					mTileSerialiseDataIndex = 0;
					mTileSerialiseDataWidth = tileLayer.tiles.Width;
					// Turns off indentation so values are laid out only by the manual line breaks
					// below.
					Formatting = Formatting.None;
					WriteRaw(Environment.NewLine);
				}
			}
		}

		protected override void WriteValueDelimiter()
		{
			base.WriteValueDelimiter();
			
			if (-1 != mTileSerialiseDataIndex)
			{
				mTileSerialiseDataIndex++;
				// After each Width values a newline is written, so a 3-wide room prints rows of 3
				// tiles.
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
			// Reset after the base close so nested or later arrays are not wrapped.
			mTileSerialiseDataIndex = -1;
		}
	} 
}
