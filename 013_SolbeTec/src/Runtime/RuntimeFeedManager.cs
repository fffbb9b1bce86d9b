namespace SolbeTec.Runtime
{
    /// <summary>The runtime feeds the IDE reads (no file declares the class, written from its callers): whether the feed in use is the beta one.</summary>
    public static class RuntimeFeedManager
    {
        public static bool IsBeta { get; set; }
    }
}
