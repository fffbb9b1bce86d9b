namespace CorePlugins
{
    /// <summary>
    /// The host's log, set as Log.LogImplementation.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// The host's log levels (as SolbeTec.eLog).
        /// </summary>
        enum eLog
        {
            Developer,
            Default,
            Verbose,
            Critical,
            Userlevel,
            PluginDev
        }

        void Write(eLog level, string text, params object[] list);
        void WriteLine(eLog level, string text, params object[] list);
    }
}
