namespace SolbeTec.Resources
{
    /// <summary>
    /// Represents a callback to listen for the active config changing.
    /// </summary>
    public delegate void ActiveConfigCallback(string _config);
}
