// Stands in for the GUI toolkit's window title bar (SolbeTec.GUI.Gadgets.TitleBar): the bar showing a window's title.
namespace SolbeTec.GUI.Gadgets
{
    public class TitleBar : Label
    {
    }
}
