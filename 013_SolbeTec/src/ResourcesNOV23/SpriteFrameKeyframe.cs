/*
 * Keyframe data that refers to a single sprite frame and nothing more, so Clone builds a new
 * keyframe from Id, which becomes null when Id is not a GMSpriteFrame.
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

[DataContract]
public class SpriteFrameKeyframe: AssetKeyframe
{
	public SpriteFrameKeyframe() {}

	public SpriteFrameKeyframe(GMSpriteFrame _frame)
		: base(_frame)
	{
	}

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================

    public override IKeyframeData Clone()
    {
        return new SpriteFrameKeyframe(Id as GMSpriteFrame);
    }
}
