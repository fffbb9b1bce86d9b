// Stands in for the GUI toolkit's stack panel (SolbeTec.GUI.Gadgets.StackPanel): a container.
namespace SolbeTec.GUI.Gadgets
{
    public class StackPanel : GUIBase
    {
    }
}
