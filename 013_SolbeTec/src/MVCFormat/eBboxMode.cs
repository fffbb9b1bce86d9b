/*
 * How a bounding box is set: automatically, as the full image, or manually.
 */
namespace SolbeTec.MVCFormat
{
    public enum eBboxMode
    {
        Automatic,
        FullImage,
        Manual
    }
}
