namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Backed by a byte, so the values must stay within 0 to 255.
    /// </summary>
    public enum eSpriteAssociatedFile : byte
    {
        SWF = 0,
        Json = 1,
        Atlas = 2,
        SpineTexture = 3,
        Svg = 4,
        /// <summary>No companion file: the frame's own image.</summary>
        Undefined = 255
    }
}
