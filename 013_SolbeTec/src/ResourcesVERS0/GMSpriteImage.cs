/*
 * Ties one image of a sprite to the frame and layer it belongs to. Both are held as resource
 * references that serialise as links. GetSpriteType reports Bitmap unless a subclass overrides it,
 * and GetPath gives images no file of their own.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector;
using SolbeTec.MVCFormat;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMSpriteImage: ResourceBase
    {
        private GMSpriteFrame mFrame;
        private GMImageLayer mLayer;

        [DataMember]
        [InspectableIgnore]
        [JsonConverter( typeof(ResourceLinkConverter) )]
        [GMSCLibrary23.GMSCSymbolicLink( typeof( SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink ) )]
        public GMSpriteFrame FrameId
        {
            get { return GetValue( mFrame ); }
            set { UpdateResourceReference( value, ref mFrame ); }
        }

        [DataMember]
        [InspectableIgnore]
        [JsonConverter( typeof( ResourceLinkConverter ) )]
        [GMSCLibrary23.GMSCSymbolicLink( typeof( SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink ) )]
        public GMImageLayer LayerId
        {
            get { return GetValue( mLayer ); }
            set { UpdateResourceReference( value, ref mLayer ); }
        }

        public virtual eGMSpriteType GetSpriteType()
        {
            return eGMSpriteType.Bitmap;
        }

        /// <summary>
        /// Returns an empty string; the sprite's GetFramePath builds the image file names from the
        /// frame and layer names.
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }
    }
}
