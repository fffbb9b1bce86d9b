/*
 * Single-entry table that Init passes by ref to register LogCallback natively.
 */
using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

[StructLayout(LayoutKind.Sequential)]
internal struct LogFns
{
    public LogFnPtr log;
}
