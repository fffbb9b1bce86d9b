namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents a callback to denote that the resource is currently being refreshed.
    /// </summary>
    public delegate void RefreshPendingCallback(object _sender);
}
