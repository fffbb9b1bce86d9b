// Stands in for the GUI toolkit's style-sheet property modes (SolbeTec.GUI.Styles.eCSSMode): how a [CSS] property
// is read from the gadget's style (nothing is styled headless).
namespace SolbeTec.GUI.Styles
{
    public enum eCSSMode
    {
        None,
        Default,
        Normal,
        Read,
        Colour,
        InstanceOnly,
        SetOrAppend,
        BOTH,
    }
}
