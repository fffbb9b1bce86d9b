/*
 * Built-in track kinds numbered from 0 in declaration order, UserDefined first, each member one
 * more than the one before.
 */
namespace SolbeTec.MVC.Sequences
{
    public enum eBuiltinTrack
    {
        /// <summary>
        /// Values follow declaration order, so inserting a member shifts every later number; for
        /// example Position is 14 and Scale is 15.
        /// </summary>
        UserDefined = 0x00,
        __X__,
        __Y__,
        __ScaleX__,
        __ScaleY__,
        Gain,
        Pitch,
        Falloff,
        Rotation,
        BlendAdd,
        BlendMultiply,
        ClippingMask,
        Mask,
        Subject,
        Position,
        Scale,
        Origin,
        ImageSpeed,
        ImageIndex,
        ImageAngle,
        ImageBlend,
        Group,
        Width,
        Height,
        /// <summary>
        /// The audio effect tracks take values 24 (Bitcrusher) through 35 (Tremolo).
        /// </summary>
        AudioEffect_Bitcrusher,
        AudioEffect_Bus,
        AudioEffect_Compressor,
        AudioEffect_Delay,
        AudioEffect_Gain,
        AudioEffect_Hishelf,
        AudioEffect_Hpf2,
        AudioEffect_Loshelf,
        AudioEffect_Lpf2,
        AudioEffect_Peakeq,
        AudioEffect_Reverb1,
        AudioEffect_Tremolo,
        CharacterSpacing,
        FrameSize,
        LineSpacing,
        ParagraphSpacing,
        /// <summary>
        /// The text effect tracks take values 40 (CoreColour) through 49 (Thickness).
        /// </summary>
        TextEffect_CoreColour,
        TextEffect_GlowColour,
        TextEffect_GlowEnd,
        TextEffect_GlowStart,
        TextEffect_OutlineColour,
        TextEffect_OutlineDistance,
        TextEffect_ShadowColour,
        TextEffect_ShadowOffset,
        TextEffect_ShadowSoftness,
        TextEffect_Thickness
    }
}
