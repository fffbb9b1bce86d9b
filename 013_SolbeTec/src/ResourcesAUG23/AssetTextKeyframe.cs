/*
 * Keyframe that holds a font asset plus text settings. The font is stored as the base asset
 * reference and read back through Font.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class AssetTextKeyframe : AssetKeyframe
    {
        public AssetTextKeyframe() : base() { }

        public AssetTextKeyframe(GMFont _font) : base((ResourceBase)_font)
        {

        }

        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public bool Wrap { get; set; }
        [DataMember]
        public int Alignment { get; set; }

        /// <summary>
        /// Null when no asset is stored or the stored asset is not a GMFont.
        /// </summary>
        public GMFont Font => Id as GMFont;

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
}
