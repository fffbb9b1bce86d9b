// Stands in for the OS layer's mouse buttons (SolbeTec.Core.Utils.eMouseButtons).
namespace SolbeTec.Core.Utils
{
    [Flags]
    public enum eMouseButtons
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4,
    }
}
