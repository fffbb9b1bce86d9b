namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for a tree operation on a model.
    /// </summary>
    /// <param name="_configName">The config param for the operation.</param>
    internal delegate void ConfigTreeCallback (string _configName);
}
