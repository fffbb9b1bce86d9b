/*
 * Cdecl open callback that reports success through onload and failure through onerror.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void FOpenFnPtr(string filename, IntPtr arg, FOpenOnLoadFnPtr onload, FOpenOnErrorFnPtr onerror);
