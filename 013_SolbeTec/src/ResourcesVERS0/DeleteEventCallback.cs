namespace SolbeTec.Resources
{
    /// <summary>
    /// Provides a callback used to contain information about model deletion.
    /// </summary>
    public delegate void DeleteEventCallback(object _sender);
}
