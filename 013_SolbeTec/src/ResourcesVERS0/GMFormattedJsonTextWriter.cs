/*
 * JSON writer that enforces a fixed layout: arrays are always indented, objects with at least two
 * enclosing containers stay on one line, and non-empty objects and arrays get a comma after their
 * last member. Each start call pushes the current Formatting and each end call pops it, so starts
 * and ends must pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SolbeTec.Resources
{
	public class GMFormattedJsonTextWriter : JsonTextWriter
	{
		private Stack<Newtonsoft.Json.Formatting> formatStack = new Stack<Newtonsoft.Json.Formatting>();
		private bool emptyObject = true;
		private Stack<string> arrayPathStack = new Stack<string>();

		public GMFormattedJsonTextWriter(TextWriter _textWriter)
			: base(_textWriter)
		{

		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();
			this.arrayPathStack.Push(Path);
			this.formatStack.Push(this.Formatting);
			this.Formatting = Newtonsoft.Json.Formatting.Indented;
		}

		public override void WriteStartObject()
		{
			base.WriteStartObject();
			this.formatStack.Push(this.Formatting);
			// Top counts open containers including this object, so only objects two or more levels
			// down are flattened.
			if(Top > 2)
			{
				this.Formatting = Newtonsoft.Json.Formatting.None;
			}
			this.emptyObject = true;
		}

		public override void WriteEndArray()
		{
			// A path ending in an index other than the one recorded at the start means the array
			// has elements, so a trailing delimiter is written after the last one.
			if(Path.EndsWith("]") && Path != this.arrayPathStack.Peek())
			{
				WriteValueDelimiter();
			}
			
			base.WriteEndArray();
			this.arrayPathStack.Pop();
			this.Formatting = this.formatStack.Pop();
		}

		public override void WriteEndObject()
		{
			// A non-empty object ends with a comma after its last property, e.g. {"a":1,} with
			// spacing aside.
			if(!this.emptyObject)
			{
				WriteValueDelimiter();
			}
			
			base.WriteEndObject();
			this.Formatting = this.formatStack.Pop();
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
}
