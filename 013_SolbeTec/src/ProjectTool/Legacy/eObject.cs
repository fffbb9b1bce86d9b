/*
 * Negative sentinel object ids; the values skip -8 and -10 through -14.
 */
using Core.CoreOS.FileAPI;
using GMSCLibrary23;

namespace ProjectTool.Legacy
{
  public enum eObject
  {
    OBJECT_SELF = -1,
    OBJECT_OTHER = -2,
    OBJECT_ALL = -3,
    OBJECT_NOONE = -4,
    OBJECT_GLOBAL = -5,
    OBJECT_NOTSPECIFIED = -6,
    OBJECT_LOCAL = -7,
    OBJECT_REF = -9,
    OBJECT_ARGUMENT = -15,
    OBJECT_STATIC = -16
  };
}
