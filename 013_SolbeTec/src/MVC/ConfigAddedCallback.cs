namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for the creation of a new config on a model.
    /// </summary>
    /// <param name="_configName">The name of the config that has been created.</param>
    /// <param name="_parentConfigName">The name of the parent config.</param>
    internal delegate void ConfigAddedCallback (string _configName, string _parentConfigName);
}
