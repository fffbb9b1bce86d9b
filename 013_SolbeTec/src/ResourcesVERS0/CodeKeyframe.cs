/*
 * A keyframe that points at a script. Clone rebuilds it from Id and gives a null script when Id is
 * not a GMScript.
 */
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class CodeKeyframe : AssetKeyframe
	{
		public CodeKeyframe()
			: base()
		{
		}

		public CodeKeyframe(GMScript _script)
			: base(_script)
		{
		}

		public override IKeyframeData Clone()
		{
			return new CodeKeyframe(this.Id as GMScript);
		}
	}
}
