/*
 * Marks a sprite image as a plain bitmap by reporting eGMSpriteType.Bitmap.
 */
using System.Runtime.Serialization;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMSpriteBitmap: GMSpriteImage
    {
        public override eGMSpriteType GetSpriteType()
        {
            return eGMSpriteType.Bitmap;
        }
    }
}
