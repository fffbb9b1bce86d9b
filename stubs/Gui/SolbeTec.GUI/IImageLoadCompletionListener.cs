// Stands in for the GUI toolkit's image loading listener (SolbeTec.GUI.IImageLoadCompletionListener): images load at
// once headless, so no completion is ever pending.
namespace SolbeTec.GUI
{
    public class AsyncImageLoadCompletions
    {
    }

    public interface IImageLoadCompletionListener
    {
        void ImageLoadCompletionHandler(AsyncImageLoadCompletions recentCompletions) { }
    }
}
