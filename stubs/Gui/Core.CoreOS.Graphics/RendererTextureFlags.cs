// Stands in for the renderer's texture sampling flags and modes (Core.CoreOS.Graphics).
namespace Core.CoreOS.Graphics
{
    [Flags]
    public enum RendererTextureFlags
    {
        None = 0,
        Linear = 1,
        LinearMiniMag = 2,
        NoAlias = 4,
        RTF_CPB = 8,
    }

    public enum RendererTextureMode
    {
        RTM_GBE_CLAMP_TO_EDGE,
    }
}
