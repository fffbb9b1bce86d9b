// Stands in for the GUI toolkit's file input (SolbeTec.GUI.Gadgets.FileInputGadget): a path typed or browsed for.
namespace SolbeTec.GUI.Gadgets
{
    public class FileInputGadget : TextBox
    {
    }
}
