namespace SolbeTec.Resources
{
    /// <summary>
    /// Callback type that builds and returns a ResourceBase.
    /// </summary>
    public delegate ResourceBase ResourceCreateCallback();
}
