/*
 * Wraps the native audio library behind a single lock. Init registers managed file and log
 * callbacks, starts the engine and allocates two native buffers, and Quit releases them. Most
 * wrappers take lockObj, check Initialised and forward to NativeMethods, returning a default such
 * as -1, 0 or false when the engine is down. Native file access comes back into this class through
 * FOpen, FRead, FSeek, FTell and FClose, which hand a FileHandle to the native side as a GCHandle
 * pointer. Tick must be called regularly to advance the engine and drain its end-of-playback
 * queue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.Audio.Internal;
using SolbeTec.Resources.YYAL.Enums;
using NativeMethods = SolbeTec.Plugins.Audio.Internal.NativeMethods;

namespace SolbeTec.Plugins.Audio;

internal static class YYAL
{
    /// <summary>
    /// Set to true only after every Init step has run without throwing; the wrappers read it under
    /// lockObj.
    /// </summary>
    internal static bool Initialised { get; private set; } = false;
    /// <summary>
    /// Serialises engine calls and access to the Asset map; the file and log callbacks do not take
    /// it.
    /// </summary>
    private static readonly object lockObj = new();
    /// <summary>
    /// Handle of the group that Init creates as "default"; Quit frees it and resets the field to
    /// -1.
    /// </summary>
    private static int defaultGroupHandle = -1;
    /// <summary>
    /// Native buffer that every AudioPlay call reuses for the marshalled playback configuration; it
    /// is valid only between Init and Quit.
    /// </summary>
    private static nint playbackConfigPtr = nint.Zero;
    /// <summary>
    /// Native buffer that Tick passes for each popped end-of-playback event; it is allocated in
    /// Init and freed in Quit.
    /// </summary>
    private static nint playbackEventPtr = nint.Zero;
    // The callback tables stay referenced here so their delegates outlive the native registration.
    private static FsFns fsFns;
    private static LogFns logFns;

    /// <summary>
    /// An opened file handed to the native side. Stream is null when opening failed, and FOpen then
    /// reports the failure through onerror.
    /// </summary>
    private class FileHandle : IDisposable
    {
        public FileStream? Stream { get; private set; }
        
        public FileHandle(string path)
        {
            // Opened read-only with Read and Delete sharing, so other readers and deletion of the
            // file are not blocked while the engine streams it.
            try { Stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete); }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, $"[yyal] Exception thrown when opening file: {e.Message}");
                Stream = null;
            }
        }
        public void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
        }
    }

    internal static bool Init()
    {
        lock (lockObj)
        {
            // Repeat calls return at once. After a failed attempt Initialised is still false, so
            // the next call tries again.
            if (Initialised) return true;
            
            try
            {
                // Result.Check logs and returns, so a bad code here does not stop initialisation;
                // only exceptions reach the catch below.
                Result.Check(NativeMethods.SetAllocatorFunctions(nint.Zero));
                
                fsFns = new()
                {
                    fopen  = FOpen,
                    fclose = FClose,
                    fread  = FRead,
                    fseek  = FSeek,
                    ftell  = FTell
                };
                // The table is marshalled into temporary native memory only for the registration
                // call and is freed right after it returns.
                nint fsFnsPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<FsFns>());
                System.Runtime.InteropServices.Marshal.StructureToPtr(fsFns, fsFnsPtr, true);
                Result.Check(NativeMethods.SetFilesystemFunctions(fsFnsPtr));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(fsFnsPtr);
                
                logFns = new()
                {
                    log = LogCallback
                };
                Result.Check(NativeMethods.SetLogFunctions(ref logFns));
                
                Result.Check(NativeMethods.SetMutexFunctions(nint.Zero));
                Result.Check(NativeMethods.SetThreadFunctions(nint.Zero));

                // The filesystem, log, allocator, mutex and thread hooks are all set before the
                // engine itself is initialised.
                Result.Check(NativeMethods.Init());
                
                // Engine-wide defaults applied once after start-up: clamped linear falloff, a
                // fixed listener orientation and a group named "default".
                Result.Check(NativeMethods.EngineSetFalloffModel(FalloffModel.Linear_Clamped));
                Result.Check(NativeMethods.ListenerSetOrientation(0, 0, 0, 1, 0, -1, 0));
                Result.Check(NativeMethods.GroupCreate("default", "", ref defaultGroupHandle));
                
                // Both buffers are allocated once and reused under lockObj, so AudioPlay and Tick
                // need no allocation per call.
                playbackConfigPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<Internal.PlaybackConfiguration>());
                playbackEventPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<EndOfPlaybackEvent>());
                
                Initialised = true;
            }
            catch (Exception e)
            {
                NorraVio.PrintException("YYAL Failed to Initialise", e);
                // The warning dialog is queued through WindowManager.OnPostLayout.DoOnce instead
                // of being shown here.
                WindowManager.OnPostLayout.DoOnce(() =>
                {
                    MessageDialog.ShowWarning("yyal_init_failed_title", "yyal_init_failed");
                });
            }
        }
        return Initialised;
    }

    internal static void Quit()
    {
        lock (lockObj)
        {
            if (!Initialised) return;
            // Teardown order: the default group is freed before the engine quits, the native
            // buffers are freed afterwards, and Initialised drops to false last so the wrappers
            // stop forwarding.
            Result.Check(NativeMethods.GroupFree(defaultGroupHandle));
            defaultGroupHandle = -1;
            Result.Check(NativeMethods.Quit());
            System.Runtime.InteropServices.Marshal.FreeHGlobal(playbackConfigPtr);
            playbackConfigPtr = nint.Zero;
            System.Runtime.InteropServices.Marshal.FreeHGlobal(playbackEventPtr);
            playbackEventPtr = nint.Zero;
            Initialised = false;
        }
    }

    internal static void Tick()
    {
        lock (lockObj)
        {
            if (!Initialised) return;
            Result.Check(NativeMethods.Tick());
            // Drains the end-of-playback queue, with each popped event overwriting the same
            // playbackEventPtr buffer. The loop ends on the first code other than None, such as
            // Done.
            while (!Result.Failed(NativeMethods.PopEndOfPlaybackEvent(playbackEventPtr)))
            {
            }
        }
    }
    
    /// <summary>
    /// Open callback for the native side. On failure it calls onerror with arg and returns. On
    /// success it roots the FileHandle with a GCHandle and gives onload that handle's pointer,
    /// which the native side later passes back as stream to FRead, FSeek, FTell and FClose.
    /// </summary>
    private static void FOpen(string filename, nint arg, FOpenOnLoadFnPtr onload, FOpenOnErrorFnPtr onerror)
    {
        FileHandle handle = new(filename);

        if (handle.Stream == null)
        {
            onerror(arg);
            return;
        }

        System.Runtime.InteropServices.GCHandle gchandle = System.Runtime.InteropServices.GCHandle.Alloc(handle);
        onload(System.Runtime.InteropServices.GCHandle.ToIntPtr(gchandle), arg);
    }

    /// <summary>
    /// Recovers the FileHandle from the GCHandle pointer, closes its stream, frees the GCHandle and
    /// returns 0; the pointer must not be used afterwards. Returns -1 when the target is not a
    /// FileHandle.
    /// </summary>
    private static int FClose(nint stream)
    {
        System.Runtime.InteropServices.GCHandle gchandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(stream);
        if (gchandle.Target is FileHandle handle)
        {
            handle.Dispose();
            gchandle.Free();
            return 0;
        }

        return -1;
    }

    /// <summary>
    /// Follows fread: it reads up to size*count bytes and returns how many whole items arrived. For
    /// example, size 4 and count 10 ask for 40 bytes; if the stream yields 38, all 38 bytes are
    /// copied and 38/4 = 9 is returned.
    /// </summary>
    private static nuint FRead(nint buffer, nuint size, nuint count, nint stream)
    {
        if (size == 0 || count == 0) return 0;
        
        System.Runtime.InteropServices.GCHandle gchandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(stream);
        if (gchandle.Target is not FileHandle handle) return 0;

        nuint numToRead = (size * count);
        // Requests above int.MaxValue bytes return 0, because the managed buffer and Stream.Read
        // take an int length.
        if (numToRead > int.MaxValue) return 0;
        int numToReadAsInt = (int)numToRead;
        byte[] bytes = new byte[numToReadAsInt];
        
        int read = handle.Stream.Read(bytes, 0, numToReadAsInt);
        // At end of stream this returns 0 without copying anything.
        if (read == 0) return 0;
        
        System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, read);
        return ((nuint)read / size);
    }

    private static int FSeek(nint stream, long offset, int origin)
    {
        System.Runtime.InteropServices.GCHandle gchandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(stream);
        if (gchandle.Target is not FileHandle handle) return -1;
        
        // Maps C seek origins 0, 1 and 2 to Begin, Current and End; any other value is treated as
        // Begin. The method reports 0 once Seek returns.
        SeekOrigin oAsDotNetEnum = origin switch
        {
            0 => SeekOrigin.Begin,
            1 => SeekOrigin.Current,
            2 => SeekOrigin.End,
            _ => SeekOrigin.Begin
        };
        
        handle.Stream.Seek(offset, oAsDotNetEnum);
        return 0;
    }

    private static long FTell(nint stream)
    {
        System.Runtime.InteropServices.GCHandle gchandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(stream);
        // Returns -1 for an unknown handle, otherwise the managed stream's byte position.
        if (gchandle.Target is not FileHandle handle) return -1;
        return handle.Stream.Position;
    }

    private static void LogCallback(int level, nint msg)
    {
        // The native level is not used: every message is read as an ANSI string and logged as
        // Error.
        Log.WriteLine(eLog.Error, "[yyal] " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(msg));
    }

    internal static int RefAsset(string path)
    {
        lock (lockObj)
        {
            // Returns -1 without touching the Asset map while the engine is down. Otherwise each
            // call adds one reference, which UnrefAsset must release.
            return Initialised ? Internal.Asset.AddRef(path) : -1;
        }
    }

    internal static void UnrefAsset(string path)
    {
        lock (lockObj)
        {
            // Dropping the last reference for a path frees its native stream.
            if (Initialised) Internal.Asset.ReleaseRef(path);
        }
    }

    /// <summary>
    /// Waits up to about one second for the asset's native audio to go away. It polls AudioExists
    /// every 10 ms for at most 100 attempts and then returns either way. A path with no asset
    /// handle returns immediately.
    /// </summary>
    internal static async Task AwaitFileRelease(string path)
    {
        int handle = GetAssetHandleFromPath(path);
        if (handle == -1) return;
        
        int attempts = 100;
        // Each AudioExists call takes lockObj on its own, so the lock is not held across the
        // delays.
        while (AudioExists(handle) && attempts > 0)
        {
            await Task.Delay(10);
            attempts--;
        }
    }

    /// <summary>
    /// Locks, forwards only when the engine is initialised, and otherwise returns the default,
    /// false here; the getters below follow the same pattern.
    /// </summary>
    internal static bool AudioExists(int handle)
    {
        bool result = false;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioExists(handle, ref result));
        }
        return result;
    }

    internal static float AudioGetDuration(int handle)
    {
        float result = 0f;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioGetDuration(handle, ref result));
        }
        return result;
    }

    /// <summary>
    /// Does not check Initialised: the Asset map alone decides, returning -1 for a null or
    /// unreferenced path.
    /// </summary>
    internal static int GetAssetHandleFromPath(string path)
    {
        lock (lockObj)
        {
            return Internal.Asset.GetHandle(path);
        }
    }
    
    /// <summary>
    /// The configuration is built before lockObj is taken. Marshalling into the shared
    /// playbackConfigPtr and the native play call both happen inside the lock, so concurrent plays
    /// cannot overwrite the buffer mid-call. result starts at -1 and keeps that value when the
    /// engine is down.
    /// </summary>
    internal static int AudioPlay(string path, PlaybackConfiguration config)
    {
        Internal.PlaybackConfiguration c = Internal.PlaybackConfiguration.FromExposedConfiguration(path, config);
        int result = -1;
        lock (lockObj)
        {
            if (Initialised)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(c, playbackConfigPtr, false);
                Result.Check(NativeMethods.AudioPlay(playbackConfigPtr, ref result));   
            }
        }
        return result;
    }

    internal static void AudioStop(int handle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioStop(handle));
        }
    }

    internal static void AudioPause(int handle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioPause(handle));
        }
    }
    
    internal static void AudioResume(int handle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioResume(handle));
        }
    }

    internal static bool AudioIsPlaying(int handle)
    {
        bool result = false;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioIsPlaying(handle, ref result));
        }
        return result;
    }

    internal static bool AudioIsPaused(int handle)
    {
        bool result = false;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioIsPaused(handle, ref result));   
        }
        return result;
    }

    internal static bool AudioLoopGetState(int handle)
    {
        bool result = false;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.LoopGetState(handle, ref result));
        }
        return result;
    }
    
    internal static void AudioLoopSetState(int handle, bool state)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.LoopSetState(handle, state));
        }
    }

    internal static float AudioGetGain(int handle)
    {
        float result = 0f;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioGetGain(handle, ref result));
        }
        return result;
    }

    /// <summary>
    /// rampTimeMs defaults to 0 and is passed straight to the native call.
    /// </summary>
    internal static void AudioSetGain(int handle, float gain, int rampTimeMs = 0)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioSetGain(handle, gain, rampTimeMs));
        }
    }

    internal static float AudioGetPlaybackPosition(int handle)
    {
        float result = 0f;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioGetPlaybackPosition(handle, ref result));
        }
        return result;
    }

    internal static void AudioSetPlaybackPosition(int handle, float timeSecs)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.AudioSetPlaybackPosition(handle, timeSecs));
        }
    }

    internal static int EmitterCreate()
    {
        int result = -1;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterCreate(ref result));
        }
        return result;
    }

    internal static void EmitterFree(int handle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterFree(handle));
        }
    }

    internal static void EmitterSetPosition(int emitterHandle, double x, double y, double z)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterSetPosition(emitterHandle, x, y, z));
        }
    }

    internal static void EmitterSetFalloff(int emitterHandle, double falloffRef, double falloffMax, double falloffFac)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterSetFalloff(emitterHandle, falloffRef, falloffMax, falloffFac));
        }
    }

    internal static void EmitterSetGain(int emitterHandle, double gain)
    {
        lock (lockObj)
        {
            // Passes 0 in the position where AudioSetGain passes rampTimeMs.
            if (Initialised) Result.Check(NativeMethods.EmitterSetGain(emitterHandle, gain, 0));
        }
    }

    internal static void EmitterSetPitch(int emitterHandle, double pitch)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterSetPitch(emitterHandle, pitch));
        }
    }
    
    internal static void EmitterSetBus(int emitterHandle, int busHandle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EmitterSetBus(emitterHandle, busHandle));
        }
    }

    internal static int BusCreate()
    {
        int result = -1;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusCreate(ref result));
        }
        return result;
    }

    internal static void BusFree(int busHandle)
    {
        // A handle of -1 is skipped before locking; BusCreate returns -1 when the engine is down.
        if (busHandle == -1) return;
        
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusFree(busHandle));
        }
    }

    internal static double BusGetParameter(int busHandle, int parameter)
    {
        double result = 0d;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusGetParameter(busHandle, parameter, ref result));
        }
        return result;
    }

    internal static void BusSetParameter(int busHandle, int parameter, double val)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusSetParameter(busHandle, parameter, val));
        }
    }

    internal static int BusGetEffect(int busHandle, int effectSlot)
    {
        int result = -1;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusGetEffect(busHandle, effectSlot, ref result));
        }
        return result;
    }

    internal static void BusSetEffect(int busHandle, int effectSlot, int effectHandle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusSetEffect(busHandle, effectSlot, effectHandle));
        }
    }

    internal static void BusClearEffect(int busHandle, int effectSlot)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.BusClearEffect(busHandle, effectSlot));
        }
    }

    /// <summary>
    /// parameters is passed to the native call as given; the returned handle stays -1 when the
    /// engine is down.
    /// </summary>
    internal static int EffectCreate(eAudioEffectType type, double[] parameters)
    {
        int result = -1;
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EffectCreate(type, parameters, ref result));
        }
        return result;
    }

    internal static void EffectFree(int handle)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EffectFree(handle));
        }
    }

    internal static void EffectSetParameter(int handle, int parameter, double value)
    {
        lock (lockObj)
        {
            if (Initialised) Result.Check(NativeMethods.EffectSetParameter(handle, parameter, value));
        }
    }
}
