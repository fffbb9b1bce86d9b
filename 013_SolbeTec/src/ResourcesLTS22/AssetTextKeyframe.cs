/*
 * Keyframe data for a text track: Text, Wrap and Alignment are saved as data members, while the
 * font lives in the base Id and is read back through Font.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class AssetTextKeyframe : AssetKeyframe
    {
        public AssetTextKeyframe()
        {
        }

        public AssetTextKeyframe(GMFont _font)
            : base(_font)
        {
        }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public bool Wrap { get; set; }

        [DataMember]
        public int Alignment { get; set; }

        public GMFont Font
        {
            // Casts Id with as, so Font is null whenever Id holds anything other than a GMFont,
            // and Clone then passes that null on.
            get { return Id as GMFont; }
        }

        /// <summary>
        /// Create a clone of a particular keyframe.
        /// </summary>
        /// <returns>A clone, </returns>
        public override IKeyframeData Clone()
        {
            return new AssetTextKeyframe(this.Font) { Text = this.Text, Wrap = this.Wrap, Alignment = this.Alignment };
        }
    }
}
