namespace SolbeTec.Resources
{
    /// <summary>
    /// Publishes the project's code changes to the IDE's code services (no file declares the class; written from its
    /// callers): a bulk change (an import) suspends it until done.
    /// </summary>
    public static class CodePublisher
    {
        private static int ms_suspended;

        /// <summary>Whether publishing is suspended (by any caller).</summary>
        public static bool Suspended => ms_suspended > 0;

        /// <summary>Suspends publishing (true) or ends one suspension (false).</summary>
        public static void Suspend(bool _suspend)
        {
            if (_suspend)
                ms_suspended++;
            else if (ms_suspended > 0)
                ms_suspended--;
        }
    }
}
