/*
 * Keeps one native stream per file path and shares it by reference count. AddRef creates the
 * stream on the first request and returns its handle, ReleaseRef frees it when the count falls
 * back to zero, and GetHandle looks a path up without changing the count. The static map has no
 * lock of its own; YYAL makes these calls while holding lockObj.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SolbeTec.Plugins.Audio.Internal;

internal class Asset : IDisposable
{
    private static Dictionary<string, Asset> instances = new();

    private int handle;
    private int refs;

    private Asset()
    {
        handle = -1;
        refs = 0;
    }

    private static Asset Create(string filepath)
    {
        Asset a = new();
        // If the engine is not initialised, the asset is still returned and cached, with handle
        // -1.
        if (YYAL.Initialised)
        {
            Codec c = ExtToCodec(filepath);
            Result.Check(NativeMethods.StreamCreate(filepath, c, ref a.handle));   
        }
        return a;
    }

    public void Dispose()
    {
        if (handle != -1)
        {
            if (YYAL.Initialised) Result.Check(NativeMethods.StreamFree(handle, true));
            handle = -1;
        }
        GC.SuppressFinalize(this);
    }

    internal static int AddRef(string path)
    {
        if (!instances.TryGetValue(path, out Asset? value))
        {
            value = Create(path);
            instances.Add(path, value);
        }
        value.refs++;
        return value.handle;
    }

    internal static void ReleaseRef(string path)
    {
        if (path == null || !instances.TryGetValue(path, out Asset? value)) return;
        value.refs--;
        if (value.refs != 0) return;
        instances.Remove(path);
        value.Dispose();
    }

    internal static int GetHandle(string path)
    {
        if (path == null || !instances.TryGetValue(path, out Asset? value)) return -1;
        return value.handle;
    }

    private static Codec ExtToCodec(string path)
    {
        // Exact, case-sensitive match: "a.wav" gives Wav, while "a.WAV" or "a.ogg" both give
        // Vorbis.
        if (Path.GetExtension(path) == ".wav") return Codec.Wav;
        return Codec.Vorbis;
    }
}
