using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMSpriteBitmap: GMSpriteImage
    {
        /// <summary>
        /// Composite images are always bitmaps.
        /// </summary>
        public override eGMSpriteType GetSpriteType()
        {
            return eGMSpriteType.Bitmap;
        }
    }
}
