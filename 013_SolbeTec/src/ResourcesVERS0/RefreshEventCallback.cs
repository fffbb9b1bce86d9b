namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents a callback to denote that the resource has been refreshed.
    /// </summary>
    public delegate void RefreshEventCallback(object _sender);
}
