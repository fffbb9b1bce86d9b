namespace SolbeTec.Core.Utils
{
  /// <summary>
  /// Values run 0 to 8 in declaration order. Reordering the entries changes their numbers.
  /// </summary>
  public enum eLog
  {
    Developer,
    Default,
    Verbose,
    Critical,
    Userlevel,
    PluginDev,
    Error,
    Info,
    Debug,
    ePackages,
    Network,
    ConsoleOnly,
    Warn,
    eMarketplace,
    eFileSystem,
    cloud,
    /// <summary>The debugger's messages.</summary>
    Debugger,
    /// <summary>A message the user is shown (besides the log).</summary>
    popup
  }
}
