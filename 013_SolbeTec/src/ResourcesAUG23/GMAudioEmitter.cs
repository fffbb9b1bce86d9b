/*
 * Models an audio emitter resource that holds a list of sound resources, stored as a data member
 * through a resource-link list converter; its file path and folder are built from a name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using GMSCLibrary23;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMAudioEmitter : ResourceBase
	{
		private List<GMSound> mSounds = new List<GMSound>();

		[DataMember]
		[JsonConverter(typeof(ResourceLinkListConverter<GMSound>))]
		[SymbolicLink(typeof(List<FastSerialisation.ResourceSymbolicLink>))]
		public List<GMSound> sounds
		{
			get { return GetValue(mSounds); }
			set { SetValueAndThrowChange(value, ref mSounds); }
		}

		public override string GetPath(string _name = null)
		{
			// A passed name takes priority over the resource's own; e.g. name "Emit" gives
			// "Emit.yy", and with neither set the result is just ".yy".
			return (_name ?? name ?? string.Empty) + ".yy";
		}

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("audioemitters", _name ?? name ?? string.Empty);
		}
	}
}
