/*
 * Native callback that FOpen invokes with the opened file's GCHandle pointer and arg.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void FOpenOnLoadFnPtr(IntPtr file, IntPtr arg);
