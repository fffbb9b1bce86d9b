/*
 * Sprite image variant that reports the Bitmap sprite type.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23
{
	[DataContract]
	public class GMSpriteBitmap : GMSpriteImage
	{
		public override eGMSpriteType GetSpriteType()
		{
			return eGMSpriteType.Bitmap;
		}
	}
}
