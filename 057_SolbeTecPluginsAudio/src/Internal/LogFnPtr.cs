/*
 * Cdecl log callback; LogCallback ignores level and logs the ANSI message as Error.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void LogFnPtr(int level, IntPtr msg);
