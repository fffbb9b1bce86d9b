namespace SolbeTec.Resources
{
    /// <summary>
    /// Source control state of a resource: unknown, clean, modified or conflicted.
    /// </summary>
    public enum ResourceSCMState
    {
        Unknown,
        Clean,
        Modified,
        Conflicted
    }
}
