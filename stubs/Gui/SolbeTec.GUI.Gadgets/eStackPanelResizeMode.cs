// Stands in for the GUI toolkit's stack panel sizing (SolbeTec.GUI.Gadgets.eStackPanelResizeMode).
namespace SolbeTec.GUI.Gadgets
{
    public enum eStackPanelResizeMode
    {
        Expand,
        Contract,
    }
}
