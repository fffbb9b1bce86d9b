/*
 * Keyframe that refers to a script asset. Clone shares that script, or passes null if the stored
 * asset is not a GMScript.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class CodeKeyframe : AssetKeyframe
    {
        public CodeKeyframe() : base()
        {
        }

        public CodeKeyframe(GMScript _script) : base(_script)
        {
        }

        public override IKeyframeData Clone()
        {
            return new CodeKeyframe(Id as GMScript);
        }
    }
}
