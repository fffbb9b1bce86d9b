/*
 * Bit flags for new project options; each member is its own bit, so they combine.
 */
using System;

namespace SolbeTec.MVC
{
    [Flags]
    public enum eNewProjectFlags
    {
        GameMakerLanguage = 1 << 0,
        DragAndDrop = 1 << 1,
        JavaScript = 1 << 2,
        Inherit = 1 << 3
    };
}
