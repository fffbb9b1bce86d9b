// Stands in for the renderer's texture flags (Core.CoreOS.Graphics.RendererTextureFlags).
namespace Core.CoreOS.Graphics
{
    [Flags]
    public enum RendererTextureFlags
    {
        None = 0,
    }
}
