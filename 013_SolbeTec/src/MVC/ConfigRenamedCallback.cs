namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for a config being renamed in the tree.
    /// </summary>
    /// <param name="_oldConfigName">The previous name.</param>
    /// <param name="_newConfigName">The new name.</param>
    internal delegate void ConfigRenamedCallback (string _oldConfigName, string _newConfigName);
}
