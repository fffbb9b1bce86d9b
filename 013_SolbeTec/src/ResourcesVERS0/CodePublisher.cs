namespace SolbeTec.Resources
{
    /// <summary>
    /// The publisher of code to the older text editor (its symbols and completion); off while the code editor
    /// (021) is the IDE's editor.
    /// </summary>
    public static class CodePublisher
    {
        public static bool Active { get; private set; } = true;

        public static void SetActive(bool _active) => Active = _active;

        private static int ms_suspended;

        /// <summary>Whether publishing is suspended (by any caller: a bulk change such as an import).</summary>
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
