/*
 * Holds a text keyframe: the font is kept in the base Id, and the text, wrap, alignment and effect
 * flags are serialised beside it. Font reads Id back as a GMFont. Clone builds a new keyframe from
 * that font and copies all seven serialised properties across.
 */
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class AssetTextKeyframe : AssetKeyframe
	{
		public AssetTextKeyframe()
			: base()
		{
		}

		public AssetTextKeyframe(GMFont _font)
			: base(_font)
		{
		}

		#region Serialized Properties

		[DataMember]
		public string Text { get; set; }

		[DataMember]
		public bool Wrap { get; set; }

		[DataMember]
		public int Alignment { get; set; }

		[DataMember]
		public bool EnableEffects { get; set; }

		[DataMember]
		public bool EnableGlow { get; set; }

		[DataMember]
		public bool EnableOutline { get; set; }

		[DataMember]
		public bool EnableShadow { get; set; }

		#endregion   // Serialized Properties

		#region Properties

		public GMFont Font
		{
			// Returns null when Id holds something other than a GMFont, and Clone then passes that
			// null font on.
			get { return this.Id as GMFont; }
		}
		#endregion   // Properties

		public override IKeyframeData Clone()
		{
			return new AssetTextKeyframe(this.Font)
				{
					Text = this.Text,
					Wrap = this.Wrap,
					Alignment = this.Alignment,
					EnableEffects = this.EnableEffects,
					EnableGlow = this.EnableGlow,
					EnableOutline = this.EnableOutline,
					EnableShadow = this.EnableShadow,
				};
		}
	}
}
