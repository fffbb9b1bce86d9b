/*
 * A keyframe that points at a sprite frame. Clone rebuilds it from Id and yields a null frame if
 * Id is not a GMSpriteFrame.
 */
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class SpriteFrameKeyframe : AssetKeyframe
	{
		public SpriteFrameKeyframe()
			: base()
		{
		}

		public SpriteFrameKeyframe(GMSpriteFrame _frame)
			: base(_frame)
		{
		}

		public override IKeyframeData Clone()
		{
			return new SpriteFrameKeyframe(this.Id as GMSpriteFrame);
		}
	}
}
