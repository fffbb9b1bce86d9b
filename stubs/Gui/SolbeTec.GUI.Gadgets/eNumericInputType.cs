// Stands in for the GUI toolkit's kinds of number a number box takes (SolbeTec.GUI.Gadgets.eNumericInputType).
namespace SolbeTec.GUI.Gadgets
{
    public enum eNumericInputType
    {
        INTEGER,
        FLOAT,
        HEX,
    }
}
