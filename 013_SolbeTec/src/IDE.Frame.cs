using System;
using SolbeTec.Core.Utils;

namespace SolbeTec
{
    public partial class IDE
    {
        /// <summary>Raised when the system's fonts change (fonts installed or removed while the IDE runs).</summary>
        public static WeakEvent<EmptyCallback> OnSystemFontsUpdated { get; } = new WeakEvent<EmptyCallback>();
    }
}
