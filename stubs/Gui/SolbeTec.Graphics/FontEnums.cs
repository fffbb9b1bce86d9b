// Stands in for the renderer's font settings (SolbeTec.Graphics): how a label's font is smoothed and its style flags;
// kept on the label, nothing is drawn.
namespace SolbeTec.Graphics
{
    public enum eAntiAliasMode
    {
        None,
        NoAntiAlias = None,
        Disabled = None,
        Mono,
        Normal,
        Smooth,
        MultiSample,
    }

}
