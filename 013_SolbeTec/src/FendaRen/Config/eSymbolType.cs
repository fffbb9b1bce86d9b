/*
 * Symbol kinds. eMaxTypes comes last and equals 17, the count of entries before it, so inserting
 * an entry changes it.
 */
namespace FendaRen.Config
{
    public enum eSymbolType
    {
        eNone,
        eEnumEntry,
        eGlobal,
        eLocal,
        eStatic,
        eVariable,
        eBuiltInVariable,
        eMacro,
        eEnum,
        eKeyword,
        eConstant,
        eFunction,
        eScript,
        eResource,
        eObsolete,
        eRegionKeyword,
        eStructMember,
        eMaxTypes
    }
}
