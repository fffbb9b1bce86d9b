namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Represents a callback to listen for the active config changing.
    /// </summary>
    public delegate void ActiveConfigCallback(string _config);
}
