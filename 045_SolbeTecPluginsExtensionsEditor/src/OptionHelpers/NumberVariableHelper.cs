using System.Globalization;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a number option: a text box; only a number is taken, other text leaves the option as it was.</summary>
    public class NumberVariableHelper : TextVariableHelper
    {
        protected override bool Accepts(string _text) => double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }
}
