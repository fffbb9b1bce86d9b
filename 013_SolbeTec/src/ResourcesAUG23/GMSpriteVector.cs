/*
 * A sprite image that carries a GMShape, serialised but hidden from the inspector, and reports its
 * sprite type as Vector.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMSpriteVector: GMSpriteImage
    {
        [DataMember]
        [InspectableIgnore]
        public GMShape shape;       

        public override eGMSpriteType GetSpriteType()
        {
            return eGMSpriteType.Vector;
        }
    }
}
