/*
 * Packed 32-bit colours laid out as 0xAABBGGRR: alpha in the top byte and red in the lowest. For
 * example, Orange 0xFF00A5FF has alpha 0xFF, blue 0x00, green 0xA5 and red 0xFF.
 */
namespace SolbeTec.Core.Utils
{
  public enum eColour : uint
  {
    Red = 0xFF0000FF,
    Green = 0xFF00FF00,
    Blue = 0xFFFF0000,
    Cyan = 0xFFFFFF00,
    Purple = 0xFFFF00FF,
    Yellow = 0xFF00FFFF,
    Orange = 0xFF00A5FF,
    White = 0xFFFFFFFF,
    LightGray = 0xFFC0C0C0,
    LightBlue = 0xFFFFA500,
    Gray = 0xFF808080,
    DarkGray = 0xFF404040,
    Black = 0xFF000000,
    DarkRed = 0xFF000080,
    DarkGreen = 0xFF008000,
    DarkBlue = 0xFF800000,
    DarkCyan = 0xFF808000,
    DarkPurple = 0xFF800080,
    DarkYellow = 0xFF008080,
    /// <summary>
    /// NOALPHA entries repeat the colours with a zero alpha byte, and HALFALPHA_White uses alpha
    /// 0x80.
    /// </summary>
    NOALPHA_Red = 0x0000FF,
    NOALPHA_Green = 0x00FF00,
    NOALPHA_Blue = 0xFF0000,
    NOALPHA_Cyan = 0xFFFF00,
    NOALPHA_Purple = 0xFF00FF,
    NOALPHA_Yellow = 0x00FFFF,
    NOALPHA_White = 0xFFFFFF,
    NOALPHA_LightGray = 0xC0C0C0,
    NOALPHA_Gray = 0x808080,
    NOALPHA_DarkGray = 0x404040,
    NOALPHA_Black = 0x000000,
    NOALPHA_DarkRed = 0x000080,
    NOALPHA_DarkGreen = 0x008000,
    NOALPHA_DarkBlue = 0x800000,
    NOALPHA_DarkCyan = 0x808000,
    NOALPHA_DarkPurple = 0x800080,
    NOALPHA_DarkYellow = 0x008080,
    HALFALPHA_White = 0x80FFFFFF,
    SlateGrey = 0xFF584D47
  }
}
