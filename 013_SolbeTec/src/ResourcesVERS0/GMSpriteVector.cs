/*
 * A sprite image variant that carries a vector shape, null until set, and always reports the
 * Vector sprite type.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMSpriteVector : GMSpriteImage
	{
		[DataMember][InspectableIgnore]
		public GMShape shape = null;

		public override eGMSpriteType GetSpriteType()
		{
			return eGMSpriteType.Vector;
		}
	}
}
