/*
 * Keyframe data for text on an asset track: it saves a text string, a wrap flag and an integer
 * alignment, and reads its font back from the base Id. Clone builds a new keyframe from that font
 * and copies the three saved values onto it.
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

[DataContract]
public class AssetTextKeyframe: AssetKeyframe
{
	public AssetTextKeyframe() {}

	public AssetTextKeyframe(GMFont _font)
		: base(_font)
	{
	}

	//===================================================================================================
	// PROPERTIES
	//===================================================================================================

	[DataMember]
	public string Text { get; set; }
	[DataMember]
	public bool Wrap { get; set; }
	[DataMember]
	public int Alignment { get; set; }

	public GMFont Font
	{
		// Font is null whenever Id holds anything other than a GMFont. Clone then passes that null
		// on, so the copy has no font but keeps Text, Wrap and Alignment.
		get { return Id as GMFont; }
	}

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================

    public override IKeyframeData Clone()
    {
        return new AssetTextKeyframe(Font)
        {
            Text = Text,
            Wrap = Wrap,
            Alignment = Alignment,
        };
    }
}
