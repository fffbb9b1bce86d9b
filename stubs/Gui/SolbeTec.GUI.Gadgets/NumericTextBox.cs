// Stands in for the GUI toolkit's number box (SolbeTec.GUI.Gadgets.NumericTextBox): a text box whose text is a
// number (Value); typing raises OnUpdate after the text box's own events.
using System.Globalization;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class NumericTextBox : TextBox
    {
        public double Value => double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public WeakEvent<EmptyCallback> OnUpdate { get; } = new WeakEvent<EmptyCallback>();

        public override void Type(string _text)
        {
            base.Type(_text);
            OnUpdate.Throw();
        }
    }
}
