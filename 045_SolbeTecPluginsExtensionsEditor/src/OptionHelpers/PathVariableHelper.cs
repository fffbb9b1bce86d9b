namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a file or folder option: a text box with the path.</summary>
    public class PathVariableHelper : TextVariableHelper
    {
    }
}
