namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a section heading (a label option): a text box with its text.</summary>
    public class LabelVariableHelper : TextVariableHelper
    {
    }
}
