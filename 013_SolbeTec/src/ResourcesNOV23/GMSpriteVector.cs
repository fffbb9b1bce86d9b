/*
 * A sprite image variant that carries a vector shape, serialised but hidden from the inspector,
 * and always reports its type as Vector.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class GMSpriteVector : GMSpriteImage
    {
        [DataMember, InspectableIgnore]
        public GMShape shape;

        public override eGMSpriteType GetSpriteType()
        {
            return eGMSpriteType.Vector;
        }
    }
}
