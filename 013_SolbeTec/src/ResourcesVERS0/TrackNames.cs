/*
 * Maps string track names to eBuiltinTrack values, and those values to the "Track_..." strings
 * held in BuiltinTrackNames. The constants are the exact names GetBuiltinTrackFromName matches.
 * That method matches case-sensitively and returns UserDefined for anything else.
 * GetLocalisedTrackName returns null for values that have no dictionary entry.
 */
using System.Collections.Generic;
using SolbeTec.MVC.Sequences;


namespace SolbeTec.Resources
{
	public static class TrackNames
	{
		/// <summary>
		/// This name has no case in GetBuiltinTrackFromName, so a track called "variable" maps to
		/// UserDefined.
		/// </summary>
		public const string UnnamedVariable = "variable";

		/// <summary>
		/// Each name below has a matching case in GetBuiltinTrackFromName. Changing a value changes
		/// which incoming names are recognised.
		/// </summary>
		public const string frameSize = "frameSize";
		public const string charSpacing = "characterSpacing";
		public const string lineSpacing = "lineSpacing";
		public const string paraSpacing = "paragraphSpacing";

		/// <summary>
		/// This name is separate from audioEffect_gain, whose value "audioEffect_gain" maps to
		/// AudioEffect_Gain rather than Gain.
		/// </summary>
		public const string gain = "gain";
		public const string pitch = "pitch";

		public const string falloff = "falloff";

		public const string rotation = "rotation";

		/// <summary>
		/// The string values ("blend_add", "blend_multiply") differ from both the constant names
		/// and the enum members BlendAdd and BlendMultiply. Lookups go only by the string values.
		/// </summary>
		public const string colorAdd = "blend_add";
		public const string colorMultiply = "blend_multiply";

		/// <summary>
		/// ClippingMask, Mask and Subject are three separate tracks. In BuiltinTrackNames, Mask and
		/// Subject get ClipMask_ strings.
		/// </summary>
		public const string clippingmask = "clipping_mask";
		public const string mask = "mask";

		public const string group = "group";

		public const string subject = "subject";

		/// <summary>
		/// These values use underscores ("image_speed", "image_index") while the constant names do
		/// not.
		/// </summary>
		public const string origin = "origin";
		public const string imagespeed = "image_speed";
		public const string imageindex = "image_index";

		public const string position = "position";

		public const string scale = "scale";
		
		/// <summary>
		/// The first seven text-effect values start with "texteffect_" and the three shadow values
		/// start with "textEffect_". Matching is case-sensitive, so each must be kept exactly as
		/// written.
		/// </summary>
		public const string textEffect_thickness			= "texteffect_thickness";
		public const string textEffect_coreColour			= "texteffect_coreColour";
		public const string textEffect_glowStart			= "texteffect_glowStart";
		public const string textEffect_glowEnd				= "texteffect_glowEnd";
		public const string textEffect_glowColour			= "texteffect_glowColour";
		public const string textEffect_outlineDist			= "texteffect_outlineDist";
		public const string textEffect_outlineColour		= "texteffect_outlineColour";
		public const string textEffect_shadowSoftness		= "textEffect_shadowSoftness";
		public const string textEffect_shadowOffset			= "textEffect_shadowOffset";
		public const string textEffect_shadowColour			= "textEffect_shadowColour";

		/// <summary>
		/// Audio effect names are matched the same way, and each one maps to an AudioEffect_ member
		/// of eBuiltinTrack.
		/// </summary>
		public const string audioEffect_bus					= "audioEffect_bus";
		public const string audioEffect_bitcrusher			= "audioEffect_bitcrusher";
		public const string audioEffect_compressor			= "audioEffect_compressor";
		public const string audioEffect_delay				= "audioEffect_delay";
		public const string audioEffect_gain				= "audioEffect_gain";
		public const string audioEffect_hishelf				= "audioEffect_hishelf";
		public const string audioEffect_hpf2				= "audioEffect_hpf2";
		public const string audioEffect_loshelf				= "audioEffect_loshelf";
		public const string audioEffect_lpf2				= "audioEffect_lpf2";
		public const string audioEffect_peakeq				= "audioEffect_peakeq";
		public const string audioEffect_reverb1				= "audioEffect_reverb1";
		public const string audioEffect_tremolo				= "audioEffect_tremolo";


