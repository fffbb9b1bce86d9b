/*
 * Action kinds numbered 0 to 7 in declaration order, from ACT_NORMAL to ACT_CODE.
 */
namespace SolbeTec.MVCFormat
{
    public enum eAction
    {
        ACT_NORMAL,
        ACT_BEGIN,
        ACT_END,
        ACT_ELSE,
        ACT_EXIT,
        ACT_REPEAT,
        ACT_VARIABLE,
        ACT_CODE
    }
}
