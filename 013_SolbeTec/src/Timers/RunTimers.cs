using System;
using System.Diagnostics;

namespace SolbeTec.Timers
{
    /// <summary>How long the IDE has been in use (from callers: the about box shows it).</summary>
    public static class RunTimers
    {
        /// <summary>The time since this IDE started.</summary>
        public static TimeSpan OverallUseTime()
        {
            return DateTime.Now - Process.GetCurrentProcess().StartTime;
        }
    }

    /// <summary>The use-time display (from callers: only its localised time format).</summary>
    public class RuntimerGadget
    {
        /// <summary>The language string key of the TimeSpan format the time is shown in.</summary>
        public const string TIME_FORMAT = "RunTimer_TimeFormat";
    }
}
