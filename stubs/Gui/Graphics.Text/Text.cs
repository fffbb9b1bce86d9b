// Stands in for the renderer's text drawing (Graphics.Text.Text): headless, nothing is drawn.
namespace Graphics.Text
{
    public class Text
    {
        /// <summary>Texts drawn together; headless, it only collects them.</summary>
        public class BatchState
        {
        }
    }
}
