namespace SolbeTec
{
    /// <summary>The file formats an image is written in (no file declares the enum; written from its callers).</summary>
    public enum ImageFormat
    {
        PNG,
    }
}
