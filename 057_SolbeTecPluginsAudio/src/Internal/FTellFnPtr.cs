/*
 * Cdecl callback returning the current stream position, or -1 for an unknown handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate long FTellFnPtr(IntPtr stream);
