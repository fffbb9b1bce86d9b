namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for the removal of a config from the tree.
    /// </summary>
    /// <param name="_configName">The config that is being removed.</param>
    internal delegate void ConfigRemovedCallback (string _configName);
}
