/*
 * Shared base of the keyframed tracks here. Its constructor only sets the name.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
	[DataContract]
	public class GMResourceTrack : GMBaseTrack
	{
		public GMResourceTrack()
		{
			name = "variable";
		}
	}
}
