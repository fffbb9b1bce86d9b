using System;
using SolbeTec.Core.Utils;

namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>The time the last frame took (what a tick adds to its timers).</summary>
        public static TimeSpan DeltaTime { get; private set; }

        /// <summary>Raised when the system's fonts change (fonts installed or removed while the IDE runs).</summary>
        public static WeakEvent<EmptyCallback> OnSystemFontsUpdated { get; } = new WeakEvent<EmptyCallback>();

        private static void FrameStarted(TimeSpan _deltaTime) => DeltaTime = _deltaTime;
    }
}
