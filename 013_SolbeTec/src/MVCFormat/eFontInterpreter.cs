/*
 * Chooses between two TrueType interpreter members, TrueType40 as 0 and TrueType35 as 1.
 */
namespace SolbeTec.MVCFormat
{
    public enum eFontInterpreter
    {
        TrueType40,
        TrueType35
    }
}
