// Stands in for the GUI toolkit's keyboard flow directions (SolbeTec.GUI.eFlowDirection).
namespace SolbeTec.GUI
{
    public enum eFlowDirection
    {
        NEXT,
        PREVIOUS,
    }
}
