// Stands in for the GUI toolkit's markdown code box (SolbeTec.GUI.Gadgets.HScrollCodeBox): a code block that scrolls across.
namespace SolbeTec.GUI.Gadgets
{
    public class HScrollCodeBox : ScrollPanel
    {
    }
}
