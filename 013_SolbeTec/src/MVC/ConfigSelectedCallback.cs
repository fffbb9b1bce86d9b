namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for the active config changing.
    /// </summary>
    public delegate void ConfigSelectedCallback (string _configName, string _oldConfigName);
}
