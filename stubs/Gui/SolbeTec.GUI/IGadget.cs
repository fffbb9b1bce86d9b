// Stands in for the GUI toolkit's gadget interface (SolbeTec.GUI.IGadget).
namespace SolbeTec.GUI
{
    public interface IGadget
    {
    }
}
