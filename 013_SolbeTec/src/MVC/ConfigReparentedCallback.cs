namespace SolbeTec.MVC
{
    /// <summary>
    /// Represents a callback to listen for a config being moved under another parent in the tree.
    /// </summary>
    /// <param name="_configName">The config that has been moved.</param>
    /// <param name="_newParentConfigName">The new parent config.</param>
    /// <param name="_oldParentConfigName">The previous parent config.</param>
    internal delegate void ConfigReparentedCallback (string _configName, string _newParentConfigName, string _oldParentConfigName);
}
