/*
 * Keeps an audio emitter's list of sound resources, saved as resource links, and builds the
 * emitter's file name and folder from a given name, else its own name, else an empty string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
	[DataContract]
	public class GMAudioEmitter : ResourceBase
	{		
		private List<GMSound> mSounds = new();
		[DataMember]
		[JsonConverter(typeof(ResourceLinkListConverter<GMSound>))]
		[GMSCSymbolicLink(typeof(List<SolbeTec.ResourcesNOV23.FastSerialisation.ResourceSymbolicLink>))]
		public List<GMSound> sounds
		{
			get => GetValue(mSounds);
			set => SetValueAndThrowChange(value, ref mSounds);
		}

		/// <summary>
		/// For the name "em1" this gives "em1.yy", and GetDirectory combines "audioemitters" with
		/// "em1".
		/// </summary>
		public override string GetPath(string _name = null) => $"{(_name ?? name ?? string.Empty)}.yy";
		public override string GetDirectory(string _name = null) => FileIO.PathCombine(["audioemitters", (_name ?? name ?? string.Empty)]);
	}
}
