/*
 * Keyframe that stores text with wrap and alignment settings, and takes its font from the asset
 * held in the base Id.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class AssetTextKeyframe : AssetKeyframe
{
	[DataMember]
	public string Text { get; set; }

	[DataMember]
	public bool Wrap { get; set; }

	[DataMember]
	public int Alignment { get; set; }

	/// <summary>
	/// Null when Id holds no asset or an asset that is not a GMFont.
	/// </summary>
	public GMFont Font => base.Id as GMFont;

	public AssetTextKeyframe()
	{
	}

	public AssetTextKeyframe(GMFont _font)
		: base(_font)
	{
	}

	/// <summary>
	/// Shares the same font reference and copies the three text settings onto a new keyframe.
	/// </summary>
	public override IKeyframeData Clone()
	{
		return new AssetTextKeyframe(Font)
		{
			Text = Text,
			Wrap = Wrap,
			Alignment = Alignment
		};
	}
}
