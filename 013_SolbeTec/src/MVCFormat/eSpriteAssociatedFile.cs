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
        SpineTexture = 3
    }
}
