namespace SolbeTec
{
    // Callback without arguments or result.
    public delegate void EmptyCallback();

    // Log levels.
    public enum eLog
    {
        /// <summary>
        /// Members take 0 to 5 in declaration order. Inserting a member shifts later values.
        /// </summary>
        Developer,
        Default,
        Verbose,
        Critical,
        Userlevel,
        PluginDev
    }
}
