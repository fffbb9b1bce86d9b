using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolbeTec.ResourcesNOV23
{ 
	/// <summary>
	/// Custom JsonWriter to modify output formatting for GM Json output
	/// Ultimately we want full control over how output text should look in our .yy and .yyp text files
	/// This writer gives us that access
	/// </summary>
	public class GMFormattedJsonTextWriter : JsonTextWriter
	{
		/// <summary>
		/// We need to be able to track the formatting stack so that we can set appropriate line formatting in start & end helper functions below
		/// </summary>
		Stack<Formatting> formatStack = new Stack<Formatting>();
		Stack<string> arrayPathStack = new Stack<string>();

		/// <summary>
		/// Tracks whether the current object has had any property written to it
		/// </summary>
		private bool emptyObject = true;

		public GMFormattedJsonTextWriter(System.IO.TextWriter _textWriter) :
			base(_textWriter)
		{

		}

		/// <summary>
		/// The current formatting is pushed here and popped in WriteEndArray, so starts and ends
		/// must stay balanced.
		/// </summary>
		public override void WriteStartArray()
		{
			base.WriteStartArray();
			arrayPathStack.Push(Path);

			// store current formatting
			formatStack.Push(Formatting);

			// arrays are written with indented formatting
			Formatting = Formatting.Indented;
		}

		public override void WriteStartObject()
		{
			base.WriteStartObject();

			// store current formatting
			formatStack.Push(Formatting);

			// the root keeps its formatting, nested objects go on a single line
			if (Top > 2)
			{
				Formatting = Formatting.None;
			}

			emptyObject = true;
		}

		public override void WriteEndArray()
		{           
            // A Path ending in "]", other than the one recorded at the start, means the last value
            // was an array element, which gets a trailing delimiter here.
            string startPath = arrayPathStack.Pop();
            if (Path.EndsWith("]") && Path != startPath)
            {
                // base.WriteEndArray does not push a comma at the end of value export
                // so we need to manually push the comma separator
                WriteValueDelimiter();
            }

			base.WriteEndArray();

			// restore end formatting
			Formatting = formatStack.Pop();
		}

		public override void WriteEndObject()
		{
			// A trailing delimiter is written only when the object has at least one property, so
			// an empty object gets no lone comma.
			if (!emptyObject)
			{
				// push a comma separator after the last property
				WriteValueDelimiter();
			}

			base.WriteEndObject();

			// restore end formatting
			Formatting = formatStack.Pop();
		}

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
}
