namespace SolbeTec.GMLParserLibrary;

/// <summary>
/// Stores information about arguments to an object, script or function definition.
/// </summary>
public class GMLArgument
{
    /// <summary>
    /// Name of the argument.
    /// </summary>
    public readonly string m_name;

    /// <summary>
    /// The default value for the argument.
    /// </summary>
    public readonly YYGMLAstNode m_node;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="_name">Name of the argument.</param>
    /// <param name="_node">Default value of the argument.</param>
    public GMLArgument(string _name, YYGMLAstNode _node)
    {
        // Both fields are readonly, so an argument's name and default value are fixed once
        // constructed.
        m_name = _name;
        // The constructor does not check the default value node, so it may be null.
        m_node = _node;
    }
}
