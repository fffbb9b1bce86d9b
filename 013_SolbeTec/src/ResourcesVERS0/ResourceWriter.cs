/*
 * Formatted JSON writer that carries the resource being written, so subclasses can consult it
 * while serialising.
 */
using System.IO;
using Newtonsoft.Json;

namespace SolbeTec.Resources
{
	public class ResourceWriter : GMFormattedJsonTextWriter 
	{
		public ResourceBase resource;

		public ResourceWriter(ResourceBase _resource, TextWriter _textWriter) : base(_textWriter)
		{
			resource = _resource;
		}
	}
}
