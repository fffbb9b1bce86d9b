/*
 * Cdecl close callback; YYAL.FClose frees the GCHandle and returns 0, otherwise -1.
 */
using System;
using System.Runtime.InteropServices;
namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FCloseFnPtr(IntPtr stream);
