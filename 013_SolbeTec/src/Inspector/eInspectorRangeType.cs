/*
 * Picks whether an inspector range holds whole numbers or floating-point values.
 */
namespace SolbeTec.Inspector
{
    public enum eInspectorRangeType
    {
        Integer,
        Float
    }
}
