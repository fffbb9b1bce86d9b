/*
 * Kinds of symbol used for autocompletion, numbered from eNone at 0 in the order they are
 * declared.
 */
using System.Diagnostics.CodeAnalysis;

namespace FendaRen.Config
{
    // Symbol type, for autocompletion etc 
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
        /// <summary>
        /// Its value is 17, the number of entries before it.
        /// </summary>
        eMaxTypes
    };
}
