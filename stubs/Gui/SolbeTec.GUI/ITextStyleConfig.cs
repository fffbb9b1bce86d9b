// Stands in for the GUI toolkit's text style of an editor gadget (SolbeTec.GUI.ITextStyleConfig): what its implementers
// give (colours and fonts by kind of text) is read by the text renderer only, which draws nothing headless.
namespace SolbeTec.GUI
{
    public interface ITextStyleConfig
    {
    }
}
