/*
 * Keyframe whose only data is a script asset held in the base Id, and Clone shares that script
 * reference.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class CodeKeyframe : AssetKeyframe
{
	public CodeKeyframe()
	{
	}

	public CodeKeyframe(GMScript _script)
		: base(_script)
	{
	}

	public override IKeyframeData Clone()
	{
		return new CodeKeyframe(base.Id as GMScript);
	}
}
