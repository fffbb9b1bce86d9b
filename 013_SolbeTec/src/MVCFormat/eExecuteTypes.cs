/*
 * What an action executes: nothing, a function, or code, valued 0 to 2.
 */
namespace SolbeTec.MVCFormat
{
    public enum eExecuteTypes
    {
        EXE_NOTHING,
        EXE_FUNCTION,
        EXE_CODE
    }
}
