/*
 * Cdecl read callback with fread-style arguments, returning the number of whole items read.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate UIntPtr FReadFnPtr(IntPtr buffer, UIntPtr size, UIntPtr count, IntPtr stream);
