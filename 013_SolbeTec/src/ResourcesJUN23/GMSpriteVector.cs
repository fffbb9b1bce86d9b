/*
 * Sprite image variant that carries a serialised shape and reports the Vector sprite type.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSpriteVector : GMSpriteImage
	{
		[InspectableIgnore]
		[DataMember]
		public GMShape shape;

		public override eGMSpriteType GetSpriteType()
		{
			return eGMSpriteType.Vector;
		}
	}
}