		/// <summary>
		/// Unknown names, and a null name, map to UserDefined.
		/// </summary>
		public static eBuiltinTrack GetBuiltinTrackFromName(string _name)
		{
			// A C# string switch compares ordinally, so "Gain" or "GAIN" falls through to the
			// default.
			switch(_name)
			{
				// The default label is listed first but is taken only when no case matches. Its
				// position does not affect matching.
				default:						return eBuiltinTrack.UserDefined;

				case frameSize:					return eBuiltinTrack.FrameSize;
				case charSpacing:				return eBuiltinTrack.CharacterSpacing;
				case lineSpacing:				return eBuiltinTrack.LineSpacing;
				case paraSpacing:				return eBuiltinTrack.ParagraphSpacing;

				case gain:						return eBuiltinTrack.Gain;
				case pitch:						return eBuiltinTrack.Pitch;
				case falloff:					return eBuiltinTrack.Falloff;
				case rotation:					return eBuiltinTrack.Rotation;
				case colorAdd:					return eBuiltinTrack.BlendAdd;
				case colorMultiply:				return eBuiltinTrack.BlendMultiply;
				case clippingmask:				return eBuiltinTrack.ClippingMask;
				case mask:						return eBuiltinTrack.Mask;
				case group:						return eBuiltinTrack.Group;
				case subject:					return eBuiltinTrack.Subject;
				case origin:					return eBuiltinTrack.Origin;
				case imagespeed:				return eBuiltinTrack.ImageSpeed;
				case imageindex:				return eBuiltinTrack.ImageIndex;
				case position:					return eBuiltinTrack.Position;
				case scale:						return eBuiltinTrack.Scale;
				case textEffect_thickness:		return eBuiltinTrack.TextEffect_Thickness;
				case textEffect_coreColour:		return eBuiltinTrack.TextEffect_CoreColour;
				case textEffect_glowStart:		return eBuiltinTrack.TextEffect_GlowStart;
				case textEffect_glowEnd:		return eBuiltinTrack.TextEffect_GlowEnd;
				case textEffect_glowColour:		return eBuiltinTrack.TextEffect_GlowColour;
				case textEffect_outlineDist:	return eBuiltinTrack.TextEffect_OutlineDistance;
				case textEffect_outlineColour:	return eBuiltinTrack.TextEffect_OutlineColour;
				case textEffect_shadowSoftness:	return eBuiltinTrack.TextEffect_ShadowSoftness;
				case textEffect_shadowOffset:	return eBuiltinTrack.TextEffect_ShadowOffset;
				case textEffect_shadowColour:	return eBuiltinTrack.TextEffect_ShadowColour;

				case audioEffect_bus:			return eBuiltinTrack.AudioEffect_Bus;
				case audioEffect_bitcrusher:	return eBuiltinTrack.AudioEffect_Bitcrusher;
				case audioEffect_compressor:	return eBuiltinTrack.AudioEffect_Compressor;
				case audioEffect_delay:			return eBuiltinTrack.AudioEffect_Delay;
				case audioEffect_gain:			return eBuiltinTrack.AudioEffect_Gain;
				case audioEffect_hishelf:		return eBuiltinTrack.AudioEffect_Hishelf;
				case audioEffect_hpf2:			return eBuiltinTrack.AudioEffect_Hpf2;
				case audioEffect_loshelf:		return eBuiltinTrack.AudioEffect_Loshelf;
				case audioEffect_lpf2:			return eBuiltinTrack.AudioEffect_Lpf2;
				case audioEffect_peakeq:		return eBuiltinTrack.AudioEffect_Peakeq;
				case audioEffect_reverb1:		return eBuiltinTrack.AudioEffect_Reverb1;
				case audioEffect_tremolo:		return eBuiltinTrack.AudioEffect_Tremolo;
			}
		}
		
