using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
{
	public class ResourceWriter : JsonTextWriter
	{
		public ResourceBase resource;

		/// <summary>
		/// Saves the formatting that was in force before each array or object opens, so it can be
		/// restored when that container closes.
		/// </summary>
		private readonly Stack<Formatting> formatStack = new Stack<Formatting>();    //NOTE: simpler efficient than pushing arrays, lists,...
		private bool emptyObject = true;
		private readonly Stack<string> arrayPathStack = new Stack<string>();

		public ResourceWriter(ResourceBase _resource, TextWriter _textWriter)
			: base(_textWriter)
		{
			this.resource = _resource;
		}

		public override void WriteStartArray()
		{
			base.WriteStartArray();
			arrayPathStack.Push(this.Path);

			formatStack.Push(this.Formatting);
			// Arrays are always written indented, whatever formatting the parent used.
			this.Formatting = Newtonsoft.Json.Formatting.Indented;
		}

		public override void WriteStartObject()
		{
			base.WriteStartObject();

			formatStack.Push(this.Formatting);
			// Objects nested more than two levels deep are written on a single line.
			if (this.Top > 2)
			{
				this.Formatting = Newtonsoft.Json.Formatting.None;
			}

			this.emptyObject = true;
		}

		public override void WriteEndArray()
		{
			// The path differs from the one recorded at the array's start only after at least one
			// element has been written. An extra delimiter is then emitted before the closing
			// bracket, so the last element gets a trailing comma.
			string startPath = this.arrayPathStack.Pop();
			if(this.Path.EndsWith("]") && this.Path != startPath)	//If the array isn't empty
			{
				WriteValueDelimiter();
			}
			
			base.WriteEndArray();
			this.Formatting = this.formatStack.Pop();
		}

		public override void WriteEndObject()
		{
			// The same trailing delimiter is added to objects, but only when they contain at least
			// one property.
			if (!emptyObject)
				WriteValueDelimiter();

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
