/*
 * Extends the formatted JSON writer with the resource being written, so subclasses can consult it
 * during serialisation.
 */
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
	public class ResourceWriter : GMFormattedJsonTextWriter
	{
		public ResourceBase resource;

		public ResourceWriter(ResourceBase _resource, System.IO.TextWriter _textWriter) :
			base(_textWriter)
		{
            resource = _resource;
        }
	}
}
