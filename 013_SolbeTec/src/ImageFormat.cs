namespace SolbeTec
{
    /// <summary>
    /// The file formats an image is read or written in (no file declares the enum; written from its callers: the
    /// image class's Format, the platform options' expected icon formats).
    /// </summary>
    public enum ImageFormat
    {
        None,
        Unknown,
        PNG,
        NoAlphaPNG,
        BMP,
        ICO,
        RGBA8888,
    }
}
