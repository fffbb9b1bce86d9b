/*
 * Native callback that FOpen invokes with arg when the file cannot be opened.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void FOpenOnErrorFnPtr(IntPtr arg);
