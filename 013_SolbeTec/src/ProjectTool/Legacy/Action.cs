/*
 * Legacy enums for action kinds, execution types, argument types and sprite collision kinds,
 * numbered in declaration order unless set explicitly.
 */
using Core.CoreOS.FileAPI;
using GMSCLibrary23;

namespace ProjectTool.Legacy
{
  public enum eAction 
  { 
    ACT_NORMAL, ACT_BEGIN, ACT_END, ACT_ELSE, ACT_EXIT, ACT_REPEAT, ACT_VARIABLE, ACT_CODE 
  };

  public enum eExecuteTypes 
  { 
    EXE_NOTHING, EXE_FUNCTION, EXE_CODE
  };

  public enum eArgTypes 
  { 
    /// <summary>
    /// ARG_STRING continues from ARG_EXPRESSION as 1, so ARG_FONT is 15.
    /// </summary>
    ARG_CONSTANT = -1, ARG_EXPRESSION = 0, ARG_STRING, ARG_STRINGEXP, ARG_BOOLEAN, 
    ARG_MENU, ARG_SPRITE, ARG_SOUND, ARG_BACKGROUND, ARG_PATH,
    ARG_SCRIPT, ARG_OBJECT, ARG_ROOM, ARG_FONTR, ARG_COLOR, ARG_TIMELINE, ARG_FONT
  };

  public enum eGMSpriteColKind
  {
    Precise,
    Rectangle,
    Ellipse,
    Diamond,
    PrecisePerFrame,
    RotatedRectangle,
    SpineMesh
  }
}
