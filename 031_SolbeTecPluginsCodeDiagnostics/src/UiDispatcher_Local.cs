/*
 * Moves work onto the IDE's main thread: calls made off that thread queue their delegates, and a
 * handler hooked to WindowManager's pre-process event drains the queue. Initialize must run once,
 * or queued work never runs.
 */
using System;
using System.Collections.Concurrent;
using SolbeTec;
using SolbeTec.GUI;

namespace SolbeTec.Plugins.CodeDiagnostics;

internal static class UiDispatcher_Local
{
    public delegate void DispatchDelegate();

    private static bool initialized;
    private static readonly ConcurrentQueue<DispatchDelegate> Queue = new();

    public static void Initialize()
    {
        // A second call throws instead of hooking the drain handler twice.
        if (initialized)
            throw new InvalidOperationException("UiDispatcher already initialized");

        WindowManager.OnPreProcess.DoEveryTime(WindowManager_OnPreProcess);
        initialized = true;
    }

    public static void Invoke(DispatchDelegate action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // On the main thread the action runs at once; otherwise it waits for the next drain.
        if (IDE.IsMainThread)
        {
            action();
            return;
        }

        Queue.Enqueue(action);
    }

    /// <summary>
    /// Always defers, even from the main thread.
    /// </summary>
    public static void Enqueue(DispatchDelegate action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        Queue.Enqueue(action);
    }

    private static void WindowManager_OnPreProcess(TimeSpan delta)
    {
        while (Queue.TryDequeue(out DispatchDelegate? action))
        {
            action(); // now always on main thread
        }
    }
}
