/*
 * Enumerations with no logic: action kinds, execution types, argument types, special object
 * indices, sprite collision kinds and extension kinds. Several pin explicit numbers, so those
 * values matter wherever they are stored or compared.
 */
using System.Reflection.Emit;

namespace ProjectTool.Legacy
{
    #region Enums

    public enum eAction
    {
        /// <summary>
        /// Values run from 0 to 7 in declaration order, as the trailing comments note.
        /// </summary>
        ACT_NORMAL = 0,
        ACT_BEGIN,   //1
        ACT_END,     //2
        ACT_ELSE,    //3
        ACT_EXIT,    //4
        ACT_REPEAT,  //5
        ACT_VARIABLE,//6
        ACT_CODE     //7
    }

    public enum eExecuteTypes
    {
        EXE_NOTHING,
        EXE_FUNCTION,
        EXE_CODE
    }

    // ARGUMENTS AND DIALOG STUFF

    public enum eArgTypes
    {
        /// <summary>
        /// Explicit values run from -1 to 15 with no gaps.
        /// </summary>
        ARG_CONSTANT = -1,
        ARG_EXPRESSION = 0,
        ARG_STRING = 1,
        ARG_STRINGEXP = 2,
        ARG_BOOLEAN = 3,
        ARG_MENU = 4,
        ARG_SPRITE = 5,
        ARG_SOUND = 6,
        ARG_BACKGROUND = 7,
        ARG_PATH = 8,
        ARG_SCRIPT = 9,
        ARG_OBJECT = 10,
        ARG_ROOM = 11,
        ARG_FONTR = 12,
        ARG_COLOR = 13,
        ARG_TIMELINE = 14,
        ARG_FONT = 15
    }

    public enum eObject
    {
        /// <summary>
        /// All values are negative. The sequence skips -8 and -10 through -14.
        /// </summary>
        OBJECT_SELF = -1,
        OBJECT_OTHER = -2,
        OBJECT_ALL = -3,
        OBJECT_NOONE = -4,
        OBJECT_GLOBAL = -5,
        OBJECT_NOTSPECIFIED = -6,

        OBJECT_LOCAL = -7,      // For new in gml class members
        OBJECT_REF = -9,        // Points to a pointer to an instance

        OBJECT_ARGUMENT = -15,
        OBJECT_STATIC = -16
    }

    public enum eGMSpriteColKind
    {
        /// <summary>
        /// Explicit values run from 0 to 6 in order.
        /// </summary>
        Precise                          = 0,
        Rectangle                        = 1,
        Ellipse                          = 2,
        Diamond                          = 3,
        PrecisePerFrame                  = 4,
        RotatedRectangle                 = 5,
        SpineMesh                        = 6,
    };




    internal enum ExtensionKind {
            /// <summary>
            /// Dll through Other take 1 to 4 after Undefined. Error, Stdcall and Cdecl are pinned
            /// at -1, 11 and 12.
            /// </summary>
            Undefined = 0,
            Dll,
            Gml,
            Lib,
            Other,
            Error = -1,
            Stdcall = 11,
            Cdecl = 12
        }
        #endregion
}
