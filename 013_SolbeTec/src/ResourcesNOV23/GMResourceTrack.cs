/*
 * Base for resource tracks; it only sets the default name "variable".
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesNOV23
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
