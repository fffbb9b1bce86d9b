/*
 * Keyframe that refers to one sprite frame. Clone shares that frame, or passes null if the stored
 * asset is not a GMSpriteFrame.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class SpriteFrameKeyframe : AssetKeyframe
    {
        public SpriteFrameKeyframe() : base()
        {
        }

        public SpriteFrameKeyframe(GMSpriteFrame _frame) : base(_frame)
        {
        }

        public override IKeyframeData Clone()
        {
            return new SpriteFrameKeyframe(Id as GMSpriteFrame);
        }
    }
}
