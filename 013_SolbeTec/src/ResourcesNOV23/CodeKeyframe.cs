/*
 * Keyframe data that refers to a script asset and nothing else, so Clone just builds a new
 * keyframe from Id, which becomes null if Id is not a GMScript.
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;

[DataContract]
public class CodeKeyframe: AssetKeyframe
{
	public CodeKeyframe() {}

	public CodeKeyframe(GMScript _script)
		: base(_script)
	{
	}

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================

    public override IKeyframeData Clone()
    {
        return new CodeKeyframe(Id as GMScript);
    }
}
