/*
 * Common base for the resource tracks here; it only sets the default name "variable".
 */
using System.Runtime.Serialization;
 
namespace SolbeTec.ResourcesJUN23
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
