/*
 * Cdecl seek callback; FSeek maps origin 0, 1 and 2 to Begin, Current and End.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int FSeekFnPtr(IntPtr stream, long offset, int origin);
