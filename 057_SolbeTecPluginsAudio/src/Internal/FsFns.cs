using System.Runtime.InteropServices;

namespace SolbeTec.Plugins.Audio.Internal;

/// <summary>
/// Table of file callbacks that Init marshals for the native library; the field order must match
/// its layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FsFns
{
    public FOpenFnPtr   fopen;
    public FCloseFnPtr  fclose;
    public FReadFnPtr   fread;
    public FSeekFnPtr   fseek;
    public FTellFnPtr   ftell;
}
