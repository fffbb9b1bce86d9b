/*
 * Extension kinds; numbering jumps from Other (4) to Stdcall (11), so Cdecl is 12.
 */
namespace ProjectTool.Legacy
{
  enum ExtensionKind { Error = -1, Undefined = 0, Dll, Gml, Lib, Other, Stdcall = 11, Cdecl }
}
