namespace SolbeTec.MVC.Sequences
{
    /// <summary>
    /// UserDefined is 0 and the rest count up from 1. Existing values must not be reordered.
    /// </summary>
    public enum eBuiltinTrack
    {
        UserDefined = 0x00,
        /// <summary>
        /// The underscored axis tracks are separate members from Position and Scale.
        /// </summary>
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
        Height
    }
}
