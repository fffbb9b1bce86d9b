/*
 * Keyframe whose only data is a sprite frame held in the base Id. Clone shares that frame
 * reference instead of copying it.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class SpriteFrameKeyframe : AssetKeyframe
{
	public SpriteFrameKeyframe()
	{
	}

	public SpriteFrameKeyframe(GMSpriteFrame _frame)
		: base(_frame)
	{
	}

	public override IKeyframeData Clone()
	{
		return new SpriteFrameKeyframe(base.Id as GMSpriteFrame);
	}
}
