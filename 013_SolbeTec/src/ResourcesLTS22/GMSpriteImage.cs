/*
 * Defines the per-frame image resource and its bitmap and vector kinds. Each image links to a
 * frame and a layer; both links are serialised through ResourceLinkConverter and set through
 * UpdateResourceReference. GetSpriteType reports Bitmap for the base and bitmap classes and Vector
 * for the vector class, which also carries a serialised shape field.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;
using SolbeTec.GMEditor22LTS22.DataModels;
using SolbeTec.GMEditor22LTS22.Utilities;


namespace SolbeTec.ResourcesLTS22
{
    #region GMSpriteImage
    [DataContract]
    public class GMSpriteImage : ResourceBase
    {
        private GMSpriteFrame mFrame;
        [DataMember, InspectableIgnore, JsonConverter(typeof(ResourceLinkConverter))] public GMSpriteFrame FrameId
        {
            get { return GetValue<GMSpriteFrame>(mFrame); }
            set { UpdateResourceReference(value, ref mFrame); }
        }
        private GMImageLayer mLayer;
        [DataMember, InspectableIgnore, JsonConverter(typeof(ResourceLinkConverter))] public GMImageLayer LayerId
        {
            get { return GetValue<GMImageLayer>(mLayer); }
            set { UpdateResourceReference(value, ref mLayer); }
        }
        public virtual eGMSpriteType GetSpriteType() { return eGMSpriteType.Bitmap; }
        
        public override string GetPath(string _name = null)
        {
            // Images report no path of their own.
            return string.Empty;
        }
    }
    #endregion

    [DataContract]
    public class GMSpriteBitmap : GMSpriteImage
    {

        public override eGMSpriteType GetSpriteType() { return eGMSpriteType.Bitmap; }
    }

    #region Vector
    [DataContract]
    public class GMSpriteVector : GMSpriteImage
    {
        [DataMember, InspectableIgnore]
        public GMShape shape;

        public override eGMSpriteType GetSpriteType() { return eGMSpriteType.Vector; }
    }
    #endregion

}
