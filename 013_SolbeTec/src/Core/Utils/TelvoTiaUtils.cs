using SolbeTec.Core.Utils;

namespace SolbeTec
{
    /// <summary>The image helpers beside TelvoTia (no file declares the class; written from its callers).</summary>
    public static class TelvoTiaUtils
    {
        /// <summary>The images still being read.</summary>
        public static int LoadQueueCount => ImageManager.LoadQueueCount;
    }
}
