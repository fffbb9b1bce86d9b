namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a text option: a text box.</summary>
    public class StringVariableHelper : TextVariableHelper
    {
    }
}
