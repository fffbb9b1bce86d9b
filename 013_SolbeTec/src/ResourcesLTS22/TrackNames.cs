/*
 * Maps stored track name strings to eBuiltinTrack values and those values to the key strings
 * GetLocalisedTrackName returns. A name such as "blend_add" becomes BlendAdd, which in turn gives
 * "Track_AddColour"; any name without a case falls back to UserDefined, whose key is
 * "Track_UserDefined".
 */
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
{
    public static class TrackNames
    {
        public const string UnnamedVariable = "variable";

        public const string frameSize = "frameSize"; //Shadow the key, as we cannot store text in the values, because it would break localisation
        public const string charSpacing = "characterSpacing";
        public const string lineSpacing = "lineSpacing";
        public const string paraSpacing = "paragraphSpacing";
        public const string gain = "gain";
        public const string pitch = "pitch";
        public const string falloff = "falloff";
        public const string rotation = "rotation";
        /// <summary>
        /// Stored names do not follow the enum spelling: blend_add maps to BlendAdd and
        /// characterSpacing to CharacterSpacing, so lookups must use these constants rather than
        /// enum names.
        /// </summary>
        public const string colorAdd = "blend_add";
        public const string colorMultiply = "blend_multiply";
        public const string clippingmask = "clipping_mask";
        public const string mask = "mask";
        public const string group = "group";
        public const string subject = "subject";
        public const string origin = "origin";
        public const string imagespeed = "image_speed";
        public const string imageindex = "image_index";
        public const string position = "position";
        public const string scale = "scale";

        /// <summary>
        /// Has an entry for each of the 20 values GetBuiltinTrackFromName can return (19 named
        /// cases plus UserDefined), so a name passed through both methods always ends in a non-null
        /// key.
        /// </summary>
        private static readonly IDictionary<eBuiltinTrack, string> BuiltinTrackNames = new Dictionary<eBuiltinTrack, string>
        {
            { eBuiltinTrack.UserDefined, "Track_UserDefined" },
            { eBuiltinTrack.Gain, "Track_Gain" },
            { eBuiltinTrack.Pitch, "Track_Pitch" },
            { eBuiltinTrack.Falloff, "Track_Falloff" },
            { eBuiltinTrack.Rotation, "Track_Rotation" },
            { eBuiltinTrack.BlendAdd, "Track_AddColour" },
            { eBuiltinTrack.BlendMultiply, "Track_MultiplyColour" },
            { eBuiltinTrack.Mask, "Track_ClipMask_Mask" },
            { eBuiltinTrack.Subject, "Track_ClipMask_Subject" },
            { eBuiltinTrack.Position, "Track_Position" },
            { eBuiltinTrack.Scale, "Track_Scale" },
            { eBuiltinTrack.Origin, "Track_Origin" },
            { eBuiltinTrack.ImageSpeed, "Track_ImageSpeed" },
            { eBuiltinTrack.ImageIndex, "Track_ImageIndex" },
            { eBuiltinTrack.ClippingMask, "Track_ClipMask" },
            { eBuiltinTrack.Group, "Track_Group" },
            { eBuiltinTrack.FrameSize, "Track_FrameSize" },
            { eBuiltinTrack.CharacterSpacing, "Track_CharacterSpacing" },
            { eBuiltinTrack.LineSpacing, "Track_LineSpacing" },
            { eBuiltinTrack.ParagraphSpacing, "Track_ParagraphSpacing" },
        };

        /// <summary>
        /// Matching is exact and case-sensitive, so "Gain" or "gain " fall through to UserDefined,
        /// as does a null name, which a string switch sends to default.
        /// </summary>
        public static eBuiltinTrack GetBuiltinTrackFromName(string _name)
        {
            // UnnamedVariable has no case here, so that name also gives UserDefined.
            switch (_name)
            {
                case TrackNames.frameSize: return eBuiltinTrack.FrameSize;
                case TrackNames.charSpacing: return eBuiltinTrack.CharacterSpacing;
                case TrackNames.lineSpacing: return eBuiltinTrack.LineSpacing;
                case TrackNames.paraSpacing: return eBuiltinTrack.ParagraphSpacing;
                case TrackNames.gain: return eBuiltinTrack.Gain;
                case TrackNames.pitch: return eBuiltinTrack.Pitch;
                case TrackNames.falloff: return eBuiltinTrack.Falloff;
                case TrackNames.rotation: return eBuiltinTrack.Rotation;
                case TrackNames.colorAdd: return eBuiltinTrack.BlendAdd;
                case TrackNames.colorMultiply: return eBuiltinTrack.BlendMultiply;
                case TrackNames.clippingmask: return eBuiltinTrack.ClippingMask;
                case TrackNames.mask: return eBuiltinTrack.Mask;
                case TrackNames.group: return eBuiltinTrack.Group;
                case TrackNames.subject: return eBuiltinTrack.Subject;
                case TrackNames.origin: return eBuiltinTrack.Origin;
                case TrackNames.imagespeed: return eBuiltinTrack.ImageSpeed;
                case TrackNames.imageindex: return eBuiltinTrack.ImageIndex;
                case TrackNames.position: return eBuiltinTrack.Position;
                case TrackNames.scale: return eBuiltinTrack.Scale;
                // Unknown names land here too, so UserDefined alone cannot tell a user track from
                // a mistyped built-in name.
                default: return eBuiltinTrack.UserDefined;
            }
        }

        public static string GetLocalisedTrackName(eBuiltinTrack _int)
        {
            string name;
            // TryGetValue keeps an enum value missing from the table from throwing; such a value
            // yields null, which callers need to handle.
            if (BuiltinTrackNames.TryGetValue(_int, out name))
            {
                return name;
            }
            return null;
        }
    }
}
