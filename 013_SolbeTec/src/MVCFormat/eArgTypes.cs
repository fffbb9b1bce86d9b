/*
 * Argument type codes: ARG_CONSTANT is -1, ARG_EXPRESSION is 0, and the others take explicit
 * values 1 to 15, written in hexadecimal.
 */
namespace SolbeTec.MVCFormat
{
    public enum eArgTypes
    {
        ARG_CONSTANT = -0x1,
        ARG_EXPRESSION = 0x0,
        ARG_STRING = 0x1,
        ARG_STRINGEXP = 0x2,
        ARG_BOOLEAN = 0x3,
        ARG_MENU = 0x4,
        ARG_SPRITE = 0x5,
        ARG_SOUND = 0x6,
        ARG_BACKGROUND = 0x7,
        ARG_PATH = 0x8,
        ARG_SCRIPT = 0x9,
        ARG_OBJECT = 0xA,
        ARG_ROOM = 0xB,
        ARG_FONTR = 0xC,
        ARG_COLOR = 0xD,
        ARG_TIMELINE = 0xE,
        ARG_FONT = 0xF
    }
}
