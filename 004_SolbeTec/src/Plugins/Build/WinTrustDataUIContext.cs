namespace SolbeTec.Plugins.Build
{
    enum WinTrustDataUIContext : uint
    {
        /// <summary>
        /// Use when executing.
        /// </summary>
        Execute = 0,
        /// <summary>
        /// Use when installing.
        /// </summary>
        Install = 1,
    }
}