		/// <summary>
		/// Every value GetBuiltinTrackFromName can return, including UserDefined, has an entry
		/// here. Several strings differ from the track names; for example, BlendAdd pairs with
		/// "Track_AddColour" and Mask pairs with "Track_ClipMask_Mask".
		/// </summary>
		private static readonly IDictionary<eBuiltinTrack, string> BuiltinTrackNames = new Dictionary<eBuiltinTrack, string>()
		{
			{ eBuiltinTrack.UserDefined,			"Track_UserDefined" },

			{ eBuiltinTrack.Gain,					"Track_Gain" },
			{ eBuiltinTrack.Pitch,					"Track_Pitch" },
			{ eBuiltinTrack.Falloff,				"Track_Falloff" },
			{ eBuiltinTrack.Rotation,				"Track_Rotation" },
			{ eBuiltinTrack.BlendAdd,				"Track_AddColour" },
			{ eBuiltinTrack.BlendMultiply,			"Track_MultiplyColour" },
			{ eBuiltinTrack.Mask,					"Track_ClipMask_Mask" },
			{ eBuiltinTrack.Subject,				"Track_ClipMask_Subject" },
			{ eBuiltinTrack.Position,				"Track_Position" },
			{ eBuiltinTrack.Scale,					"Track_Scale" },
			{ eBuiltinTrack.Origin,					"Track_Origin" },
			{ eBuiltinTrack.ImageSpeed,				"Track_ImageSpeed" },
			{ eBuiltinTrack.ImageIndex,				"Track_ImageIndex" },
			{ eBuiltinTrack.ClippingMask,			"Track_ClipMask" },
			{ eBuiltinTrack.Group,					"Track_Group" },

			{ eBuiltinTrack.FrameSize,				"Track_FrameSize" },
			{ eBuiltinTrack.CharacterSpacing,		"Track_CharacterSpacing" },
			{ eBuiltinTrack.LineSpacing,			"Track_LineSpacing" },
			{ eBuiltinTrack.ParagraphSpacing,		"Track_ParagraphSpacing" },

			{ eBuiltinTrack.TextEffect_Thickness,			"Track_TextEffect_Thickness" },
			{ eBuiltinTrack.TextEffect_CoreColour,			"Track_TextEffect_CoreColour" },
			{ eBuiltinTrack.TextEffect_GlowStart,			"Track_TextEffect_GlowStart" },
			{ eBuiltinTrack.TextEffect_GlowEnd,				"Track_TextEffect_GlowEnd" },
			{ eBuiltinTrack.TextEffect_GlowColour,			"Track_TextEffect_GlowColour" },
			{ eBuiltinTrack.TextEffect_OutlineDistance,		"Track_TextEffect_OutlineDistance" },
			{ eBuiltinTrack.TextEffect_OutlineColour,		"Track_TextEffect_OutlineColour" },
			{ eBuiltinTrack.TextEffect_ShadowSoftness,		"Track_TextEffect_ShadowSoftness" },
			{ eBuiltinTrack.TextEffect_ShadowOffset,		"Track_TextEffect_ShadowOffset" },
			{ eBuiltinTrack.TextEffect_ShadowColour,		"Track_TextEffect_ShadowColour" },

			{ eBuiltinTrack.AudioEffect_Bus,				"Track_AudioEffect_Bus" },
			{ eBuiltinTrack.AudioEffect_Bitcrusher,			"Track_AudioEffect_Bitcrusher" },
			{ eBuiltinTrack.AudioEffect_Compressor,			"Track_AudioEffect_Compressor" },
			{ eBuiltinTrack.AudioEffect_Delay,				"Track_AudioEffect_Delay" },
			{ eBuiltinTrack.AudioEffect_Gain,				"Track_AudioEffect_Gain" },
			{ eBuiltinTrack.AudioEffect_Hishelf,			"Track_AudioEffect_Hishelf" },
			{ eBuiltinTrack.AudioEffect_Hpf2,				"Track_AudioEffect_Hpf2" },
			{ eBuiltinTrack.AudioEffect_Loshelf,			"Track_AudioEffect_Loshelf" },
			{ eBuiltinTrack.AudioEffect_Lpf2,				"Track_AudioEffect_Lpf2" },
			{ eBuiltinTrack.AudioEffect_Peakeq,				"Track_AudioEffect_Peakeq" },
			{ eBuiltinTrack.AudioEffect_Reverb1,			"Track_AudioEffect_Reverb1" },
			{ eBuiltinTrack.AudioEffect_Tremolo,			"Track_AudioEffect_Tremolo" },
		};

		/// <summary>
		/// Returns the string paired with the value in BuiltinTrackNames. For example,
		/// eBuiltinTrack.Gain gives "Track_Gain".
		/// </summary>
		public static string GetLocalisedTrackName(eBuiltinTrack _int)
		{
			string name;
			if (BuiltinTrackNames.TryGetValue(_int, out name))
				return name;
			// Any enum value without an entry gives null, so callers need a fallback before using
			// the result as text.
			return null;
		}
	}
}
